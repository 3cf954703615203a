/*
 * Builds S-Bus request telegrams for reading and writing controller elements, and checks incoming
 * data-mode telegrams. A read or write builder fills a raw buffer with station address, command
 * byte, count, address and value bytes. In fixed-length mode that raw buffer is returned as is;
 * otherwise CreateDataModeTelegram copies it into a second buffer behind a B5 00 header, escaping
 * B5 and C5 bytes. CalcCrc then appends the checksum in the form each mode needs. Time-program
 * values are turned into per-day start/end times by PrepareTpgData and ReduceTpgItems, which
 * report through the shared static m_ClientChannel.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
    public class SBusTelegrams
    {

        /// <summary>
        /// Shared by all callers and dereferenced without a check in PrepareTpgData, so it must be
        /// assigned before a time-program write telegram is built.
        /// </summary>
        public static IClientDataUpdateChannel m_ClientChannel;

        /// <summary>
        /// Keeps at most one on/off pair per weekday for TpgType 0 and four for any other type,
        /// dropping the excess pairs in place. Items are read as pairs, start at even index and end
        /// at the next, so Start.Days of each start must be 0 to 6.
        /// </summary>
        public static void ReduceTpgItems(CommunicationVariable commVar, ref List<TPGItem> tpgItems)
        {
            SBusHwAddress sbusHwAddress = commVar.CommunicationParameters as SBusHwAddress;

            int[] tpgsPerDayCounters = new int[7];
            int maxTpgsPerDay = (sbusHwAddress.TpgType == 0 ? 1 : 4);


            // Only pair starts are counted, so a pair is charged to the day it begins on.
            for (int i = 0; i < tpgItems.Count; i += 2)
            {
                tpgsPerDayCounters[tpgItems[i].Start.Days]++;
            }

            // j is never reset between days, so the search relies on items being sorted by day in
            // ascending order.
            int j = 0;
            for (int i = 0; i < 7; i++)
            {
                if (tpgsPerDayCounters[i] > maxTpgsPerDay)
                {
                    while ((j < tpgItems.Count) && (tpgItems[j].Start.Days != i)) j++;
                    // Example: TpgType 1 with six pairs on day 2 gives delCount 2, so the first
                    // two pairs found for day 2 are removed and the last four stay.
                    int delCount = tpgsPerDayCounters[i] - maxTpgsPerDay;


                    while ((tpgItems[j].Start.Days == i) && (j < tpgItems.Count))
                    {
                        if (delCount-- > 0)
                        {
                            // Two removals at the same index drop the start item and then its end
                            // item, which has shifted into place.
                            tpgItems.RemoveAt(j);
                            tpgItems.RemoveAt(j);
                        }
                        else
                        {
                            break;
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Writes the variable's time program into buffer at offset as 56 bytes for TpgType 0 or
        /// 112 bytes for TpgType 1, and returns 0 in every case. The items are first completed so
        /// that they form start/end pairs, then logged, then trimmed by ReduceTpgItems.
        /// </summary>
        public static int PrepareTpgData(CommunicationVariable commVar, byte[] buffer, int offset)
        {
            SBusHwAddress sbusHwAddress = commVar.CommunicationParameters as SBusHwAddress;
            RuntimeValueAttributes valueAttributes;
            TPGValue valueTPG = (TPGValue)commVar.GetValue(ValueSelection.RealtimeData, out valueAttributes, ValueTransformation.Raw);


            valueTPG.GetItemsCopy();


            List<TPGItem> tpgItems = new List<TPGItem>();
            tpgItems.AddRange(valueTPG.GetItemsCopy());


            // A single item has no partner. A nonzero value gets a partner timed at day 6, 23:59,
            // so it runs to the end of the week. A zero value leaves no switch times at all.
            if (tpgItems.Count == 1)
            {
                if (tpgItems[0].Int64Value != 0)
                {
                    tpgItems.Add(new TPGItem(new TimeSpan(6, 23, 59,0), new TimeSpan(6, 23, 59,0), false, 1, 1, "1", 1));
                }
                else
                {
                    tpgItems.Clear();
                }
            }
            else
            {
                // A list that starts with value 0 and ends with value 1 has a state that runs over
                // the end of the week. An item at day 0, 00:00 is put in front and one at day 6,
                // 23:59 is added at the end, so the list again starts and ends on a pair boundary.
                if ((tpgItems.Count > 0) && (tpgItems[0].Int64Value == 0) && (tpgItems[(tpgItems.Count - 1)].Int64Value == 1))
                {
                    tpgItems.Insert(0, new TPGItem(new TimeSpan(0, 0, 0, 0), new TimeSpan(0, 0, 0, 0), true, 1, 1, "1", 1));
                    tpgItems.Add(new TPGItem(new TimeSpan(6, 23, 59, 0), new TimeSpan(6, 23, 59, 0), false, 0, 0, "", 0));
                }         
                
            }

            // Count is read on every pass, so items inserted here are visited too. For an item
            // with value 1 whose next item is on another day, each day from its day through the
            // next item's day adds two items at positions i+1 and i+2: one at 23:59 of that day
            // and one at 00:00 of the following day.
            for (int i = 0; i < (tpgItems.Count - 1); i++)
            {

                if ((tpgItems[i].Start.Days != tpgItems[i + 1].Start.Days) && (tpgItems[i].Int64Value == 1))
                {
                    for (int j = tpgItems[i].Start.Days; j <= tpgItems[i + 1].Start.Days; j++)
                    {
                        tpgItems.Insert(i + 1, new TPGItem(new TimeSpan(j, 23, 59, 0), new TimeSpan(j, 0, 0, 0), false, 0, 0, "", 0));
                        tpgItems.Insert(i + 2, new TPGItem(new TimeSpan(j + 1, 0, 0, 0), new TimeSpan(j + 1, 0, 0, 0), true, 1, 1, "1", 1));
                    }
                    
                }
            }


            // Reads tpgItems[i + 1], so the list must hold an even number of items at this point.
            for (int i = 0; i < tpgItems.Count; i += 2)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(tpgItems[i].Start + "/" + tpgItems[i].Int64Value + " - " + tpgItems[i + 1].Start + "/" + tpgItems[i + 1].Int64Value));
            }

            // Trimming comes after logging, so the logged pairs can include ones that are never
            // written.
            ReduceTpgItems(commVar, ref tpgItems);

            // The whole block is zeroed before any slot is written, so unused slots go out as
            // zero. A TpgType other than 0 or 1 leaves the buffer untouched.
            switch (sbusHwAddress.TpgType)
            {
                case 0:
                    for (int i = offset; i < offset + 56; i++)
                        buffer[i] = 0x00;
                    break;

                case 1:
                    for (int i = offset; i < offset + 112; i++)
                        buffer[i] = 0x00;
                    break;
            }

            int[] tpgsPerDayCounters = new int[7];

            for (int i = 0; i < tpgItems.Count; i++)
            {
                int offs, startTime;
                switch (sbusHwAddress.TpgType)
                {
                    case 0:
                        // TpgType 0 layout: seven on-times at offset + day*4, then seven off-times
                        // 28 bytes later, with BoolValue choosing the half. A time is
                        // hours*100+minutes in big-endian order. Example: an off item at day 2,
                        // 06:30 gives 630, written as 00 00 02 76 at offset+36.
                        offs = (offset + (tpgItems[i].Start.Days * 4) + ((tpgItems[i].BoolValue == true) ? 0 : 28));
                        startTime = (tpgItems[i].Start.Hours * 100) + tpgItems[i].Start.Minutes;
                        buffer[offs] = (byte)(startTime >> 24);
                        buffer[offs + 1] = (byte)(startTime >> 16);
                        buffer[offs + 2] = (byte)(startTime >> 8);
                        buffer[offs + 3] = (byte)(startTime);
                        break;

                    case 1:
                        if ((i % 2) == 0) 
                        {
                            // TpgType 1 layout: 16 bytes per day, holding four 4-byte slots that
                            // are filled in list order through the per-day counter. ReduceTpgItems
                            // has already limited each day to four pairs.
                            offs = (offset + (16 * tpgItems[i].Start.Days) + (4 * tpgsPerDayCounters[tpgItems[i].Start.Days]));

                            startTime = tpgItems[i].Start.Hours * 100 + tpgItems[i].Start.Minutes;
                            // The start time goes in the upper 16 bits and the paired end time in
                            // the lower 16. Example: 06:30 to 18:15 gives 630<<16 + 1815, written
                            // as 02 76 07 17.
                            startTime = startTime << 16;
                            startTime = startTime + tpgItems[i + 1].Start.Hours * 100 + tpgItems[i + 1].Start.Minutes;

                            buffer[offs] = (byte)((startTime) >> 24);
                            buffer[offs + 1] = (byte)((startTime) >> 16);
                            buffer[offs + 2] = (byte)((startTime) >> 8);
                            buffer[offs + 3] = (byte)(startTime);

                            tpgsPerDayCounters[tpgItems[i].Start.Days]++;
                            // Skips the end item already packed, so with the loop's own increment
                            // i only takes even values.
                            i++;
                        }
                        break;

                    default:
                        continue;
                }
            }
            return 0;
        }

        /// <summary>
        /// Unescapes a data-mode frame in buffer into destination from outOffset and verifies its
        /// checksum. Returns false on bad arguments, a wrong header, an overflowing destination,
        /// fewer than two payload bytes, or a failed check.
        /// </summary>
        public static bool CheckAndCompleteDataTelegram(byte[] buffer, int offset, int telegramLength, byte[] destination, int outOffset)
        {
            int destinationIndex = outOffset;

            if ((buffer == null) || (destination == null) ||
                (offset < 0) || (telegramLength < 2) || (outOffset < 0) ||
                (offset > buffer.Length - telegramLength))
            {
                return false;
            }

            // Only frames whose byte after B5 is 01 are accepted. This differs from the 00 that
            // CreateDataModeTelegram writes for outgoing telegrams.
            if ((buffer[offset] == 0xB5) &&
                (buffer[offset + 1] == 0x01))
            {
                byte sourceByte;
                for (int j = offset + 2; j < offset + telegramLength; j++)
                {
                    sourceByte = buffer[j];
                    // C5 00 becomes B5 and C5 followed by any other byte becomes C5. Either way
                    // the following byte is consumed. A C5 that is the last byte is copied as is.
                    if (sourceByte == 0xC5)
                    {
                        if (j + 1 < offset + telegramLength)
                        {
                            if (buffer[j + 1] == 0x00)
                            {
                                sourceByte = 0xB5;
                            }
                            else
                            {
                                sourceByte = 0xC5;
                            }
                        }
                        j++;
                    }
                    if (destinationIndex >= destination.Length)
                    {
                        return false;
                    }
                    destination[destinationIndex] = sourceByte;
                    destinationIndex++;
                }

                // The last two unescaped bytes are the checksum, so fewer than two leaves nothing
                // to check.
                if (destinationIndex - outOffset < 2)
                {
                    return false;
                }


                int count;
                int crcLength;

                crcLength = 2;
                count = 0;

                // Walks back over the last two checksum bytes in the raw buffer, counting an extra
                // byte for each escape found, so crcLength ends as the raw width of the escaped
                // checksum. Example: checksum bytes 12 34 give 2, and 12 C5 00 give 3. The
                // indexing adds offset, so it follows the frame wherever it starts in the buffer.
                while (((telegramLength - crcLength) >= 0) && (count < 2))
                {
                    if (buffer[offset + telegramLength - crcLength] == 0xC5)
                    {
                        crcLength++;
                    }
                    crcLength++;
                    count++;
                }
                // After the decrement crcLength is the escaped checksum width plus one. Example:
                // checksum 12 34 not preceded by C5 ends at 3, so offset + telegramLength - 3 is
                // the index of the byte before the checksum. That index is handed to Crc.CrcCheck
                // as the end of the raw, still escaped range that starts at the header.
                crcLength--;


                // The checksum is read big-endian from the unescaped copy, e.g. 12 34 gives
                // 0x1234.
                UInt16 crc = (UInt16)((destination[destinationIndex - 2] << 8) | destination[destinationIndex - 1]);
                bool crcOK = Crc.CrcCheck(buffer, offset, offset + telegramLength - crcLength, crc);




                return crcOK;
            }

            return false;
        }

        /// <summary>
        /// Builds a read request into workRawBuffer at offset, and in any mode other than
        /// FixedLength also into workDataBuffer as a data-mode frame. Returns whichever buffer
        /// holds the telegram, and sets telegramLength and expectedLength as the response size.
        /// </summary>
        public static byte[] BuildValuesReadTelegram(CommunicationVariable commVar, byte[] workRawBuffer, byte[] workDataBuffer, int offset, DriverMode mode, out int telegramLength, out int expectedLength)
        {
            telegramLength = 0;
            expectedLength = 0;

            SBusHwAddress sbusHwAddress = commVar.CommunicationParameters as SBusHwAddress;
            workRawBuffer[offset] = sbusHwAddress.StationAddress;
            byte byteElement;
            // 32 is the default limit for element letters that do not set their own.
            int maxElementCount = 32;
            bool boolElement = false;
            int i = 1;

            switch (sbusHwAddress.Element)
            {
                case 'F':
                    byteElement = 0x02;
                    maxElementCount = 128;
                    boolElement = true;
                    break;

                case 'I':
                    byteElement = 0x03;
                    maxElementCount = 128;
                    boolElement = true;
                    break;

                case 'K':
                    byteElement = 0x04;
                    maxElementCount = 1;
                    break;

                case 'O':
                    byteElement = 0x05;
                    maxElementCount = 128;
                    boolElement = true;
                    break;

                case 'R':
                    byteElement = 0x06;
                    break;

                case 'T':
                    byteElement = 0x07;
                    break;

                default:
                    byteElement = 0x00;
                    break;
            }


            // An out-of-range count is reset to 1 on the shared address object itself, so the
            // correction persists for later calls.
            if ((sbusHwAddress.ElementCount < 1) || (sbusHwAddress.ElementCount > maxElementCount))
            {
                sbusHwAddress.ElementCount = 1;
            }
            if (commVar.UnderlyingType != typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGValue))
            {
                if (boolElement == false)
                {
                    if (byteElement != 0x04)
                    {
                        // Each register-type element answers with 4 bytes and the K element with
                        // 8, plus 2. Example: 3 elements give 14.
                        expectedLength = 2 + sbusHwAddress.ElementCount * 4;
                    }
                    else
                    {
                        expectedLength = 2 + sbusHwAddress.ElementCount * 8;
                    }
                }
                else
                {
                    // Bit elements are counted in whole bytes, 8 per byte, plus 3. Example: 20
                    // flags give 3 + 19/8 = 5.
                    expectedLength = 3 + (sbusHwAddress.ElementCount - 1) / 8;
                 }
            }
            else
            {
                // A time program is read as 14 values for TpgType 0 or 28 for other types, giving
                // 58 or 114.
                expectedLength = 2 + (((sbusHwAddress.TpgType == 0) /*Saia*/? 14:28) * 4);
            }

            workRawBuffer[offset + i] = byteElement;
            i++;
            if (byteElement != 0x04)
            {
                if (commVar.UnderlyingType == typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGValue))
                {
                    // The count byte is the element count minus one, so 13 and 27 request 14 and
                    // 28 values.
                    workRawBuffer[offset + i] = (byte)((sbusHwAddress.TpgType == 0) /*Saia*/? 13: 27);
                }
                else
                {
                    workRawBuffer[offset + i] = (byte)(sbusHwAddress.ElementCount - 1);
                }
                workRawBuffer[offset + i + 1] = (byte)((sbusHwAddress.ElementAddress & 0xFF00) >> 8);
                workRawBuffer[offset + i + 2] = (byte)(sbusHwAddress.ElementAddress & 0x00FF);
                i += 3;
            }


            switch (mode)
            {
                case DriverMode.FixedLength:
                    if (byteElement != 0x04)
                    {
                        // In fixed-length mode the length is the index just past the last written
                        // byte: 5 bytes after offset, or 2 for K, which sends no count or address.
                        telegramLength = offset + 5;
                    }
                    else
                    {
                        telegramLength = offset + 2;
                    }
                    return workRawBuffer;


                default:
                    // The data-mode frame covers raw bytes from offset to offset+i-1, which is
                    // address, command, and count and address where present.
                    expectedLength = expectedLength + 2;
                    telegramLength = CreateDataModeTelegram(workRawBuffer, workDataBuffer, offset, (offset + i - 1));
                    return workDataBuffer;
            }
        }

        /// <summary>
        /// Builds a write telegram for the variable's current raw value, or returns null if
        /// commVar, its S-Bus address, or a K value that is not a DateTime is missing.
        /// telegramLength counts raw bytes from offset before the mode is applied.
        /// </summary>
        public static byte[] BuildWriteValueTelegram(CommunicationVariable commVar, byte[] workRawBuffer, byte[] workDataBuffer, int offset, DriverMode mode, out int telegramLength, out int expectedLength)
        {
            telegramLength = 0;
            expectedLength = 0;

            if (commVar == null)
            {
                return null;
            }
            SBusHwAddress sbusHwAddress = commVar.CommunicationParameters as SBusHwAddress;
            if (sbusHwAddress == null)
            {
                return null;
            }
            workRawBuffer[offset] = sbusHwAddress.StationAddress;
            byte byteElement;
            // The count byte defaults to 5 and is 3 for flags and outputs. Bit writes are 2 bytes
            // shorter, 7 against 9 raw bytes.
            byte elementCount = 0x05;
            bool boolElement = false;
            RuntimeValueAttributes attributes;
            int intValue;
            float floatValue;

            switch (sbusHwAddress.Element)
            {
                case 'F':
                    byteElement = 0x0B;
                    elementCount = 0x03;
                    boolElement = true;
                    break;

                case 'K':
                    byteElement = 0x0C;
                    break;

                case 'O':
                    byteElement = 0x0D;
                    elementCount = 0x03;
                    boolElement = true;
                    break;

                case 'R':
                    byteElement = 0x0E;
                    break;

                case 'T':
                    byteElement = 0x0F;
                    break;

                default:
                    byteElement = 0x0A;
                    break;
            }

            workRawBuffer[offset + 1] = byteElement;
            if(byteElement != 0x0C)
            {
                if (commVar.UnderlyingType != typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGValue))
                {
                    workRawBuffer[offset + 2] = elementCount;
                    workRawBuffer[offset + 3] = (byte)((sbusHwAddress.ElementAddress & 0xFF00) >> 8);
                    workRawBuffer[offset + 4] = (byte)(sbusHwAddress.ElementAddress & 0x00FF);
                    if (boolElement == false)
                    {
                        switch (sbusHwAddress.ElementType)
                        {
                            case ElementType.SignedInt32:
                                // The double is rounded to the nearest integer before the cast,
                                // then written big-endian. An ElementType other than these two
                                // leaves bytes 5 to 8 as they were.
                                intValue = (int)Math.Round(commVar.GetDouble(ValueSelection.RealtimeData, out attributes, ValueTransformation.Raw));
                                workRawBuffer[offset + 5] = (byte)(intValue >> 24);
                                workRawBuffer[offset + 6] = (byte)(intValue >> 16);
                                workRawBuffer[offset + 7] = (byte)(intValue >> 8);
                                workRawBuffer[offset + 8] = (byte)(intValue);
                                break;

                            case ElementType.Float32:
                                floatValue = (float)commVar.GetDouble(ValueSelection.RealtimeData, out attributes, ValueTransformation.Raw);
                                SaiaFloat.FromIEEFloat(floatValue, workRawBuffer, offset + 5);
                                break;
                        }
                        telegramLength = 9;
                    }
                    else
                    {
                        workRawBuffer[offset + 5] = 0x00;
                        workRawBuffer[offset + 6] = (byte)((commVar.GetBool(ValueSelection.RealtimeData, out attributes, ValueTransformation.Raw)) ? 1 : 0);
                        telegramLength = 7;
                    }
                }
                else
                {
                    // Count bytes 57 and 113 match the 56 or 112 time-program bytes that
                    // PrepareTpgData writes starting at offset+5, giving lengths 61 and 117.
                    workRawBuffer[offset + 2] = (byte) ((sbusHwAddress.TpgType == 0) /*Saia*/? 57 : 113);
                    workRawBuffer[offset + 3] = (byte)((sbusHwAddress.ElementAddress & 0xFF00) >> 8);
                    workRawBuffer[offset + 4] = (byte)(sbusHwAddress.ElementAddress & 0x00FF);
                    PrepareTpgData(commVar, workRawBuffer, offset + 5);
                    telegramLength = 5 + ((sbusHwAddress.TpgType == 0) /*Saia*/? 56 : 112);
                }
            }
            else
            {
                DateTime dt;
                try
                {
                    dt = (DateTime)commVar.GetValue(ValueSelection.RealtimeData, out attributes, ValueTransformation.Raw);
                }
                catch
                {
                    return null;
                }

                byte year = (byte)(dt.Year % 100);

                workRawBuffer[offset + 2] = 0x00;
                // DayOfWeek gives 0 for Sunday, which is remapped to 7 so the week runs from 1 for
                // Monday to 7 for Sunday. The date fields that follow are two-digit values passed
                // through Bcd.ToBcd.
                workRawBuffer[offset + 3] = (byte)dt.DayOfWeek;
                if (workRawBuffer[offset + 3] == 0)
                {
                    workRawBuffer[offset + 3] = 7;
                }
                workRawBuffer[offset + 4] = Bcd.ToBcd(year);
                workRawBuffer[offset + 5] = Bcd.ToBcd((byte)dt.Month);
                workRawBuffer[offset + 6] = Bcd.ToBcd((byte)dt.Day);
                workRawBuffer[offset + 7] = Bcd.ToBcd((byte)dt.Hour);
                workRawBuffer[offset + 8] = Bcd.ToBcd((byte)dt.Minute);
                workRawBuffer[offset + 9] = Bcd.ToBcd((byte)dt.Second);
                telegramLength = 10;
            }


            switch (mode)
            {
                case DriverMode.FixedLength:
                    // The write reply is expected as 1 byte in fixed-length mode and 4 in data
                    // mode.
                    expectedLength = 1;
                    telegramLength += offset;

                    return workRawBuffer;


                default:
                    expectedLength = 4;
                    telegramLength = CreateDataModeTelegram(workRawBuffer, workDataBuffer, offset, (offset + telegramLength - 1));
                    return workDataBuffer;
            }
        }

        /// <summary>
        /// Copies sourceBuffer[startIndex..stopIndexInclusive] to destination from offset,
        /// replacing B5 with C5 00 and C5 with C5 01. Returns the index after the last byte
        /// written. Example: 12 B5 34 written from offset 2 becomes 12 C5 00 34 and returns 6.
        /// Destination needs room for up to twice the range.
        /// </summary>
        public static int SubstituteBytes(byte[] sourceBuffer, int startIndex, int stopIndexInclusive, int offset, byte[] destination)
        {
            for (int j = startIndex; j <= stopIndexInclusive; j++)
            {
                byte sourceByte = sourceBuffer[j];
                if (sourceByte == 0xB5 || sourceByte == 0xC5)
                {
                    destination[offset++] = 0xC5;
                    destination[offset] = (sourceByte == 0xB5) ? (byte)0x00 : (byte)0x01;
                }
                else
                {
                    destination[offset] = sourceByte;
                }
                offset++;
            }
            return offset;
        }

        /// <summary>
        /// Writes the B5 00 header at startIndex and the escaped source range right after it. The
        /// returned end index equals the frame length only when startIndex is 0. Source and
        /// destination must differ, because the output is shifted by two and may grow.
        /// </summary>
        public static int CreateDataModeTelegram(byte[] source, byte[] destination, int startIndex, int stopIndexInclusive)
        {
            destination[startIndex] = 0xB5;
            destination[startIndex + 1] = 0x00;
            int length = SubstituteBytes(source, startIndex, stopIndexInclusive, startIndex + 2, destination);
            return length;
        }

        /// <summary>
        /// Appends the checksum after buffer[0..length-1] and returns the new length. Data mode
        /// adds 2 to 4 bytes because the checksum is escaped. FixedLength always adds 2. Any other
        /// mode returns length unchanged.
        /// </summary>
        public static int CalcCrc(byte[] buffer, int length, DriverMode mode)
        {
            switch (mode)
            {
                case DriverMode.Data:
                    Crc.CalcCrcAndWriteResultToTheBuffer(buffer, 0, length - 1);
                    // The two checksum bytes are copied out first because escaping writes over the
                    // same positions. A first byte of B5 or C5 expands to two bytes and would
                    // otherwise overwrite the second before it is read.
                    byte[] crc = new byte[]
                        {
                            buffer[length],
                            buffer[length + 1]
                        };
                    length = SubstituteBytes(crc, 0, 1, length, buffer);
                    
                    return length;


                case DriverMode.FixedLength:
                    Crc.CalcCrcAndWriteResultToTheBuffer(buffer, 0, length - 1);
                    return length + 2;


                default:
                    break;
            }
            return length;
        }


    }
}
