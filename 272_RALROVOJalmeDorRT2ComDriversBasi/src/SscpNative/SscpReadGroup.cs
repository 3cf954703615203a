/*
 * Gathers the read elements of one group, merges those that share a VariableDefinition, and splits
 * the merged entries into SscpReadGroupSegment requests. Each request must fit both a byte budget
 * and a cap on variables per request. Init must run first: it calls AggregateElements, which fills
 * m_AggregatedElements and the totals, then sets the first length limit and splits. GetNextSegment
 * then hands out one segment per call and re-splits when the caller reports a smaller maximum data
 * size. TransferFlags decides whether each variable costs 12 or 4 request bytes.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    [SerializationGuid("E49DA869-69CD-4A71-82B4-F0B7237ECE8D")]
    public class SscpReadGroup : ReadGroup<SscpReadElement>
    {
        /// <summary>
        /// 20 B for telegram overhead. (although 30 B was measured)
        /// </summary>
        public const int TelegramHeaderFooterReserve = 20;

        public ValueTransferFlags TransferFlags { get; private set; }
        /// <summary>
        /// Recomputed by AggregateElements on each Init. SplitToSegments compares these totals
        /// against the current limit to decide whether one segment is enough.
        /// </summary>
        public int TotalLength { get; set; }
        public int TotalCount { get; set; }


        private List<SscpReadGroupSegment> m_Segments = new List<SscpReadGroupSegment>();


        /// <summary>
        /// Aggregated arrray of read elements - elements with the same variable definition are assembled into one <para/>
        /// array under one entry in the field.
        /// </summary>
        private SscpReadElement[][] m_AggregatedElements = null;
        /// <summary>
        /// Cursor into m_Segments for GetNextSegment. It is reset to 0 after each split and after a
        /// full pass.
        /// </summary>
        private int m_NextSegmentIndex = 0;
        /// <summary>
        /// Byte limit for one request, including TelegramHeaderFooterReserve. It is set in Init and
        /// only lowered afterwards, by GetNextSegment.
        /// </summary>
        private int m_SegmentLengthLimit;

        public SscpReadGroup()
        {
        }

        public SscpReadGroup(ValueTransferFlags transferFlags, TimeSpan updatePeriod)
            : base(updatePeriod)
        {
            TransferFlags = transferFlags;
            TotalLength = 0;
            TotalCount = 0;
            m_Segments = new List<SscpReadGroupSegment>();
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            TransferFlags = reader.ReadValueAsAttribute<ValueTransferFlags>("http://schemas.vendor.example/rt2com", "tf", default(ValueTransferFlags));
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://schemas.vendor.example/rt2com", "tf", TransferFlags);
        }


        /// <summary>
        /// Only the first element's flag is checked, and an empty group is never an RTC group.
        /// </summary>
        public bool IsSystemRTCGroup()
        {
            if (m_ReadElements.Length == 0)
                return false;
            else if (m_ReadElements[0].Addr.TimeIsSystemRTC)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Returns the next segment, or null once all have been handed out, and resets so the
        /// following call starts again; with three segments the calls give s0, s1, s2, null, s0. A
        /// size at or below the reserve leaves no room for data and also returns null. A size
        /// smaller than the current limit lowers the limit and re-splits, while a larger one never
        /// raises it.
        /// </summary>
        internal SscpReadGroupSegment GetNextSegment(int maxServerDataSize)
        {
            if (maxServerDataSize - TelegramHeaderFooterReserve <= 0)
            {
                return null;
            }
            if (maxServerDataSize < m_SegmentLengthLimit)
            {
                m_SegmentLengthLimit = maxServerDataSize;
                //Preprocessing added on 2015-10-26: Another split according to new limit.
                SplitToSegments();
                m_NextSegmentIndex = 0;
            }
            if (m_NextSegmentIndex >= m_Segments.Count)
            {
                m_NextSegmentIndex = 0;
                return null;
            }
            return m_Segments[m_NextSegmentIndex++];
        }

        private void SplitToSegments()
        {
            // Fast path: everything goes into one request when the whole length fits the payload
            // and the variable count stays within the per-request maximum.
            m_Segments.Clear();
            if((m_SegmentLengthLimit - TelegramHeaderFooterReserve >= TotalLength) && (GetMaximalVariablesCountForDirect(m_SegmentLengthLimit) >= TotalCount ))
            {
                SscpReadGroupSegment segment = new SscpReadGroupSegment();
                for(int i = 0; i < m_AggregatedElements.Length; i++)
                {
                    segment.AddElement(m_AggregatedElements[i]);
                }
                m_Segments.Add(segment);
            }
            else
            {
                // Otherwise first fit: each merged entry joins the first segment with room for
                // both its length and its count, or opens a new segment. With a limit of 100 the
                // payload is 80, so entries of 50, 40 and 30 bytes go to segments 0, 1 and 0.
                for (int i = 0; i < m_AggregatedElements.Length; i++)
                {
                    bool found = false;
                    SscpElementAddr testAddr = m_AggregatedElements[i][0].Addr;
                    //Following "quick limit" check is necessary, next cycle can be suppressed(actually cancelled), when addr length is
                    //64, second iteration wont pass: m_Segments[j].TotalLength + addr.GetLength() < m_SegmentLengthLimit - TelegramHeaderFooterReserve, which should prevent this.
                    //But when it is 64 - cannot pass, whole cycle is skipped, because passing of this condition is necessary for assinging value and breaking the cycle
                    if(testAddr.GetLength() < m_SegmentLengthLimit - TelegramHeaderFooterReserve)
                    {
                        for (int j = 0; j < m_Segments.Count; j++)
                        {
                            if (
                                (m_Segments[j].TotalLength + testAddr.GetLength() <= (m_SegmentLengthLimit - TelegramHeaderFooterReserve))
                                &&
                                (m_Segments[j].ElementCount + testAddr.GetCount() <= GetMaximalVariablesCountForDirect(m_SegmentLengthLimit))
                                ) //Add "not exceeding" one counter, because related request has either 0 or 1 header byte according to value of this counter.
                            {
                                m_Segments[j].AddElement(m_AggregatedElements[i]);
                                found = true;
                                break;
                            }
                        }
                    }
                    
                    if (!found)
                    {
                        SscpReadGroupSegment segment = new SscpReadGroupSegment();
                        m_Segments.Add(segment);
                        segment.AddElement(m_AggregatedElements[i]);
                    }
                }
            }
            // Each segment rebuilds its request list only after all its elements have been added.
            for (int i = 0; i < m_Segments.Count; i++)
            {
                m_Segments[i].Init();
            }
        }

        public override void Init<DT>(AsyncDriverBase baseDriver, DT parentDevice)
        {
            base.Init(baseDriver, parentDevice);
            AggregateElements();         
            // The starting limit is large enough for all the data and for a request of TotalCount
            // variables. E.g. with UseOffsetAndLength, TotalLength 30 and TotalCount 5 it is
            // max(50, 80) = 80; since 80 - 20 = 60 covers both 30 bytes and 5 variables, the first
            // split yields one segment unless the 64-variable cap is reached.
            m_SegmentLengthLimit = Math.Max(TotalLength + TelegramHeaderFooterReserve, GetRequestLengthLimitForDirect(TotalCount));
            m_NextSegmentIndex = 0;
            //Preprocessing added on 03.07.2013: Split into at least one segment.
            SplitToSegments();
        }


        /// <summary>
        /// Elements are keyed by VarDefinitionForParser, and each array in m_AggregatedElements
        /// holds all elements read through one key, in dictionary enumeration order. The totals are
        /// added for every element, including ones merged into an existing key, while segments
        /// count each key once.
        /// </summary>
        private void AggregateElements()
        {
            TotalLength = 0;
            TotalCount = 0;
            Dictionary<VariableDefinition, List<SscpReadElement>> aggregatedElms = new Dictionary<VariableDefinition, List<SscpReadElement>>();        
            for (int i = 0; i < m_ReadElements.Length; i++)
            {
                List<SscpReadElement> elementList;
                SscpElementAddr elmAdrr = m_ReadElements[i].Addr;
                if (!aggregatedElms.TryGetValue(elmAdrr.VarDefinitionForParser, out elementList))
                {
                    elementList = new List<SscpReadElement>();
                    aggregatedElms.Add(elmAdrr.VarDefinitionForParser, elementList);                    
                }
                elementList.Add(m_ReadElements[i]);

                TotalCount += elmAdrr.GetCount();
                TotalLength += (int)elmAdrr.GetLength();

            }
            

            m_AggregatedElements = new SscpReadElement[aggregatedElms.Count][];
            int m_AggregatedElmsCounter = 0;
            foreach (var pair in aggregatedElms)
            {
                m_AggregatedElements[m_AggregatedElmsCounter++] = pair.Value.ToArray();
            }
        }

        
        /// <summary>
        /// Should be called before reading the group to update the RTC element.
        /// </summary>
        /// <param name="systemTime">Forced value to be placed.</param>
        public void UpdateRTCTimeElement(DateTime systemTime)
        {
            // Writes the time only into the first element, the one IsSystemRTCGroup checks, and
            // marks it good with the current UTC timestamp.
            if (m_ReadElements.Length != 0)
            {
                m_ReadElements[0].m_ValueFromDriver.SetValueNowAndGood(systemTime);
            }
        }

        /// <summary>
        /// Each variable costs 12 bytes with offset and length, or 4 without. E.g. a 200-byte
        /// buffer allows 180 / 12 = 15 or 180 / 4 = 45 variables, and never more than 64.
        /// </summary>
        private int GetMaximalVariablesCountForDirect(int bufferLength)
        {
            int result = 0;

            if ((TransferFlags & ValueTransferFlags.UseOffsetAndLength) == ValueTransferFlags.UseOffsetAndLength)
            {
                result = (bufferLength - TelegramHeaderFooterReserve) / 12;
            }
            else
            {

                result = (bufferLength - TelegramHeaderFooterReserve) / 4;
            }

            //XRC Documentation - Section 3.7.8 Maximum Size of Data Transfer
            return Math.Min(64, result);
        }

        /// <summary>
        /// Inverse of GetMaximalVariablesCountForDirect: 10 variables need 10 * 12 + 20 = 140 bytes
        /// with offset and length, or 60 without.
        /// </summary>
        private int GetRequestLengthLimitForDirect(int variableCount)
        {
            int length;
            if ((TransferFlags & ValueTransferFlags.UseOffsetAndLength) == ValueTransferFlags.UseOffsetAndLength)
            {
                length = (variableCount * 12) + TelegramHeaderFooterReserve;
            }
            else
            {
                length = (variableCount * 4) + TelegramHeaderFooterReserve;
            }
            return length;
        }

        
    }
}
