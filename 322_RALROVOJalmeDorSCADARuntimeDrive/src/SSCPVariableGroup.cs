/*
 * Groups the variables polled together in one SSCP request and tracks which ones the device
 * reported as failing, through one bit per item in ErrorMask. GetVardefinition builds the request
 * list, leaving out items whose bit is set, and caches the list. UpdateValues then walks the reply
 * in the same order and stores each parsed value. A non-zero mask starts a five-minute penalty;
 * after it ends the mask is cleared and every item is requested again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP
{
    public class SSCPVariableGroup
    {
        public const ulong NoErrorMask = 0x00000000;
        public const int PenaltyAdditionInMinutes = 5;

        public List<UpdaterItem> UpdaterItems { get; set; }
        public ValueTransferFlags TransferFlags { get; set; }
        public bool UseFileTransfer { get; set; }
        public uint TotalLength;

        ulong m_LastErrorMask;
        ulong m_ErrorMask;

        DateTime m_PenaltyExpirationStamp;
        List<VariableDefinition> m_LastVariableDefinition;

        /// <summary>
        /// Each set keeps the previous mask in m_LastErrorMask, and NoSuchVariableErrorSolved
        /// compares against it.
        /// </summary>
        public ulong ErrorMask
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

        public SSCPVariableGroup(ValueTransferFlags transferFlags)
        {
            UpdaterItems = new List<UpdaterItem>();
            TransferFlags = transferFlags;
            TotalLength = 0;
            ErrorMask = NoErrorMask;
            m_PenaltyExpirationStamp = DateTime.MinValue;
            m_LastVariableDefinition = null;
        }

        /// <summary>
        /// True when the mask equals the value it held before the last set through the ErrorMask
        /// property.
        /// </summary>
        public bool NoSuchVariableErrorSolved()
        {
            return m_ErrorMask == m_LastErrorMask;
        }

        /// <summary>
        /// DateTime.MinValue marks that no penalty is running.
        /// </summary>
        bool IsPenaltyInProgress()
        {
            return m_PenaltyExpirationStamp != DateTime.MinValue;
        }

        /// <summary>
        /// Bit i of the mask stands for item i. With 3 items and mask 2, items 0 and 2 are
        /// requested. The loop shifts the field itself, so it ends shifted by the item count. The
        /// cached list is returned only while a penalty is running, a list exists and the mask
        /// still equals its previous value.
        /// </summary>
        public List<VariableDefinition> GetVardefinition()
        {
            if (IsPenaltyInProgress() == false)
            {
                if (m_ErrorMask != 0)
                    m_PenaltyExpirationStamp = DateTime.UtcNow.AddMinutes(PenaltyAdditionInMinutes);
            }

            // Once the penalty has expired the mask is cleared and all items are rebuilt into the
            // request.
            if (IsPenaltyInProgress() == true && m_PenaltyExpirationStamp < DateTime.UtcNow)
            {
                m_PenaltyExpirationStamp = DateTime.MinValue;
                ErrorMask = NoErrorMask;
            }
            else if (m_LastVariableDefinition != null && NoSuchVariableErrorSolved() == true)
            {
                return m_LastVariableDefinition;
            }

            List<VariableDefinition> varDef = new List<VariableDefinition>();
            for (int i = 0; i < UpdaterItems.Count; i++)
            {
                if ((m_ErrorMask & 0x01) != 0x01)
                {
                    var sscpHwAddress = UpdaterItems[i].CommVariable.CommunicationParameters as SSCPHWAddress;
                    varDef.Add(sscpHwAddress.GetVariableDefinition());
                }
                m_ErrorMask >>= 1;

            }
            m_LastVariableDefinition = varDef;
            return varDef;

        }

        /// <summary>
        /// Two cursors: i walks the items and j walks the replies. j advances only on a match, so
        /// items left out of the request are passed over. Replies must arrive in request order.
        /// </summary>
        public void UpdateValues(List<RawHiLoValue> sscpValues)
        {

            for (int j = 0, i = 0; (i < UpdaterItems.Count) && (j < sscpValues.Count); i++)
            {
                CommunicationVariable commVar = UpdaterItems[i].CommVariable;

                var sscpHwAddress = commVar.CommunicationParameters as SSCPHWAddress;
                //value was read
                if (sscpHwAddress.GetVariableDefinition().Equals(sscpValues[j].VariableItem))
                {
                    object val = SSCPHelpers.ParseValue(sscpValues[j].Data, sscpHwAddress.ElementaryType);
                    // Each matched value is stored with the current time and good quality.
                    commVar.SetValue(ValueSelection.EngineeringValue, val, RuntimeValueAttributes.NowAndGood,
                                     ValueTransformation.ConvertAndApplyValueAttributes);
                    j++;
                }

            }
        }
    }
}
