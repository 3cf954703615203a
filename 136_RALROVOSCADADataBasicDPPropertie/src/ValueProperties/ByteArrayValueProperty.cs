/*
 * Byte-array data-point property built on SimpleValueProperty<byte[]>, with byte[] as its only get
 * and set type; the generic base holds the value.
 */
using System;
using System.Windows;

using RALROVO.Core;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties {
    [SerializationGuid("2AB78E04-C0F3-46BA-A463-6A96BB39125F")]
    public class ByteArrayValueProperty : SimpleValueProperty<Byte[]> {
        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(byte[]) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(byte[]) };

        public ByteArrayValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint) { }

        public ByteArrayValueProperty(string name, string unit, DataPoint parentDataPoint) : base(name, unit, parentDataPoint) { }

        // DPProperty implementation
        public override Type[] SupportedGetTypes {
            get { return m_SupportedGetTypes; }
        }

        public override Type[] SupportedSetTypes {
            get { return m_SupportedSetTypes; }
        }

        // DPValueProperty implementation, guarded by DPData.LockForDPPropertyAccess
        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly) {
            CheckSetValue(value);

            // After CheckSetValue, casts to byte[] and hands the array to the generic base setter
            // together with the attributes and initOnly.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess((Byte[])value, attributes, initOnly);
        }

        // SimpleValueProperty implementation
        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(byte[] newValue) {
            // For any array type, == compares references, not contents.
            return m_Value == newValue;
        }

        // IRalrovoSerializable sub-class codec implementation
        public override string DefaultName {
            // Element name used for this property when it is serialized.
            get { return "byteArrayValue"; }
        }
    }
}
