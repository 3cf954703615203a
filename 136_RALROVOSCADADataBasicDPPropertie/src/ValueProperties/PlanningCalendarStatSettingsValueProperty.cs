/*
 * Holds a PlanningCalendarStatSettingsValue on a data point, as neither a definition property nor
 * a server property. The locked setter stores a Clone of the value, and every read returns one. A
 * new value counts as a change when the struct's default Equals finds any field different. The
 * value is serialized after the base content as child object "v" in the SCADA_BASIC_PROPS
 * namespace.
 */
using System;
using System.Windows;

using RALROVO.Core;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties {
    [SerializationGuid("BDB2BE1A-85CC-479A-B6C9-5B37CF4BA354")]
    public class PlanningCalendarStatSettingsValueProperty : DPValueProperty {
        public const string PropertyName = "PlanningCalendatStatSettings";

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(PlanningCalendarStatSettingsValue) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(PlanningCalendarStatSettingsValue) };

        /// <summary>
        /// The default struct has null strings and the enum's default value until a value is set or
        /// read from storage.
        /// </summary>
        private PlanningCalendarStatSettingsValue m_Value;

        public PlanningCalendarStatSettingsValue Value {
            get { return m_Value; }
            // Private setter; only the three-argument constructor uses it.
            private set { m_Value = value; }
        }


        public PlanningCalendarStatSettingsValueProperty(DataPoint parentDataPoint) : this("???", parentDataPoint) { }

        public PlanningCalendarStatSettingsValueProperty(string name, DataPoint parentDataPoint) : base(name, string.Empty, parentDataPoint) { }

        public PlanningCalendarStatSettingsValueProperty(string name, DataPoint parentDataPoint, PlanningCalendarStatSettingsValue PlanningCalendarStatSettingsValue) : base(name, string.Empty, parentDataPoint) {
            // Stores the given value through the private setter, without Clone.
            this.Value = PlanningCalendarStatSettingsValue;
        }

        // DPProperty implementation
        /// <summary>Not a definition property, as 263's interval settings are not.</summary>
        public override bool IsDefinitionProperty
        {
            get { return false; }
        }

        public override bool IsServerProperty {
            get { return false; }
        }

        public override Type[] SupportedGetTypes {
            get { return m_SupportedGetTypes; }
        }

        public override Type[] SupportedSetTypes {
            get { return m_SupportedSetTypes; }
        }

        // DPValueProperty implementation, guarded by DPData.LockForDPPropertyAccess
        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t) {
            CheckGetValue(t);

            // Only PlanningCalendarStatSettingsValue is served, and the caller gets a copy.
            if (t == typeof(PlanningCalendarStatSettingsValue)) {
                return this.m_Value.Clone();
            }

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly) {
            CheckSetValue(value);

            // The attribute update result seeds valueChanged, so an attribute change alone still
            // raises the notification.
            var valueChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

            var castValue = (PlanningCalendarStatSettingsValue)value;

            // The struct has no Equals override, so ValueType.Equals compares all three fields.
            // For example, the same layer and type with Value "1" against "2" counts as a change.
            if (!m_Value.Equals(castValue)) {
                valueChanged = true;

                m_Value = castValue.Clone();
            }

            // Raised at most once per call; initOnly is passed on unchanged.
            if (valueChanged) {
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess() {
            return m_Value.Clone();
        }

        // IRalrovoSerializable sub-class codec implementation
        public override string DefaultName {
            get { return "PlanningCalendarStatSettingsValueProp"; }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader) {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // Base content first, then "v", in the SCADA_BASIC_PROPS namespace rather than the
            // plugin's Props namespace used by the alarm properties.
            m_Value = reader.ReadObject<PlanningCalendarStatSettingsValue>(SerializationNamespaces.SCADA_BASIC_PROPS, "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer) {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteObject(SerializationNamespaces.SCADA_BASIC_PROPS, "v", m_Value);
        }

        public override string ToString() {
            // Shows only the Type field, e.g. "Type: Value".
            return string.Format("Type: {0}", this.m_Value.Type);
        }
    }
}
