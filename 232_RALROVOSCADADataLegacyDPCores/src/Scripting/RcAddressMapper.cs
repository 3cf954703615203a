/*
 * Maps the interface numbers from a data point's legacy address value to that data point's
 * properties, and property names back to interface numbers. The constructor walks the
 * InterfaceMapping entries and resolves each name as an action or value property, depending on its
 * flag. Only entries whose property exists are recorded. Lookups return null or 0 for unknown
 * keys.
 */
using RALROVO.SCADA.Data.LegacyDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using System.Collections.Generic;

namespace RALROVO.SCADA.Data.LegacyDPCores.Scripting
{
    class RcAddressMapper
    {
        private RcDpAddr m_DpAddr;
        /// <summary>
        /// Despite the name, the values are the resolved property objects rather than names.
        /// </summary>
        private Dictionary<int, DPProperty> m_InterfaceNumberToDpPropertyName;
        private Dictionary<string, int> m_DpPropertyNameToInterfaceNumber;
        private DataPoint m_CurrentDataPoint;

        internal DataPoint CurrentDataPoint
        {
            get
            {
                return m_CurrentDataPoint;
            }
        }

        public RcAddressMapper(RcDpAddr dpAddr, LegacyRcAddressingValue legacyAddressValue, DataPoint dp)
        {
            m_DpAddr = dpAddr;
            m_InterfaceNumberToDpPropertyName = new Dictionary<int, DPProperty>();
            m_DpPropertyNameToInterfaceNumber = new Dictionary<string, int>();
            m_CurrentDataPoint = dp;
            // A null InterfaceMapping leaves both maps empty; a repeated interface number or
            // property name makes Dictionary.Add throw.
            if (legacyAddressValue.InterfaceMapping != null)
            {
                foreach (InterfaceNumberPropertyMapping addr in legacyAddressValue.InterfaceMapping)
                {
                    DPProperty prop = null;
                    if (addr.ActionProperty)
                    {
                        prop = dp.GetActionProperty(addr.PropertyName);
                    }
                    else
                    {
                        prop = dp.GetValueProperty(addr.PropertyName);
                    }

                    if (prop != null)
                    {
                        m_InterfaceNumberToDpPropertyName.Add(addr.InterfaceNumber, prop);
                        m_DpPropertyNameToInterfaceNumber.Add(addr.PropertyName, addr.InterfaceNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an unmapped interface number.
        /// </summary>
        public DPProperty GetProperty(int interf)
        {
            DPProperty propertyName;
            m_InterfaceNumberToDpPropertyName.TryGetValue(interf, out propertyName);
            return propertyName;
        }

        /// <summary>
        /// Returns 0 for an unknown name, which cannot be told apart from a name mapped to
        /// interface 0.
        /// </summary>
        public int GetInterface(string propertyName)
        {
            int interfaceNumber;
            m_DpPropertyNameToInterfaceNumber.TryGetValue(propertyName, out interfaceNumber);
            return interfaceNumber;
        }
    }
}
