using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    /// <summary>
    ///     TPG box specifications of version 1.1 <para />
    ///     Binary V1.1 file
    /// </summary>
    [SerializationGuid("55EE717C-4894-B086-4612-8697F96CFF89")]
    public class TpgV1_1Specs : TpgV1X_Specs
    {
        /// <summary>
        ///     Default TpgV1_1Specs constructor.
        /// </summary>
        public TpgV1_1Specs() { }

        /// <summary>
        ///     Get exception item value.
        /// </summary>
        /// <param name="year">year, <see langword="null" /> as any year</param>
        /// <param name="month">month, <see langword="null" /> as any month</param>
        /// <param name="day">day of the month</param>
        /// <param name="itemTime">time of the day</param>
        /// <returns>4-byte date representation</returns>
        private uint GetExceptionItem(int? year, int? month, int day, TimeSpan itemTime)
        {
            // The bit fields are, from the top: year at bits 23-30 (255 is any year), month at
            // bits 19-22 (15 is any month), day-1 at bits 14-18, bits 11-13 always set, hour at
            // bits 6-10 and minute at bits 0-5.
            uint result = 0;

            if (!year.HasValue)
                result |= 0x7F800000;
            else
                result |= (uint)(((year - 2000) & 0xFF) << 23);

            if (!month.HasValue)
                result |= 0x00780000;
            else
                result |= (uint)((month & 0xF) << 19);

            // Days are stored zero-based, so day 31 becomes 30, which fits the 5-bit field.
            result |= (uint)(((day - 1) & 0x1F) << 14);

            result |= 0x00003800;

            // Only the hours and minutes of itemTime are stored; days, seconds and fractions are
            // dropped.
            result |= (uint)((itemTime.Hours & 0x1F) << 6);
            result |= (uint)(itemTime.Minutes & 0x3F);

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

            int sinceYear = (int)((dateTimeRaw >> 23) & 0xff);

            if (sinceYear == 255)
                year = null;
            else
                year = 2000 + sinceYear;

            // A month field of 15 means any month and is returned as null.
            month = (int)((dateTimeRaw >> 19) & 0xf);

            if (month == 0xf)
                month = null;

            // The stored day is zero-based, so 1 is added to restore the calendar day.
            day = (int)((dateTimeRaw >> 14) & 0x1f) + 1;

            const int HOUR_IN_MIN = 60;
            // Bits 11-13 are never read; they are always written as set.
            int hours = (int)((dateTimeRaw >> 6) & 0x1f);
            int minutes = (int)(dateTimeRaw & 0x3f);

            timeOfDay = TimeSpan.FromMinutes((hours * HOUR_IN_MIN) + minutes);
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
            // This uses the base 12-byte exception layout: start at 0, end at 4, value at 8.
            int itemLength = GetExceptionItemLength();
            int allItemsCount = buffer.Length / itemLength;
            int usedCount = 0;

            for (int i = 0; i < allItemsCount; i++)
            {
                // An item is used when its start or end word is not zero. Every encoded date has
                // bits 11-13 set, so a written item never reads as empty.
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

                        ParseExceptionItem(buffer, i * GetExceptionItemLength(), out npgSpecialEvent.StartYear, out npgSpecialEvent.StartMonth, out npgSpecialEvent.StartDay, out npgSpecialEvent.TpgItems[0].StartTime);
                        ParseExceptionItem(buffer, i * GetExceptionItemLength() + 4, out npgSpecialEvent.EndYear, out npgSpecialEvent.EndMonth, out npgSpecialEvent.EndDay, out npgSpecialEvent.TpgItems[0].EndTime);

                        // If either month field decodes as the any-month value 15, both dates use
                        // the same base month so only the day difference counts.
                        int endYearBase  = !npgSpecialEvent.StartYear.HasValue ? 2000 : npgSpecialEvent.StartYear.Value;
                        bool anyMonth = !npgSpecialEvent.StartMonth.HasValue || !npgSpecialEvent.EndMonth.HasValue;
                        int startMonthBase = anyMonth ? 1 : npgSpecialEvent.StartMonth.Value;
                        int endMonthBase = anyMonth ? 1 : npgSpecialEvent.EndMonth.Value;
                        TimeSpan timeOffset = new DateTime(!npgSpecialEvent.EndYear.HasValue ? 2000 : npgSpecialEvent.EndYear.Value, endMonthBase, npgSpecialEvent.EndDay) - new DateTime(endYearBase, startMonthBase, npgSpecialEvent.StartDay);
                        // After this addition, EndTime holds the span from the start date to the
                        // end time.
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
            int usedItems = (int)Math.Min(tpgValue.SpecialEvents.Length, ExceptionLength / itemLength);

            for (int i = 0; i < usedItems; i++)
            {
                var specialEvent = tpgValue.SpecialEvents[i];

                // Passing .Value means a null month throws here, so the any-month encoding is
                // never written by this method.
                uint startPacked = GetExceptionItem(specialEvent.StartYear, specialEvent.StartMonth.Value, specialEvent.StartDay, specialEvent.TpgItems[0].StartTime);
                uint endPacked = GetExceptionItem(specialEvent.EndYear, specialEvent.EndMonth.Value, specialEvent.EndDay, specialEvent.TpgItems[0].EndTime);

                ParsingHelpers.PlaceUInt32ToBuffer(exceptionsBuffer, i * itemLength, bigEndian: false, value: startPacked);
                ParsingHelpers.PlaceUInt32ToBuffer(exceptionsBuffer, i * itemLength + 4, bigEndian: false, value: endPacked);
                SetItemState(exceptionsBuffer, i * itemLength + 8, specialEvent.TpgItems[0].BoolValue, (ushort)specialEvent.TpgItems[0].Int16Value, specialEvent.TpgItems[0].Float32Value);
            }
        }
    }
}
