/*
 * Encodes and decodes weekly time programs (TPG) in a 1588-byte block whose first 1568 bytes are 7
 * days × 8 slots × 28 bytes, and also holds a checksum and a time conversion helper. BuildRcTpg
 * and ParseRcTpg choose a vendor-specific writer or reader by driver id. Each writer zeroes the
 * block and, for a non-empty list, sorts the items by start time and uses TransitionIndexerItem to
 * find each day's run of items. Readers collect slots into items and pass them through
 * CreateWellDefinedTpg, which yields strictly increasing times where no two neighbours share a
 * value; the Saia reader first repairs slot pairs per day, marking dropped items with
 * TimeSpan.MinValue. RcLinkPacketDebugInfo entries feed GetFlow, GetStats and RcLinkStats, which
 * count TX, RX, errors and acknowledged data-point updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.JalmeDor.RT2Com.Shared;
using Microsoft.Extensions.Logging;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    internal class RcLinkHelpers
    {
        /// <summary>
        /// Bytes per day: 8 transition slots of 28 bytes each. The slot for day d, number n, starts
        /// at d*224 + n*28 from the block offset, so day 2 slot 1 is byte 476.
        /// </summary>
        public const int RCTPG_DAY_OFFSET = 28 * 8;
        public const int RCTPG_TRANSITION_OFFSET = 28;
        /// <summary>
        /// Every writer zeroes this many bytes and returns offset plus this length. That is 20
        /// bytes more than the 1568 bytes of day slots, so those trailing bytes are always written
        /// as zero.
        /// </summary>
        public const int RCTPG_LENGTH = 1588;
        /// <summary>
        /// 604800 seconds. Start times at or beyond this lie outside the week and are rejected by
        /// the validation code or skipped by the normalisation.
        /// </summary>
        public const int SECONDS_IN_WEEK = 7 * 24 * 3600;

        /// <summary>
        /// Sums bytes modulo 256. The first min(length, 6) bytes count twice, with the doubled
        /// value truncated to a byte. Byte 6 is never included, and bytes from index 7 on count
        /// once. For length 9 and bytes 1,1,1,1,1,1,x,3,4 the result is 6*2+3+4 = 19 whatever x is.
        /// </summary>
        public static byte CalculateCrc(byte[] buffer, int offset, int length)
        {
            byte checkSum = 0;
            for (int i = 0; i < Math.Min(length, 6); ++i)
            {
                checkSum += (byte)(buffer[i + offset] * 2);
            }

            // Real checksum appending:
            for (int i = 7; i < length; ++i)
            {
                checkSum += buffer[i + offset];
            }

            return checkSum;
        }

        public static DateTime ConvertRcEpochTimeToUtcDateTime(ulong value)
        {
            // The value is taken as Unix epoch seconds, and the result keeps DateTimeKind.Utc.
            DateTime localTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(value);
            // When the local time zone treats that instant as daylight saving time, one hour is
            // subtracted. Outside daylight saving the value passes through unchanged.
            if (TimeZoneInfo.Local.IsDaylightSavingTime(localTime))
            {
                localTime = localTime.Subtract(System.TimeSpan.FromHours(1));
            }

            return localTime;            
        }

        public static BasicTpgValue ParseRcTpg(byte[] buffer, int offset, int dllId, int maxTpgItems)
        {
            // Only the Saia id has its own reader. Any other id, Sauter included, is decoded with
            // the common layout.
            switch (dllId)
            {
                case (int) LegacyDriverDllId.SAIA_DLL_ID:
                    return ParseSaiaTpg(buffer, offset, maxTpgItems);
                default:
                    return ParseCommonRcTpg(buffer, offset, maxTpgItems);
            }
        }

        /// <summary>
        /// Returns the index just past the written block, so several blocks can be built one after
        /// another in one buffer. The common and Sauter writers sort weekItems in place, so the
        /// caller's array is reordered.
        /// </summary>
        public static int BuildRcTpg(byte[] buffer, int offset, LegacyDriverDllId dllId, BasicTpgValueItem[] weekItems, int maxTpgItems)
        {
            switch (dllId)
            {
                case LegacyDriverDllId.SAIA_DLL_ID:
                    return FillBufferWithSaiaTpgFormat(weekItems, buffer, offset, maxTpgItems);

                case LegacyDriverDllId.SAUTER_DLL_ID:
                    return FillBufferWithSauterTpgFormat(weekItems, buffer, offset, maxTpgItems);

                default:
                    return FillBufferWithCommonTpgFormat(weekItems, buffer, offset, maxTpgItems);
            }            
        }

        /// <summary>
        /// Reads hours, minutes and seconds from the first three slot bytes and adds whole days
        /// taken from the absolute offset divided by 224. That offset includes the block start, so
        /// callers add a correction of day minus offset/224. With a block at 200, day 2 slot 1 sits
        /// at 676; 676/224 = 3, and the correction of −1 brings it back to 2 days.
        /// </summary>
        private static TimeSpan ParseRcTpgTime(byte[] buffer, int offset)
        {
            var result = TimeSpan.Zero;
            // Requires four bytes from the offset. A negative offset, or one where offset+3 is
            // past the end, decodes as zero time.
            if (offset < 0 || offset + 3 >= buffer.Length)
            {
                return result;
            }

            var day = offset / RCTPG_DAY_OFFSET;
            var hours = buffer[offset];
            var minutes = buffer[offset+1];
            var seconds = buffer[offset+2];
            result = TimeSpan.FromDays(day) + TimeSpan.FromHours(hours) + TimeSpan.FromMinutes(minutes) + TimeSpan.FromSeconds(seconds);
            return result;
        }        

        // Creates from week list blank 28*8*7 buffer.
        private static int FillBufferWithCommonTpgFormat(BasicTpgValueItem[] weekItems, byte[] buffer, int offset, int maxTpgItems)
        {
            // Blank.
            for (int i = 0; i < RCTPG_LENGTH; ++i)
            {
                // The whole block is zeroed, including slots that stay unfilled, so every unused
                // slot keeps a used flag of 0.
                buffer[i + offset] = 0;
            }

            if (weekItems.Length == 0)
            {
                // Just return this kind of buffer - no need to fill zeroes with TPG.
                return offset + RCTPG_LENGTH;
            }

            // The sort is not stable, so equal start times keep no defined order;
            // GetTransitionIndexer needs the array sorted so each day's items are contiguous.
            Array.Sort(weekItems, (x, y) => x.StartTime.CompareTo(y.StartTime));
            // Items must have StartTime.Days between 0 and 6, because the indexer addresses a
            // seven-entry array by day number.
            var transitionIndexer = TransitionIndexerItem.GetTransitionIndexer(weekItems);

            for (int dayNumber = 0; dayNumber < 7; ++dayNumber)
            {
                // At most maxTpgItems slots per day are written, in start-time order, and any
                // further items for that day are not written. The readers scan only 8 slots per
                // day.
                for (int i = 0; i < Math.Min(maxTpgItems, transitionIndexer[dayNumber].Length); ++i)
                {
                    var item = weekItems[transitionIndexer[dayNumber].IndexInWeekItems + i];
                    int baseOffset = dayNumber * RCTPG_DAY_OFFSET + i*RCTPG_TRANSITION_OFFSET + offset;

                    // Only hours, minutes and seconds are stored. The day comes from the slot
                    // position, and byte 3 stays zero.
                    buffer[baseOffset] = (byte)item.StartTime.Hours;
                    buffer[baseOffset + 1] = (byte)item.StartTime.Minutes;
                    buffer[baseOffset + 2] = (byte)item.StartTime.Seconds;

                    // Int16Value is stored as its 16-bit pattern from byte 4. The cast keeps the
                    // bits of negative values, and the readers cast back to short.
                    ParsingHelpers.PlaceUInt16ToBuffer(buffer, baseOffset + 4, false, (UInt16)item.Int16Value);

                    buffer[baseOffset + 8] = 1; // Used flag indicator.
                }
            }

            return offset + RCTPG_LENGTH;
        }

        /// <summary>
        /// Writes the Saia layout, where a day's slots describe switching within that day only. A
        /// day that begins with a nonzero value gets an explicit 00:00 item of value 1. A day that
        /// is on throughout is written as a 23:59 pair of value 1 then 0. transitionLimit caps the
        /// slots used per day, and if the day would still be on when only the last slot is left,
        /// that slot gets a 23:59 value-0 item.
        /// </summary>
        private static int FillBufferWithSaiaTpgFormat(BasicTpgValueItem[] weekItems, byte[] buffer, int offset, int transitionLimit)
        {
            // Blank.
            for (int i = 0; i < RCTPG_LENGTH; ++i)
            {
                buffer[i + offset] = 0;
            }

            if (weekItems.Length == 0)
            {
                // Just return this kind of buffer - no need to fill zeroes with TPG.
                return offset + RCTPG_LENGTH;
            }

            // Here we need to take TPG and format (validate) it according to the Saia TPG specification.
            weekItems = CreateWellDefinedTpg(weekItems).WeekItems;
            // weekItems now refers to the array returned by CreateWellDefinedTpg, so this sort
            // acts on that array and not on the caller's.
            Array.Sort(weekItems, (x, y) => x.StartTime.CompareTo(y.StartTime));
            var transitionIndexer = TransitionIndexerItem.GetTransitionIndexer(weekItems);

            // True when the last value written for the previous day was nonzero, meaning the
            // output carries on past midnight into this day.
            bool shouldStartOpenedDay = false;
            for (int day = 0; day < 7; ++day)
            {
                int transitionNo = 0;
                // An empty day that follows a day ending on is written as the 23:59 pair in slots
                // 0 and 1. The flag stays set, so each following empty day gets the same pair.
                if (transitionIndexer[day].Length == 0)
                {
                    if (shouldStartOpenedDay)
                    {
                        InsertTpgItemToBuffer(buffer, offset, day, 0, new BasicTpgValueItem {StartTime = new TimeSpan(day, 23, 59, 0 ), Int16Value = 1});
                        InsertTpgItemToBuffer(buffer, offset, day, 1, new BasicTpgValueItem {StartTime = new TimeSpan(day, 23, 59, 0 ), Int16Value = 0});
                    }                        
                    continue;
                }

                // This is the day's earliest item, which the corner cases below test.
                var initialTransition = weekItems[transitionIndexer[day].IndexInWeekItems];
                // If the day is started by closing transition (i.e. first (H:M) == (0:0), then InitialValue should definitely be 1.

                if (transitionIndexer[day].Length == 1 && initialTransition.StartTime.Hours == 0 
                                                       && initialTransition.StartTime.Minutes == 0 && initialTransition.Int16Value == 1)
                {
                    // In such corner case we should "start that day fresh" (day without transitions).
                    InsertTpgItemToBuffer(buffer, offset, day, 0, new BasicTpgValueItem {StartTime = new TimeSpan(day, 23, 59, 0), Int16Value = 1});
                    InsertTpgItemToBuffer(buffer, offset, day, 1, new BasicTpgValueItem {StartTime = new TimeSpan(day, 23, 59, 0), Int16Value = 0});
                    // The day switches on at midnight and stays on, so the next day must also
                    // begin on.
                    shouldStartOpenedDay = true;
                    continue;
                }

                if (shouldStartOpenedDay)
                {
                    // When the day starts on and its only item is 23:59 with value 0, the day is
                    // on until its end. This is encoded as the same 23:59 pair, and the flag is
                    // cleared because the day ends off.
                    if (transitionIndexer[day].Length == 1 && initialTransition.StartTime.Hours == 23 
                        && initialTransition.StartTime.Minutes == 59 && initialTransition.Int16Value == 0)
                    {
                        InsertTpgItemToBuffer(buffer, offset, day, 0, new BasicTpgValueItem {StartTime = new TimeSpan(day, 23, 59, 0), Int16Value = 1});
                        InsertTpgItemToBuffer(buffer, offset, day, 1, new BasicTpgValueItem {StartTime = new TimeSpan(day, 23, 59, 0), Int16Value = 0});
                        shouldStartOpenedDay = false;
                        continue;
                    }

                    // Otherwise an 00:00 item of value 1 opens the day in slot 0, and the day's
                    // own items follow from slot 1.
                    InsertTpgItemToBuffer(buffer, offset, day, 0, new BasicTpgValueItem {StartTime = new TimeSpan(day, 0, 0, 0), Int16Value = 1});
                    transitionNo = 1;
                }

                // Example with limit 8: a lone Monday 22:00 item of value 1 fills Monday slot 0
                // and sets the flag. A Tuesday 06:00 item of value 0 then becomes Tuesday slot 0 =
                // 00:00 value 1 and slot 1 = 06:00 value 0.
                for (int i = 0; i < transitionIndexer[day].Length; ++i)
                {
                    short endingInt16Value = 0;
                    var item = weekItems[transitionIndexer[day].IndexInWeekItems + i];
                    // When only the last usable slot is left and the item would switch on, a 23:59
                    // value-0 item is written instead, so the day's slots end off. The flag then
                    // follows the value of the day's final item, so the next day still starts on
                    // if that value is nonzero.
                    if (transitionNo == transitionLimit-1 && item.Int16Value == 1)
                    {
                        // For Saia (TransitionLimit-1)th item should definitely off.
                        InsertTpgItemToBuffer(buffer, offset, day, transitionNo, new BasicTpgValueItem {BoolValue = false, Int16Value = 0, Float32Value = 0, StartTime = new TimeSpan(day, 23, 59, 0)});
                        endingInt16Value = weekItems[transitionIndexer[day].IndexInWeekItems + transitionIndexer[day].Length - 1].Int16Value;
                    }
                    else
                    {                            
                        InsertTpgItemToBuffer(buffer, offset, day, transitionNo, item);
                        endingInt16Value = item.Int16Value;
                    }

                    if (endingInt16Value != 0)
                    {
                        shouldStartOpenedDay = true;
                    }
                    else
                    {
                        shouldStartOpenedDay = false;
                    }

                    // Stops once transitionLimit slots are used, and the rest of the day's items
                    // are not written. With a limit of 8 this is slots 0 to 7 at most.
                    if (++transitionNo == transitionLimit)
                    {
                        break;
                    }                        
                }

                // If exactly one slot remains and the day still ends on, that slot gets a 23:59
                // value-0 item. shouldStartOpenedDay stays true, so the next day opens with an
                // 00:00 item of value 1.
                if (transitionNo == transitionLimit-1 & shouldStartOpenedDay)
                {
                    InsertTpgItemToBuffer(buffer, offset, day, transitionNo, new BasicTpgValueItem {BoolValue = false, Int16Value = 0, Float32Value = 0, StartTime = new TimeSpan(day, 23, 59, 0)});
                }
            }

            return offset + RCTPG_LENGTH;
        }

        /// <summary>
        /// Uses the same layout as the common writer, except that the week's earliest item is left
        /// out when its value is 0.
        /// </summary>
        private static int FillBufferWithSauterTpgFormat(BasicTpgValueItem[] weekItems, byte[] buffer, int offset, int maxTpgItems)
        {
            // Blank.
            for (int i = 0; i < RCTPG_LENGTH; ++i)
            {
                buffer[i + offset] = 0;
            }

            if (weekItems.Length == 0)
            {
                // Just return this kind of buffer - no need to fill zeroes with TPG.
                return offset + RCTPG_LENGTH;
            }

            Array.Sort(weekItems, (x, y) => x.StartTime.CompareTo(y.StartTime));
            var transitionIndexer = TransitionIndexerItem.GetTransitionIndexer(weekItems);

            bool isFirstItemWritten = false;
            for (int dayNumber = 0; dayNumber < 7; ++dayNumber)
            {
                for (int i = 0; i < Math.Min(maxTpgItems, transitionIndexer[dayNumber].Length); ++i)
                {
                    // This is checked only on the first iteration that writes anything, which is
                    // slot 0 of the earliest non-empty day, that is weekItems[0] after the sort.
                    // Skipping it leaves that slot zeroed with used flag 0. The day's later items
                    // keep their slot numbers, so that day's data starts at slot 1.
                    if (isFirstItemWritten == false)
                    {
                        isFirstItemWritten = true;
                        if (weekItems[0].Int16Value == 0)
                        {
                            // If the first item value is 0, then it is "duplicate" with "empty transitions" and no need to write it.
                            // Note that we assume that PID VALUE (i.e. start TIMESPAN) is correct.
                            continue;
                        }
                    }
                    
                    var item = weekItems[transitionIndexer[dayNumber].IndexInWeekItems + i];
                    int currentOffset = dayNumber * RCTPG_DAY_OFFSET + i * RCTPG_TRANSITION_OFFSET + offset;

                    buffer[currentOffset] = (byte) item.StartTime.Hours;
                    buffer[currentOffset + 1] = (byte) item.StartTime.Minutes;
                    buffer[currentOffset + 2] = (byte) item.StartTime.Seconds;

                    ParsingHelpers.PlaceUInt16ToBuffer(buffer, currentOffset + 4, false, (UInt16) item.Int16Value);

                    buffer[currentOffset + 8] = 1; // Used flag indicator.
                }
            }

            return offset + RCTPG_LENGTH;
        }

        /// <summary>
        /// Writes one slot at day*224 + transitionNo*28. Only the hours, minutes and seconds of
        /// StartTime are stored, so the day part of the TimeSpans built by the Saia writer does not
        /// reach the bytes; the day argument alone picks the position.
        /// </summary>
        private static void InsertTpgItemToBuffer(byte[] buffer, int offset, int day, int transitionNo, BasicTpgValueItem weekItem, bool isUsed = true)
        {
            int baseOffset = day*RCTPG_DAY_OFFSET + transitionNo*RCTPG_TRANSITION_OFFSET + offset;

            buffer[baseOffset] = (byte)weekItem.StartTime.Hours;
            buffer[baseOffset + 1] = (byte)weekItem.StartTime.Minutes;
            buffer[baseOffset + 2] = (byte)weekItem.StartTime.Seconds;

            ParsingHelpers.PlaceUInt16ToBuffer(buffer, baseOffset + 4, false, (UInt16)weekItem.Int16Value);
            buffer[baseOffset + 8] = (byte) (isUsed ? 1 : 0); // Used flag indicator.
        }

        /// <summary>
        /// Makes two passes over the 7 × 8 slots. The first counts slots whose used flag is exactly
        /// 1 to size the array, and the second decodes them in day and slot order. Values are read
        /// as 16 bits and cast to short, so a stored 0xFFFF becomes −1. BoolValue is then false,
        /// because it is set only for positive values.
        /// </summary>
        public static BasicTpgValue ParseCommonRcTpg(byte[] buffer, int offset, int maxTpgItems)
        {
            int itemCount = 0;
            for (int day = 0; day < 7; ++day)
            {
                for (int i = 0; i < 8; ++i)
                {
                    int baseOffset = day * RCTPG_DAY_OFFSET + i * RCTPG_TRANSITION_OFFSET + offset;
                    if (buffer[baseOffset + 8] == 1)
                    {
                        itemCount++;
                    }
                }
            }

            var weekItems = new BasicTpgValueItem[itemCount];
            int counter = 0;
            for (int day = 0; day < 7; ++day)
            {
                for (int i = 0; i < 8; ++i)
                {
                    int baseOffset = day * RCTPG_DAY_OFFSET + i * RCTPG_TRANSITION_OFFSET + offset;
                    if (buffer[baseOffset + 8] == 1)
                    {
                        var value = ParsingHelpers.GetUInt16FromBuffer(buffer, baseOffset + 4, false);
                        var item = new BasicTpgValueItem();
                        // The added days cancel the block offset that ParseRcTpgTime includes in
                        // its day count. This leaves exactly day whole days plus the slot's clock
                        // time.
                        item.StartTime = ParseRcTpgTime(buffer, baseOffset) + TimeSpan.FromDays(day - baseOffset / RCTPG_DAY_OFFSET);
                        item.Int16Value = (short)value;
                        item.Float32Value = item.Int16Value;
                        item.BoolValue = item.Int16Value > 0;

                        weekItems[counter] = item;
                        counter++;
                    }
                }
            }

            // A block with no used slots yields the minimal well-defined value instead of an empty
            // list.
            if (weekItems.Length == 0)
            {
                return BasicTpgValue.CreateMinimalWellDefined();
            }

            // CreateWellDefinedTpg picks items by time itself, so its result does not depend on
            // this ordering.
            Array.Sort(weekItems, (x, y) => x.StartTime.CompareTo(y.StartTime));
            return CreateWellDefinedTpg(weekItems);
        }

        /// <summary>
        /// Requires, for two or more items, times strictly increasing and within [0, one week),
        /// neighbours differing in BoolValue, Int16Value or Float32Value, and first and last
        /// differing too. A single item needs only a valid time, and a null or empty list fails.
        /// Example: 08:00 value 1, 12:00 value 1, 17:00 value 0 fails on the repeated neighbour.
        /// Float values are compared exactly.
        /// </summary>
        public static bool TpgHasWellDefinedItems(BasicTpgValueItem[] items)
        {
            if (items == null || items.Length == 0)
            {
                return false;
            }

            if (items.Length > 1)
            {
                var firstItem = items[0];
                var lastItem = items[items.Length - 1];

                // ESC. Empty list (first item == last item).
                if (firstItem.BoolValue == lastItem.BoolValue
                    && firstItem.Int16Value == lastItem.Int16Value
                    && firstItem.Float32Value == lastItem.Float32Value)
                {
                    return false;
                }

                // ESC. No holes in TPG.
                for (int i = 0; i < items.Length - 1; ++i)
                {
                    var cur = items[i];
                    var next = items[i+1];
                    if (cur.StartTime >= next.StartTime || cur.StartTime.Ticks < 0 || cur.StartTime.TotalSeconds >= SECONDS_IN_WEEK ||
                      (cur.BoolValue == next.BoolValue && cur.Int16Value == next.Int16Value && cur.Float32Value == next.Float32Value))
                    {
                        return false;
                    }
                }
                // The pair loop checks the range only for the earlier item of each pair, so the
                // last item's range is checked here.
                if (items[items.Length-1].StartTime.Ticks < 0 || items[items.Length - 1].StartTime.TotalSeconds >= SECONDS_IN_WEEK)
                {
                    return false;
                }
            }
            else
            {
                if (items[0].StartTime.Ticks < 0 || items[0].StartTime.TotalSeconds >= SECONDS_IN_WEEK)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the result by repeated selection. Each round scans all items for the earliest
        /// start time that is nonnegative, under one week and strictly after the last picked item,
        /// and whose value differs from that item; any value is accepted on the first pick. Items
        /// that share a picked time or repeat the previous value are therefore dropped, and input
        /// order does not matter. It runs in O(n²) and stops at the first round that finds nothing.
        /// </summary>
        public static BasicTpgValue CreateWellDefinedTpg(BasicTpgValueItem[] weekItems)
        {
            var hasWellDefinedArray = new BasicTpgValueItem[weekItems.Length];
            var lastAddedItem = BasicTpgValueItem.Zero;
            // −1 s lets an item at exactly 00:00 of day 0 pass the strictly-later test on the
            // first round.
            lastAddedItem.StartTime = System.TimeSpan.FromSeconds(-1);
            int hasWellDefinedIndex = 0;

            for (int j = 0; j < weekItems.Length; ++j)
            {
                int minDateIndex = -1;
                // Starting at one week excludes items at or past 604800 s, because a candidate
                // must be strictly below the current minimum.
                var minTimeSpan = TimeSpan.FromSeconds(SECONDS_IN_WEEK);

                for (int i = 0; i < weekItems.Length; ++i)
                {
                    BasicTpgValueItem item = weekItems[i];
                    // Amount of seconds [0 to 604799].
                    if (item.StartTime.Ticks >= 0 && minTimeSpan > item.StartTime && lastAddedItem.StartTime < item.StartTime)
                    {
                        // On equal times, the first qualifying item in input order wins, because
                        // later ones are not strictly smaller.
                        if (hasWellDefinedIndex == 0 || lastAddedItem.BoolValue != item.BoolValue || lastAddedItem.Int16Value != item.Int16Value || lastAddedItem.Float32Value != item.Float32Value)
                        {
                            minDateIndex = i;
                            minTimeSpan = item.StartTime;                            
                        }
                    }
                }

                if (minDateIndex > -1)
                {
                    hasWellDefinedArray[hasWellDefinedIndex] = weekItems[minDateIndex];
                    lastAddedItem = weekItems[minDateIndex];
                    hasWellDefinedIndex++;
                }
                else
                {
                    break;
                }                    
            }

            if (hasWellDefinedIndex == 0)
            {
                return BasicTpgValue.CreateMinimalWellDefined();
            }

            // When first and last share a value, the first item is dropped. The new first is the
            // old second, which differs from the old first and so from the last; the ends then
            // always differ. Example: 00:00 value 0, 08:00 value 1, 17:00 value 0 becomes 08:00
            // value 1, 17:00 value 0.
            int lastWeekTransitionIsUnused = 0;
            if (hasWellDefinedIndex > 1)
            {
                var firstItem = hasWellDefinedArray[0];
                var lastItem = hasWellDefinedArray[hasWellDefinedIndex - 1];
                if (firstItem.BoolValue == lastItem.BoolValue
                    && firstItem.Int16Value == lastItem.Int16Value
                    && firstItem.Float32Value == lastItem.Float32Value)
                {
                    lastWeekTransitionIsUnused = 1;
                }
            }                

            weekItems = new BasicTpgValueItem[hasWellDefinedIndex - lastWeekTransitionIsUnused];
            for (int i = 0; i < weekItems.Length; ++i)
            {
                weekItems[i] = hasWellDefinedArray[i + lastWeekTransitionIsUnused];
            }

            return new BasicTpgValue() {WeekItems = weekItems};
        }

        /// <summary>
        /// A slot counts as present when its used flag is 1. It also counts, whatever that flag
        /// holds, when its hour and minute bytes read 23 and 59.
        /// </summary>
        public static bool IsValidSaiaTpgItem(byte[] buffer, int offset)
        {
            if (buffer[offset] == 23 && buffer[offset + 1] == 59) // Weird saia case. Revealed in real world situation with certain controllers.
            {
                return true;
            }
            return buffer[offset + 8] == 1;
        }

        
        /// <summary>
        /// Decodes the slots per day, lets ShuffleSaiaTpgItems rewrite or mark the slot pairs the
        /// Saia layout uses, removes the marked items and normalises the rest. transitionLimit only
        /// bounds how many leading slots of each day the pair repair examines.
        /// </summary>
        public static BasicTpgValue ParseSaiaTpg(byte[] buffer, int offset, int transitionLimit)
        {
            var weekItems = ParseRcTpgToWeekArray(buffer, offset, IsValidSaiaTpgItem);
            ShuffleSaiaTpgItems(weekItems, transitionLimit);
            return CreateWellDefinedTpg(FlattenSaiaTpgItems(weekItems));            
        }

        /// <summary>
        /// Uses the same two-pass count-then-fill scan as ParseCommonRcTpg, with the slot test
        /// supplied by the caller. The items are kept in seven per-day arrays in slot order, and a
        /// day with no valid slot gets an empty array.
        /// </summary>
        private static BasicTpgValueItem[][] ParseRcTpgToWeekArray(byte[] buffer, int offset, Func<byte[], int, bool> IsValidTpgEvent)
        {
            var result = new BasicTpgValueItem[7][];

            for (int day = 0; day < 7; ++day)
            {
                int validCount = 0;

                for (int i = 0; i < 8; ++i)
                {
                    int baseOffset = day * RCTPG_DAY_OFFSET + i * RCTPG_TRANSITION_OFFSET + offset;
                    
                    if (IsValidTpgEvent(buffer, baseOffset))
                    {
                        validCount++;
                    }
                }

                result[day] = new BasicTpgValueItem[validCount];
            }

            for (int day = 0; day < 7; ++day)
            {
                int counter = 0;
                for (int i = 0; i < 8; ++i)
                {
                    int baseOffset = day * RCTPG_DAY_OFFSET + i * RCTPG_TRANSITION_OFFSET + offset;

                    if (IsValidTpgEvent(buffer, baseOffset))
                    {
                        // Build the real RC value.
                        var value = ParsingHelpers.GetUInt16FromBuffer(buffer, baseOffset + 4);
                        var item = new BasicTpgValueItem();
                        item.StartTime = ParseRcTpgTime(buffer, baseOffset) + TimeSpan.FromDays(day - baseOffset / RCTPG_DAY_OFFSET);
                        item.Int16Value = (short)value;
                        item.Float32Value = item.Int16Value;
                        item.BoolValue = item.Int16Value > 0;

                        result[day][counter] = item;
                        counter++;
                    }
                }
                
            }
            
            return result;
        }


        /// <summary>
        /// Repairs each day's array in place. Items to drop get StartTime = TimeSpan.MinValue,
        /// which FlattenSaiaTpgItems filters out. Pairs (0,1), (2,3) and so on are examined while i
        /// &lt; transitionLimit/2, so with a limit of 8 only pairs (0,1) and (2,3) are looked at. A
        /// pair out of order is swapped, and a pair with equal times is rewritten as below.
        /// </summary>
        private static void ShuffleSaiaTpgItems(BasicTpgValueItem[][] weekItems, int transitionLimit)
        {                        
            for (int day = 0; day < 7; ++day) // Helps to find "ghost transition" (when 2 transitions are having the same Time).
            {
                for (int i = 0; i < transitionLimit / 2; i += 2) //Only take even elements
                {
                    if (weekItems[day].Length <= i + 1)
                    {
                        break;
                    }

                    if (weekItems[day][i].StartTime == weekItems[day][i + 1].StartTime)
                    {
                        // A 23:59 pair at slot 0 is what the Saia writer emits for a day that is
                        // on from its start. The first item therefore becomes an item of value 1
                        // at 00:00 of that day, while at later slots the first item is dropped.
                        if (weekItems[day][i].StartTime.Hours == 23 && weekItems[day][i].StartTime.Minutes == 59)
                        {
                            // Make 1st as '0-check'.
                            if (i == 0)
                            {
                                weekItems[day][i] = BasicTpgValueItem.Zero;
                                weekItems[day][i].StartTime = TimeSpan.FromDays(day);
                                weekItems[day][i].Int16Value = 1;
                                weekItems[day][i].Float32Value = 1;
                                weekItems[day][i].BoolValue = true;
                            }
                            else
                            {
                                // We should skip it anyway due to 23:59, 1 pair.
                                weekItems[day][i].StartTime = TimeSpan.MinValue;
                            }

                            // The closing off is dropped on the last day or when the next day
                            // starts with the same value, since the state then simply continues.
                            // An empty next day keeps the closing off.
                            if (day == 6 || (weekItems[day + 1].Length != 0 && weekItems[day + 1][0].Int16Value == weekItems[day][i + 1].Int16Value))
                            {
                                weekItems[day][i + 1].StartTime = TimeSpan.MinValue;
                            }
                        }
                        else
                        {   // 00:23 ghost (i.e 23:59 ghost in "unerased" areas of EEPROM)
                            // For equal times other than 23:59, the first item is reset to
                            // BasicTpgValueItem.Zero at the start of the day at slot 0, and
                            // dropped at later slots. The second item is dropped in both cases.
                            weekItems[day][i] = BasicTpgValueItem.Zero;
                            weekItems[day][i].StartTime = TimeSpan.FromDays(day);

                            if (i != 0)
                            {
                                weekItems[day][i].StartTime = TimeSpan.MinValue;
                            }

                            weekItems[day][i + 1].StartTime = TimeSpan.MinValue;
                        }
                    }
                    else if (weekItems[day][i].StartTime > weekItems[day][i + 1].StartTime)
                    {
                        // Only the two items of the pair are compared, so this is not a full sort
                        // of the day.
                        var tempItem = weekItems[day][i];
                        weekItems[day][i] = weekItems[day][i + 1];
                        weekItems[day][i + 1] = tempItem;
                    }
                }

                if (day > 0 && weekItems[day - 1].Length != 0 && weekItems[day].Length != 0)
                {
                    // Saia-specific TPG Buttons touch fix.
                    var lastItem = weekItems[day - 1][weekItems[day - 1].Length - 1];
                    // When the previous day ends with a 23:59 item and this day starts at 00:00
                    // with a different value, the 23:59 item is dropped. The value change is then
                    // kept only at this day's 00:00.
                    if (lastItem.Int16Value != weekItems[day][0].Int16Value 
                        && lastItem.StartTime.Hours == 23 && lastItem.StartTime.Minutes == 59 
                        && weekItems[day][0].StartTime.Hours == 0 && weekItems[day][0].StartTime.Minutes == 0)
                    {
                        weekItems[day - 1][weekItems[day - 1].Length - 1].StartTime = TimeSpan.MinValue;
                    }
                }
            }            
        }
        
        /// <summary>
        /// Makes two passes: it counts the items not marked with TimeSpan.MinValue, then copies
        /// them day by day in slot order. The result need not be sorted by time, since
        /// CreateWellDefinedTpg orders it afterwards.
        /// </summary>
        private static BasicTpgValueItem[] FlattenSaiaTpgItems(BasicTpgValueItem[][] weekItems)
        {
            int arrayLength = 0;
            for (int day = 0; day < 7; ++day)
            {
                for (int i = 0; i < weekItems[day].Length; ++i)
                {
                    if (weekItems[day][i].StartTime != TimeSpan.MinValue)
                    {
                        arrayLength++;
                    }
                }
            }

            var result = new BasicTpgValueItem[arrayLength];
            arrayLength = 0;
            for (int day = 0; day < 7; ++day)
            {
                for (int i = 0; i < weekItems[day].Length; ++i)
                {
                    if (weekItems[day][i].StartTime != TimeSpan.MinValue)
                    {
                        result[arrayLength] = weekItems[day][i];
                        arrayLength++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Locates one day's run in a weekItems array sorted by start time. IndexInWeekItems is the
        /// day's first item and Length the number of its items, and a day with no items keeps both
        /// at 0.
        /// </summary>
        private struct TransitionIndexerItem
        {
            public int IndexInWeekItems { get; set; }
            public int Length { get; set; }

            /// <summary>
            /// Relies on all items of a day being contiguous; a day that reappeared later would
            /// have its start index overwritten while Length kept counting. Example: days 0, 0, 2
            /// give day 0 = (0, 2), day 2 = (2, 1) and (0, 0) for the rest. A Days value outside 0
            /// to 6 throws an index exception.
            /// </summary>
            public static TransitionIndexerItem[] GetTransitionIndexer(BasicTpgValueItem[] weekItems)
            {
                var result = new TransitionIndexerItem[7];
                int previousDay = -1;

                for (int i = 0; i < weekItems.Length; ++i)
                {
                    int dayNumber = weekItems[i].StartTime.Days;
                    if (previousDay != dayNumber)
                    {
                        previousDay = dayNumber;
                        result[previousDay].IndexInWeekItems = i;
                    }

                    result[previousDay].Length++;
                }

                return result;
            }
        }
    }

    /// <summary>
    /// One entry of a packet trace: its time, its DebugInfoType (TX, RX and Error are used below),
    /// the packet header and an optional message.
    /// </summary>
    public struct RcLinkPacketDebugInfo
    {
        public DateTime TimeStamp { get; set; }
        public DebugInfoType InfoType { get; set; }
        public RcLinkPacketHeader PacketHeader { get; set; }
        public string Message { get; set; }
        
        /// <summary>
        /// Stamps the entry with the current UTC time.
        /// </summary>
        public static RcLinkPacketDebugInfo Now(DebugInfoType infoType, RcLinkPacketHeader packetHeader, string addMessage = null)
        {
            return new RcLinkPacketDebugInfo()
            {
                TimeStamp = DateTime.UtcNow,
                InfoType = infoType,
                PacketHeader = packetHeader,
                Message = addMessage
            };
        }
        
        /// <summary>
        /// Error entries carry no header, so PacketHeader keeps its default value. ToString does
        /// not read it for them.
        /// </summary>
        public static RcLinkPacketDebugInfo Error(string errorMessage)
        {
            return new RcLinkPacketDebugInfo()
            {
                TimeStamp = DateTime.UtcNow,
                InfoType = DebugInfoType.Error,
                Message = errorMessage,
            };
        }

        /// <summary>
        /// Returns the newest headCount entries, oldest first, one per line. With 50 entries and
        /// headCount 20, indices 30 to 49 are listed; with fewer entries than headCount, all are
        /// listed.
        /// </summary>
        public static string GetFlow(List<RcLinkPacketDebugInfo> infoList, int headCount = 20)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = Math.Max(0, infoList.Count - headCount); i < infoList.Count; ++i)
            {
                builder.AppendLine(infoList.ElementAt(i).ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Tallies one snapshot: errors, TX entries, every other non-error entry as RX, and DP_ACT
        /// entries directly followed by an ACK. The rate divides that last count by the seconds
        /// between the first and last entries, so the list is expected in time order.
        /// </summary>
        public static string GetStats(List<RcLinkPacketDebugInfo> infoList)
        {
            if (infoList.Count < 2)
            {
                return "Too few samples.";
            }

            int txItems = 0;
            int rxItems = 0;
            int errors = 0;
            int dbPerSecond = 0;

            for (int i = 0; i < infoList.Count; ++i)
            {
                var curItem = infoList.ElementAt(i);
                // For the last entry there is no successor, and ElementAtOrDefault yields the
                // default struct.
                var nextItem = infoList.ElementAtOrDefault(i + 1);

                if (curItem.InfoType != DebugInfoType.Error)
                {
                    if (curItem.InfoType == DebugInfoType.TX)
                    {
                        txItems++;
                    }
                    else
                    {
                        rxItems++;
                    }

                    if (curItem.PacketHeader.Command == RcCommands.RCCM_DP_ACT && curItem.InfoType != DebugInfoType.Error)
                    {
                        if (nextItem.PacketHeader.Command == RcCommands.RCCM_ACK)
                        {
                            dbPerSecond++;
                        }
                    }
                }
                else
                {
                    errors++;
                }
            }

            double cycleLength = dbPerSecond / (infoList.Last().TimeStamp - infoList.First().TimeStamp).TotalSeconds;

            return $"TX = {txItems} RX = {rxItems} Errors = {errors} DB = {dbPerSecond} DbPerSecond = {cycleLength}";
        }

        /// <summary>
        /// The hh format gives a 12-hour clock with no AM/PM marker. In the error branch, the space
        /// after the colon is part of the format and is printed.
        /// </summary>
        public override string ToString()
        {
            if (InfoType == DebugInfoType.Error)
            {
                return string.Format("{0: hh:mm:ss.fff} Error: {1} ", TimeStamp, Message);
            }
            else
            {
                return string.Format("{0:hh:mm:ss.fff} {1}: {2} {3}", TimeStamp, InfoType, PacketHeader.Command, Message);
            }
        }
    }

    /// <summary>
    /// Accumulates counts over successive UpdateStats calls and never resets them, so each call
    /// must get only entries not passed before, or they are counted again. The rate is measured
    /// from the first timestamp ever seen.
    /// </summary>
    public class RcLinkStats
    {
        public int TXPackets { get; set; }
        public int RXPackets { get; set; }
        public int ErrorCount { get; set; }
        public int UpdatedDP { get; set; }

        public double DPPerSecond { get; set; }
        /// <summary>
        /// Set once, from the first list with two or more entries, and kept as the start of the
        /// rate interval.
        /// </summary>
        private DateTime FirsTimeStamp = DateTime.MinValue;

        /// <summary>
        /// Used only by ToString to turn the rate into CycleLength.
        /// </summary>
        private int m_ElementsCount;

        public RcLinkStats(int elementsCount)
        {
            m_ElementsCount = elementsCount;
        }

        /// <summary>
        /// Unlike GetStats, RX counts only RX entries, and an updated data point needs a DP_ACT
        /// entry followed directly by a TX entry carrying an ACK. A list with fewer than two
        /// entries changes nothing, not even the first timestamp.
        /// </summary>
        public void UpdateStats(List<RcLinkPacketDebugInfo> infoList)
        {
            if (infoList.Count < 2)
            {
                return;
            }
            
            for (int i = 0; i < infoList.Count; ++i)
            {
                var curItem = infoList.ElementAt(i);
                var nextItem = infoList.ElementAtOrDefault(i + 1);

                if (curItem.InfoType != DebugInfoType.Error)
                {
                    if (curItem.InfoType == DebugInfoType.TX)
                    {
                        TXPackets++;
                    }

                    if (curItem.InfoType == DebugInfoType.RX)
                    {
                        RXPackets++;
                    }

                    if (curItem.PacketHeader.Command == RcCommands.RCCM_DP_ACT && nextItem.InfoType == DebugInfoType.TX)
                    {
                        if (nextItem.PacketHeader.Command == RcCommands.RCCM_ACK)
                        {
                            UpdatedDP++;
                        }
                    }
                }
                else
                {
                    ErrorCount++;
                }
            }

            if (FirsTimeStamp == DateTime.MinValue)
            {
                FirsTimeStamp = infoList.First().TimeStamp;
            }

            // Elapsed time runs from the first entry ever seen to the newest entry in this list.
            // Zero or negative time gives a rate of 0 instead of a division; 30 updates over 10 s
            // give 3 per second.
            double secondsElapsed = (infoList.Last().TimeStamp - FirsTimeStamp).TotalSeconds;
            if (secondsElapsed > 0)
            {
                DPPerSecond = UpdatedDP / secondsElapsed;
            }
            else
            {
                DPPerSecond = 0;
            }
        }

        public override string ToString()
        {
            // CycleLength is m_ElementsCount divided by the rate, so 100 elements at 50 per second
            // give 2. With a rate of 0 this double division gives infinity, or NaN when the count
            // is also 0.
            return $"***{DateTime.UtcNow: hh:mm:ss.fff}: TX = {TXPackets} RX = {RXPackets} Errors = {ErrorCount} DB = {UpdatedDP} DbPerSecond = {DPPerSecond} CycleLength = {m_ElementsCount/DPPerSecond}";
        }
    }

    /// <summary>
    /// Three-part data point address. ToString joins the parts with commas, for example 1,2,3.
    /// </summary>
    public struct RcLinkDPAddress
    {
        public UInt32 Equipment;
        public UInt32 Group;
        public UInt32 Number;

        public override string ToString()
        {
            return $"{Equipment},{Group},{Number}";
        }
    }
}
