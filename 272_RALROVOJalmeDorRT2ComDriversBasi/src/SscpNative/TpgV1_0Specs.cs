using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    /// <summary>
    ///     TPG box specifications of version 1.0 <para />
    ///     Binary V1.0 file
    /// </summary>
    [SerializationGuid("EEDCEF20-E2BF-F6B3-4A96-88463DC3C7A5")]
    public class TpgV1_0Specs : TpgV1X_Specs
    {
        /// <summary>
        ///     Default TpgV1_0Specs constructor.
        /// </summary>
        public TpgV1_0Specs() { }

        /// <summary>
        ///     Get exception item length.
        /// </summary>
        /// <returns>Length in bytes.</returns>
        private new int GetExceptionItemLength()
        {
            // Exception items use the same 12-byte layout as the base class: start, end and value
            // at offset 8.
            switch (ItemType)
            {
                case ElementType.BOOL:
                case ElementType.UINT:
                case ElementType.REAL:
                    return 12;

                default:
                    throw new NotImplementedException("This TPG value type is currently not supported by the basic driver.");
            }
        }

        /// <summary>
        ///     Get exception item value.
        /// </summary>
        /// <param name="year">year, <see langword="null" /> as any year</param>
        /// <param name="month">month</param>
        /// <param name="day">day of the month</param>
        /// <param name="itemTime">time of the day</param>
        /// <returns>4-byte date representation</returns>
        private uint GetExceptionItem(int? year, int month, int day, TimeSpan itemTime)
        {
            // 1B year [2000], lower bits minutes since the start of a leap year
            uint result = 0;

            if (!year.HasValue)
            {
                // Year-less dates are measured inside 2000, a leap year, so 29 February keeps its
                // own minute offset.
                result = (uint)((new DateTime(2000, month, day) - new DateTime(2000, 1, 1)) + (itemTime - TimeSpan.FromDays(itemTime.Days))).TotalMinutes;
            }
            else
            {
                // Only the time-of-day part of itemTime is added; whole days in it are discarded.
                result = (uint)((new DateTime(year.Value, month, day) - new DateTime(year.Value, 1, 1)) + (itemTime - TimeSpan.FromDays(itemTime.Days))).TotalMinutes;

                // Dates after February in a common year are shifted by one day (1440 minutes).
                // This keeps every date at its leap-year offset, for example 1 March is always day
                // 60.
                if (DateTime.IsLeapYear(year.Value) == false && month > 2)
                    result += 1440;
            }

            if (!year.HasValue)
                year = 255;
            else
            {
                // Years before 2000 are clamped to year byte 0; byte 255 marks any year.
                year = Math.Max(2000, year.Value);
                year = year - 2000;
            }

            // The year goes in the top byte and the minute count in the low bits. A full leap year
            // is 527040 minutes, which fits within the 20 bits masked on read.
            result |= (uint)((year.Value & 0xff) << 24);

            return result;
        }

        /// <summary>
        ///     Parse exception item from buffer.
        /// </summary>
        /// <param name="buffer">origin buffer</param>
        /// <param name="offset">origin buffer offset</param>
        /// <param name="year">resultant year</param>
        /// <param name="month">resultant month</param>
        /// <param name="day">resultant day</param>
        /// <param name="timeOfDay">resultant time</param>
        private void ParseExceptionItem(byte[] buffer, int offset, out int? year, out int? month, out int day, out TimeSpan timeOfDay)
        {
            uint dateTimeRaw = ParsingHelpers.GetUInt32FromBuffer(buffer, offset, bigEndian: false);
            // The top byte holds the year; 255 means any year and is returned as null.
            int sinceYear = (int)((dateTimeRaw >> 24) & 0xff);

            if (sinceYear == 255)
                year = null;
            else
                year = 2000 + sinceYear;

            // Minutes are counted from the start of a leap year, so months are found in the 2000
            // calendar whatever the stored year is.
            int dayMinutes = (int)(dateTimeRaw & 0xfffff);
            int dayCnt = dayMinutes / MINUTES_IN_DAY;

            month = 0;
            int daysInYear = 0;

            // This walks whole months until the cumulative day total passes dayCnt, so the loop
            // exits with month set to the month that contains dayCnt.
            do
            {
                month += 1;
                daysInYear += DateTime.DaysInMonth(2000, month.Value);
            } while (dayCnt >= daysInYear);

            // Worked example: dayCnt 31 reaches the loop end with month 2 and daysInYear 60. That
            // gives day = 1 + 31 - 60 + 29 = 1, which is 1 February.
            day = 1 /*the 1st day of the month*/+ dayCnt - daysInYear + DateTime.DaysInMonth(2000, month.Value);

            // The days before the found date are subtracted, leaving only the minutes within that
            // day.
            timeOfDay = TimeSpan.FromMinutes(dayMinutes) - TimeSpan.FromDays(daysInYear + day - 1 - DateTime.DaysInMonth(2000, month.Value));
        }

        /// <summary>
        ///     Parse exceptions from buffer.
        /// </summary>
        /// <param name="tpgValue">Tpg value instance.</param>
        /// <param name="buffer">Buffer to parse.</param>
        /// <returns>TPG table.</returns>
        /// <exception cref="NotImplementedException">In case the buffer is in not supported format.</exception>
        public override BasicTpgValue ParseExceptions(BasicTpgValue tpgValue, byte[] buffer)
        {
            int itemLength = GetExceptionItemLength();
            // Only whole 12-byte items are examined; a trailing fragment is ignored.
            int allItemsCount = buffer.Length / itemLength;
            int usedCount = 0;

            for (int i = 0; i < allItemsCount; i++)
            {
                // A slot counts as used when its 8 date bytes are not all zero; the value bytes
                // are not checked.
                if (ParsingHelpers.GetUInt64FromBuffer(buffer, i * itemLength, bigEndian: false) != 0)
                    usedCount++;
            }

            if (usedCount > 0)
            {
                tpgValue.SpecialEvents = new BasicTpgSpecialEvent[usedCount];

                for (int i = 0, j = 0; i < allItemsCount; i++)
                {
                    if (ParsingHelpers.GetUInt64FromBuffer(buffer, i * itemLength, bigEndian: false) != 0)
                    {
                        BasicTpgSpecialEvent npgSpecialEvent = new BasicTpgSpecialEvent();
                        npgSpecialEvent.Kind = BasicTpgSpecialEvent.SpecialEventKind.FixedDay;
                        npgSpecialEvent.TpgItems = new BasicTpgSpecialEventItem[1];

                        BasicTpgSpecialEventItem tpgSpecialEventItem = new BasicTpgSpecialEventItem();
                        GetItemState(buffer, i * GetExceptionItemLength() + 8, out tpgSpecialEventItem.BoolValue, out tpgSpecialEventItem.Int16Value, out tpgSpecialEventItem.Float32Value);

                        npgSpecialEvent.TpgItems[0] = tpgSpecialEventItem;

                        // Start and end are each decoded as a time of day at offsets 0 and 4.
                        ParseExceptionItem(buffer, i * GetExceptionItemLength(), out npgSpecialEvent.StartYear, out npgSpecialEvent.StartMonth, out npgSpecialEvent.StartDay, out npgSpecialEvent.TpgItems[0].StartTime);
                        ParseExceptionItem(buffer, i * GetExceptionItemLength() + 4, out npgSpecialEvent.EndYear, out npgSpecialEvent.EndMonth, out npgSpecialEvent.EndDay, out npgSpecialEvent.TpgItems[0].EndTime);

                        // Year-less dates are placed in 2000 so that they can be converted to a
                        // DateTime.
                        int endYearBase  = !npgSpecialEvent.StartYear.HasValue ? 2000 : npgSpecialEvent.StartYear.Value;
                        TimeSpan timeOffset = new DateTime(!npgSpecialEvent.EndYear.HasValue ? 2000 : npgSpecialEvent.EndYear.Value, npgSpecialEvent.EndMonth.Value, npgSpecialEvent.EndDay) - new DateTime(endYearBase, npgSpecialEvent.StartMonth.Value, npgSpecialEvent.StartDay);
                        // Adding the day difference between end and start turns EndTime into a
                        // span measured from the start date.
                        npgSpecialEvent.TpgItems[0].EndTime += timeOffset;
                        tpgValue.SpecialEvents[j++] = npgSpecialEvent;
                    }
                }
            }

            return tpgValue;
        }

        /// <summary>
        ///     Convert this <see cref="BasicTpgValue" /> instance to raw data.
        /// </summary>
        /// <param name="tpgValue">Tpg value instance.</param>
        /// <param name="tpgLength">Length of raw tpg data in bytes.</param>
        /// <param name="tpgBuffer">Resultant TPG table raw buffer.</param>
        /// <param name="exceptionsBuffer">Resultant exceptions raw buffer.</param>
        /// <exception cref="NotImplementedException">In case the buffer is in not supported format.</exception>
        public override void GetRawData(BasicTpgValue tpgValue, uint tpgLength, out byte[] tpgBuffer, out byte[] exceptionsBuffer)
        {
            GetRawData_TpgV1XPart(tpgValue, tpgLength, out tpgBuffer);

            exceptionsBuffer = new byte[ExceptionLength];
            int itemLength = GetExceptionItemLength();
            // Events beyond the exception buffer capacity are dropped; unused slots stay zero and
            // parse back as empty.
            int usedItems = (int)Math.Min(tpgValue.SpecialEvents.Length, ExceptionLength / itemLength);

            for (int i = 0; i < usedItems; i++)
            {
                var specialEvent = tpgValue.SpecialEvents[i];

                // StartMonth and EndMonth must have values here, because version 1.0 has no
                // any-month encoding.
                uint startPacked = GetExceptionItem(specialEvent.StartYear, specialEvent.StartMonth.Value, specialEvent.StartDay, specialEvent.TpgItems[0].StartTime);
                uint endPacked = GetExceptionItem(specialEvent.EndYear, specialEvent.EndMonth.Value, specialEvent.EndDay, specialEvent.TpgItems[0].EndTime);

                ParsingHelpers.PlaceUInt32ToBuffer(exceptionsBuffer, i * itemLength, bigEndian: false, value: startPacked);
                ParsingHelpers.PlaceUInt32ToBuffer(exceptionsBuffer, i * itemLength + 4, bigEndian: false, value: endPacked);
                SetItemState(exceptionsBuffer, i * itemLength + 8, specialEvent.TpgItems[0].BoolValue, (ushort)specialEvent.TpgItems[0].Int16Value, specialEvent.TpgItems[0].Float32Value);
            }
        }
    }
}
