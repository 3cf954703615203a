/*
 * Converts the weekly table of 1.x TPG versions between a byte buffer of fixed-length items and
 * BasicTpgValue week items. Item length follows ItemType, and each item holds a 2-byte big-endian
 * start minute followed by a value handled by GetItemState/SetItemState at offset 2. Parsing stops
 * at the first item whose start minute reaches MINUTES_IN_WEEK. Writing fills slots left over
 * after the given items with start 0xFFFF and zero value bytes. Derived versions build the table
 * with GetRawData_TpgV1XPart and encode exceptions themselves.
 */
using System;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    public abstract class TpgV1X_Specs : TpgSpecs
    {
        /// <summary>
        ///     Gets tpg (non-exception) item length.
        /// </summary>
        /// <returns>Length in bytes.</returns>
        protected int GetTpgItemLength()
        {
            switch (ItemType)
            {
                case ElementType.BOOL:
                // BOOL and UINT share the 4-byte layout: 2 bytes of start minute plus a 2-byte
                // value.
                case ElementType.UINT: return 4;
                case ElementType.REAL: return 8;
                default:
                    throw new NotImplementedException("This TPG value type is currently not supported by the basic driver.");
            }
        }

        /// <summary>
        ///     Get exception item length.
        /// </summary>
        /// <returns>Length in bytes.</returns>
        protected int GetExceptionItemLength()
        {
            switch (ItemType)
            {
                case ElementType.BOOL:
                case ElementType.UINT:
                case ElementType.REAL:
                    // Each exception item has two 4-byte packed dates and the value at offset 8.
                    return 12;

                default:
                    throw new NotImplementedException("This TPG value type is currently not supported by the basic driver.");
            }
        }

        /// <summary>
        ///     Parse TPG table data.
        /// </summary>
        /// <param name="buffer">Buffer to parse.</param>
        /// <returns>TPG weekly items.</returns>
        /// <exception cref="NotImplementedException">In case the buffer is in not supported format.</exception>
        public override BasicTpgValue ParseTpg(byte[] buffer)
        {
            int cnt = 0;
            int itemLength = GetTpgItemLength();

            // First pass counts items so the result array can be sized exactly. For example,
            // 8-byte REAL items in a 24-byte buffer whose third start minute is at or above
            // MINUTES_IN_WEEK give cnt 2.
            for (int i = 0; i < buffer.Length;)
            {
                if (BEConverter.GetUint16FromBuffer(buffer, i) >= MINUTES_IN_WEEK)
                    break;

                cnt++;
                i += itemLength;
            }

            var result = new BasicTpgValueItem[cnt];

            for (int i = 0; i < cnt; i++)
            {
                int startOffset = i * GetTpgItemLength();

                result[i].StartTime = TimeSpan.FromMinutes(BEConverter.GetUint16FromBuffer(buffer, startOffset));
                GetItemState(buffer, startOffset + 2, out result[i].BoolValue, out result[i].Int16Value, out result[i].Float32Value);
            }

            // With no items, the shared Empty value is returned instead of a value holding a
            // zero-length array.
            if (cnt == 0)
            {
                return BasicTpgValue.Empty;
            }
            else
            {
                return new BasicTpgValue
                {
                    WeekItems = result
                };
            }
        }

        /// <summary>
        ///     Common part of tpg to buffer conversion.
        /// </summary>
        /// <param name="tpgValue">tpg value.</param>
        /// <param name="tpgLength">tpg length.</param>
        /// <param name="tpgBuffer">resulting buffer.</param>
        protected void GetRawData_TpgV1XPart(BasicTpgValue tpgValue, uint tpgLength, out byte[] tpgBuffer)
        {
            tpgBuffer = new byte[tpgLength];
            int itemLength = GetTpgItemLength();
            // For example, tpgLength 20 with 8-byte items gives 2 slots: five items are cut to 2,
            // and a single item leaves the second slot to the filler loop.
            int usedItems = Math.Min((int)tpgLength / itemLength, tpgValue.WeekItems.Length);

            for (int i = 0; i < usedItems; i++)
            {
                // The cast drops any seconds from StartTime.
                BEConverter.SetUint16ToBuffer(tpgBuffer, itemLength * i, (ushort)tpgValue.WeekItems[i].StartTime.TotalMinutes);
                SetItemState(tpgBuffer, itemLength * i + 2, tpgValue.WeekItems[i].BoolValue, (ushort)tpgValue.WeekItems[i].Int16Value, tpgValue.WeekItems[i].Float32Value);
            }

            // fill the rest of the tpg buffer with invalid values
            for (; usedItems < tpgLength / itemLength; usedItems++)
            {
                BEConverter.SetUint16ToBuffer(tpgBuffer, itemLength * usedItems, (ushort)0xFFFF);

                for (int i = 2; i < itemLength; i++)
                    tpgBuffer[itemLength * usedItems + i] = 0;
            }
        }
    }
}
