/*
 * Holds a byte array value for a data point on top of SimpleValueProperty and accepts and returns
 * only byte[]. A description class creates instances from a name and a parent data point.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("2AB78E04-C0F3-46BA-A463-6A96BB39125F")]
    public class ByteArrayValueProperty : SimpleValueProperty<byte[]>
    {
        public ByteArrayValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint)
        {
        }

        public ByteArrayValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
        {
        }

        public override Type[] SupportedGetTypes
        {
            get
            {
                return m_SupportedGetTypes;
            }
        }

        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);
            // This is a direct cast, not a conversion, so the stored value is the caller's own
            // array instance.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess((byte[])value, attributes, initOnly);
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(byte[] newValue)
        {
            // Compares references, not contents. Two distinct arrays with the same bytes count as
            // different. The same instance counts as equal even if its bytes changed since the
            // last set.
            return m_Value == newValue;
        }

        public override string DefaultName
        {
            get { return "byteArrayValue"; }
        }

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(byte[]) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(byte[]) };
    }

    public class ByteArrayValuePropertyDescription : DPPropertyDescription
    {
        public ByteArrayValuePropertyDescription()
            : base("Byte array variable")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects the name at index 0 and the parent DataPoint at index 1. The unit is always
            // empty.
            return new ByteArrayValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
