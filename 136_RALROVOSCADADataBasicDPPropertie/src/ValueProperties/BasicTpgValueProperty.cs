/*
 * Stores a BasicTpgValue on a data point as a non-server property, and BasicTpgValue is its only
 * get and set type. Values are cloned when stored and on every read, including through the public
 * GetValue override. A new value counts as a change when Equals reports a difference. The value is
 * serialized after the base content as child object "v".
 */
using System;
using System.Windows;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties {
    [SerializationGuid("C465FB50-8806-4F4F-A666-9AE200A57E2A")]
    public class BasicTpgValueProperty : DPValueProperty {
        public const string PropertyName = "BasicTpg";

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(BasicTpgValue) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(BasicTpgValue) };

        private BasicTpgValue m_Value;

        // constructors
        public BasicTpgValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint) { }

        public BasicTpgValueProperty(string name, string unit, DataPoint parentDataPoint) : base(name, unit, parentDataPoint) { }

        // DPProperty implementation
        public override bool IsServerProperty {
            // Returns false, while both alarm value properties in this folder return true.
            get { return false; }
        }

        public override Type[] SupportedGetTypes {
            get { return m_SupportedGetTypes; }
        }

        public override Type[] SupportedSetTypes {
            get { return m_SupportedSetTypes; }
        }

        // DPValueProperty implementation, guarded by DPData.LockForDPPropertyAccess
        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess() {
            return m_Value.Clone();
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t) {
            CheckGetValue(t);

            if (t == typeof(BasicTpgValue)) return m_Value.Clone();

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        /// <summary>
        /// Public override of the base GetValue; it returns m_Value.Clone() directly instead of
        /// going through the _AlreadyLocked getter above.
        /// </summary>
        public override object GetValue() {
            return m_Value.Clone();
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly) {
            CheckSetValue(value);

            // The attribute update result seeds valueChanged, so an attribute change alone still
            // raises the notification.
            var valueChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

            var castValue = (BasicTpgValue)value;

            // Uses Equals rather than ==, so the comparison follows BasicTpgValue's Equals; only a
            // difference replaces the field, and then with a clone.
            if (!m_Value.Equals(castValue)) {
                valueChanged = true;

                m_Value = castValue.Clone();
            }

            // Raised at most once per call; initOnly is passed on unchanged.
            if (valueChanged) {
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
        }

        // IRalrovoSerializable sub-class codec implementation
        public override string DefaultName {
            get { return "basicTpg"; }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader) {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // Base content first, then "v", the same order WriteContent writes.
            m_Value = reader.ReadObject<BasicTpgValue>(BasicDPPropertiesPlugin.Namespaces.Props, "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer) {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteObject(BasicDPPropertiesPlugin.Namespaces.Props, "v", m_Value);
        }

        public override string ToString() {
            // The text comes entirely from the held value's own ToString.
            return m_Value.ToString();
        }
    }
}
