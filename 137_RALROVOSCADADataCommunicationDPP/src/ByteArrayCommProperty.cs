/*
 * Keeps a byte-array value for a data point that is tied to a communication variable.
 * CommunicationValueProperty runs the write-request and driver-reading flow, and this class adds
 * only the byte[]-specific parts: type checks, storage in m_Value, change detection and
 * persistence. Reads and writes accept only byte[], and change detection compares array references
 * rather than contents.
 */
using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    [SerializationGuid("B65346D8-E63F-4F77-A74A-1EDF5C9CCF41")]
    public class ByteArrayCommunicationValueProperty : CommunicationValueProperty
    {
        /// <summary>
        /// Passes a placeholder name, an empty unit and UTC date handling to the main constructor.
        /// </summary>
        public ByteArrayCommunicationValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint, DateTimeKindTreatment.UTC) { }
               
        /// <summary>
        /// Each instance builds its own read-write ByteArrayCommunicationVariable with an empty
        /// initial value and a new Guid. The name goes to that variable, and the base constructor
        /// takes the property name from it.
        /// </summary>
        public ByteArrayCommunicationValueProperty(string name, string unit, DataPoint parentDataPoint, DateTimeKindTreatment dateTimeKind = DateTimeKindTreatment.UTC) : 
            base(new ByteArrayCommunicationVariable(name, string.Empty, ValueAccess.ReadWrite, ByteArrayValue.Empty, Guid.NewGuid()), unit, parentDataPoint, dateTimeKind)
        {
            
        }

        static readonly System.Type[] m_SupportedGetTypes = new System.Type[] { typeof(byte[]) };
        static readonly System.Type[] m_SupportedSetTypes = new System.Type[] { typeof(byte[]) };

        public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }
        public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

        
        /// <summary>
        /// Once the base type check has run, a request for byte[] returns the stored array itself,
        /// and any other type that gets this far throws.
        /// </summary>
        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            base.CheckGetValue(t);

            if (typeof(byte[]) == t)
                return this.m_Value;
            else
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            base.CheckSetValue(value);
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(value, attributes, initOnly);
        }

        /// <summary>
        /// Array Equals is reference equality, so a driver reading that brings a new array with the
        /// same bytes counts as different. The base then accepts that reading only if the write
        /// window has passed.
        /// </summary>
        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(object value)
        {
            byte[] val = (byte[])value;
            return val.Equals(m_Value);
        }

        /// <summary>
        /// This also compares references, so any other array instance reports a change. When
        /// setBackingField is false, as on a normal write from the base, the stored array stays as
        /// it is and only the change is reported.
        /// </summary>
        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
        {
            byte[] newval = (byte[])newValue;

            if (this.m_Value != newval)
            {
                if (setBackingField)
                    m_Value = newval;
                return true;
            }

            return false;
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value;
        }

        public override string DefaultName { get { return "ByteArrayValue"; } }
        private byte[] m_Value;

        /// <summary>
        /// A missing element loads as an empty array, not null.
        /// </summary>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(RALROVO.Core.Persistence.Serialization.IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            m_Value = reader.ReadValueAsElement<byte[]>("http://dev.vendor.example/scada/comm-props", "v", new byte[0]);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(RALROVO.Core.Persistence.Serialization.IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteValueAsElement<byte[]>("http://dev.vendor.example/scada/comm-props", "v", m_Value);
        }
    }


    //not used
    internal class ByteArrayCommunicationValuePropertyDescription
    {
        public ByteArrayCommunicationValuePropertyDescription()
        {
        }
    }
}
