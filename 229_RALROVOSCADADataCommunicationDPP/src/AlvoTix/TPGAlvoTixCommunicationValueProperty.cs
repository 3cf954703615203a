/*
 * Holds a single TPGValue as the value of an RT2 communication property, overriding only value
 * storage, comparison and XML persistence of Rt2CommunicationValueProperty. The base class drives
 * all device traffic, and its Update and SetValue call the overrides here while the parent data
 * point's property lock is held. The value is persisted as its own XML string in one element, and
 * a description class lets the plugin host create instances.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.CommunicationDPProperties.ExtensionMethods;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2.AlvoTix
{
    [SerializationGuid("9159030E-72C7-4AAF-BBBF-439C42EBA946")]
    public class TPGAlvoTixCommunicationValueProperty
        : CommunicationDPPropertiesRT2.Rt2CommunicationValueProperty
    {
        #region Variables
        /// <summary>
        /// Get and set accept only TPGValue; the base Update asks the read element for
        /// SupportedGetTypes[0], so this first entry decides the type delivered from the device.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(TPGValue) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(TPGValue) };

        private TPGValue m_Value;

        #endregion Variables

        #region Construction

        public TPGAlvoTixCommunicationValueProperty(DataPoint parentDataPoint)
            : this("???", String.Empty, parentDataPoint) { }

        public TPGAlvoTixCommunicationValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint) { }

        #endregion Construction

        #region Overrides

        public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }
        public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

        /// <summary>
        /// Returns the stored instance itself, whereas GetValue hands out a clone, so callers of
        /// this path share the backing object.
        /// </summary>
        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            if (t == typeof(TPGValue))
            {
                return m_Value;
            }

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
        {
            // Comparison uses TPGValue.Equals, so an equal value reported by the device counts as
            // no change and raises no event.
            if (!m_Value.Equals(newValue))
            {
                // With setBackingField false only the difference is reported; the base SetValue
                // relies on this so a user write waits for the device read-back.
                if (setBackingField)
                {
                    m_Value = (TPGValue) newValue;
                }

                return true;
            }

            return false;
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value.Clone();
        }

        /// <summary>
        /// Gets the name to be used by tags, etc., to identify the instance.
        /// </summary>
        public override string DefaultName { get { return "tpgValue"; } }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // When the element is absent the reader falls back to the XML of a minimal
            // well-defined TPGValue, so a missing element still yields a parsed value.
            m_Value = TPGValueExtensions.CreateFromXMLString(reader.ReadValueAsElement("http://dev.vendor.example/scada/comm-props", "v", TPGValue.CreateMinimalWellDefined().GetXMLString()));
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteValueAsElement("http://dev.vendor.example/scada/comm-props", "v", m_Value.GetXMLString());
        }

        #endregion Overrides
    }

    public class TPGAlvoTixCommunicationValuePropertyDescription
        : RALROVO.SCADA.Shared.Plugins.DPProperties.DPPropertyDescription
    {
        public TPGAlvoTixCommunicationValuePropertyDescription()
            : base("TPG AlvoTix RT2 Comm Variable") { }

        public override bool IsActionProperty { get { return false; } }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Index 0 must be the name and index 1 the parent DataPoint; the unit is always empty.
            return new TPGAlvoTixCommunicationValueProperty((string)creationParameters[0], String.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
