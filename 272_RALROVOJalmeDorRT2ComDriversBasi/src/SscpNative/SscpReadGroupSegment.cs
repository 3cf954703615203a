/*
 * Holds one request's worth of read entries, keyed by VariableDefinition, and decides which of
 * them to ask for. The caller sets CurrentErrorMask after a read. GetVardefinition then drops the
 * entries whose bit is set and keeps them out for PenaltyDuration before asking for all of them
 * again. UpdateElements parses the returned raw values and stores them in every element sharing an
 * entry. Init must follow all AddElement calls, since it creates the cached request list.
 */
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    internal class SscpReadGroupSegment
    {
        public const UInt64 SscpNoErrorMask = 0;

        /// <summary>
        /// Time in, when penalty elapses. <see cref="DateTime.MinValue"/> means, that there currently no penalty pending.
        /// </summary>
        private DateTime m_PenaltyExpirationStamp = DateTime.MinValue;
        /// <summary>
        /// The previous mask, kept by the CurrentErrorMask setter so GetVardefinition can tell
        /// whether the mask has changed.
        /// </summary>
        private UInt64 m_LastErrorMask = 0;
        private UInt64 m_ErrorMask = 0;


        public int TotalLength { get; set; }
        public int ElementCount { get; set; }

        public UInt64 CurrentErrorMask
        {
            get
            {
                return m_ErrorMask;
            }
            set
            {
                m_LastErrorMask = m_ErrorMask;
                m_ErrorMask = value;
            }
        }

       

        public void AbortPendingPenalty()
        {
            m_PenaltyExpirationStamp = DateTime.MinValue;
            m_LastErrorMask = 0;
            m_ErrorMask = 0;
        }

        /// <summary>
        /// True when the mask equals the one assigned before it, meaning nothing has changed since
        /// the last check.
        /// </summary>
        public bool IsNoSuchVariableErrorSolved()
        {
            return m_ErrorMask == m_LastErrorMask;
        }

        private bool IsPenaltyInProgress()
        {
            return m_PenaltyExpirationStamp != DateTime.MinValue;
        }
      
        /// <summary>
        /// A TPG with an exception part has two keys pointing to the same array, and UpdateElements
        /// relies on that shared reference.
        /// </summary>
        private Dictionary<VariableDefinition, SscpReadElement[]> m_ReadElements;

        private List<VariableDefinition> m_CurrentVarDefinition;

        public readonly TimeSpan PenaltyDuration = TimeSpan.FromMinutes(5);


        public SscpReadGroupSegment()
        {
            m_ReadElements = new Dictionary<VariableDefinition, SscpReadElement[]>();
        }
        /// <summary>
        /// Length and count come from the first element, which shares its address key with the
        /// rest. Dictionary.Add throws if the main key is already present, while the exception key
        /// is only added when absent.
        /// </summary>
        public void AddElement(SscpReadElement[] elementArray)
        {
            m_ReadElements.Add(elementArray[0].Addr.VarDefinitionForParser, elementArray);
            TotalLength += (int)elementArray[0].Addr.GetLength();
            ElementCount += elementArray[0].Addr.GetCount();

            if (elementArray[0].Addr.Tpg != null && elementArray[0].Addr.Tpg.ExceptionLength > 0)
            {
                //Add separate entry for exceptions.
                VariableDefinition exceptionsVarDefinition = elementArray[0].Addr.VarDefinitionOfTPGExceptionPartForParser;
                if (!m_ReadElements.ContainsKey(exceptionsVarDefinition))
                {
                    m_ReadElements.Add(exceptionsVarDefinition, elementArray);
                }                
            }
            
        }

        /// <summary>
        /// If the mask is non-zero and no penalty is running, a penalty starts now. An expired
        /// penalty clears the mask and rebuilds the list with every entry; otherwise an unchanged
        /// mask returns the cached list. E.g. a mask of 2 after a mask of 0 starts the penalty and
        /// rebuilds the list without the second entry.
        /// </summary>
        public List<VariableDefinition> GetVardefinition()
        {
            //Added on 2015-11-08: Try to launch penalty. This also causes invocation of penalty in first cycle.
            //because error mask is always retreived when
            if (!IsPenaltyInProgress() && m_ErrorMask != SscpNoErrorMask)
            {
                m_PenaltyExpirationStamp = DateTime.UtcNow.Add(PenaltyDuration);               
            }
            
            if (IsPenaltyInProgress() && m_PenaltyExpirationStamp < DateTime.UtcNow)
            {
                //Penalty elapsed.       
                m_PenaltyExpirationStamp = DateTime.MinValue;
                CurrentErrorMask = SscpNoErrorMask;
            }
            else if (IsNoSuchVariableErrorSolved())
            {
                //No point in creating the collection again.
                return m_CurrentVarDefinition;
            }

            //Recreate for penalty start/stop or change of error mask.
            CreateVarDefinitionToUpdate();

            return m_CurrentVarDefinition;
        }


        /// <summary>
        /// Bit 0 of the mask maps to the first dictionary entry in enumeration order, bit 1 to the
        /// second, and so on. A set bit leaves that key out and flags its elements CommError. The
        /// mask is shifted right once per entry, so after the call m_ErrorMask no longer holds the
        /// value the caller assigned.
        /// </summary>
        private void CreateVarDefinitionToUpdate()
        {
            m_CurrentVarDefinition.Clear();
            foreach (var item in m_ReadElements)
            {
                if ((m_ErrorMask & 0x0001) != 0x0001)
                {
                    m_CurrentVarDefinition.Add(item.Key);
                }
                else
                {
                    SscpReadElement[] elmArray = item.Value;
                    if (elmArray != null)
                    {
                        for (int i = 0; i < elmArray.Length; i++)
                        {
                            elmArray[i].m_ValueFromDriver.CommError = true;
                        }
                    }
                }
                m_ErrorMask = m_ErrorMask >> 1;
            }
        }


        /// <summary>
        /// With the penalty cleared and a zero mask, the first list holds every key.
        /// </summary>
        public void Init()
        {
            AbortPendingPenalty();
            m_CurrentVarDefinition = new List<VariableDefinition>();
            CreateVarDefinitionToUpdate();
        }

        /// <summary>
        /// Raw values without a matching key are ignored. For a TPG, the next value counts as its
        /// exception part when it maps to the same array; it is then consumed so it is not parsed
        /// again. A parse failure flags every element of the entry CommError and leaves its value
        /// and timestamp unchanged.
        /// </summary>
        public void UpdateElements(List<RawHiLoValue> sscpValues)
        {
            for (int i = 0; i < sscpValues.Count; i++)
            {
                SscpReadElement[] associatedElements;
                if (m_ReadElements.TryGetValue(sscpValues[i].VariableItem, out associatedElements))
                {
                    SscpElementAddr addr = associatedElements[0].Addr;
                    try
                    {
                        object value;
                        if (addr.Tpg == null)
                        {
                            value = SscpHelpers.ParseValue(sscpValues[i].Data, addr.ElementType, 0);
                        }
                        else
                        {
                            var tpgValueBase = addr.Tpg.ParseTpg(sscpValues[i].Data);
                            
                            SscpReadElement[] associatedExceptionElements;
                            if (i + 1 < sscpValues.Count && m_ReadElements.TryGetValue(sscpValues[i + 1].VariableItem, out associatedExceptionElements) && associatedExceptionElements == associatedElements) //check reference equality
                            {
                                tpgValueBase = addr.Tpg.ParseExceptions(tpgValueBase, sscpValues[i + 1].Data);
                                i++;
                            }
                            
                            value = tpgValueBase;
                        }


                        for (int j = 0; j < associatedElements.Length; j++)
                        {
                            // All elements of the entry receive the same value object.
                            associatedElements[j].m_ValueFromDriver.SetValueNowAndGood(value);
                        }

                    }
                    catch (Exception)
                    {
                       
                        for (int j = 0; j < associatedElements.Length; j++)
                        {
                            associatedElements[j].m_ValueFromDriver.CommError = true;
                        }
                    }
                }                
            }
        }
    }
}
