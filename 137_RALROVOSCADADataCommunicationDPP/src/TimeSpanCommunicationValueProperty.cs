/*
 * Communication value property that keeps a TimeSpan but is backed by an Int64 communication
 * variable created with a fresh GUID. Comparison and change detection accept either a TimeSpan or
 * a number, which they read as a tick count. The set path unboxes directly to TimeSpan. The value
 * is serialized as element "v" after the base content.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    [SerializationGuid("4214C5C0-F6DE-4A85-AFE1-3E44AC5FAF6C")]
    public class TimeSpanCommunicationValueProperty : CommunicationValueProperty
    {
        private TimeSpan m_Value;

        public TimeSpanCommunicationValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint)
        {

        }

        /// <summary>
        /// The backing variable is Int64 with a starting value of 0, so the link to the driver
        /// carries a plain number.
        /// </summary>
        public TimeSpanCommunicationValueProperty(string name, string unit, DataPoint parentDataPoint,
            DateTimeKindTreatment dateTimeKind = DateTimeKindTreatment.UTC)
            : base(new Int64CommunicationVariable(name, string.Empty, ValueAccess.ReadWrite, 0, Guid.NewGuid()), unit, parentDataPoint, dateTimeKind)
        {
        }

        private static readonly Type[] m_SupportedGetTypes = { typeof(TimeSpan) };
        public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }
        private static readonly Type[] m_SupportedSetTypes = { typeof(TimeSpan) };
        public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            if (t == typeof(TimeSpan))
            {
                return m_Value;
            }
            else
            {
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
            }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            // A direct unbox: any boxed value that is not a TimeSpan, such as a long, throws
            // InvalidCastException here.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess((TimeSpan)value, attributes, initOnly);
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(object value)
        {
            TimeSpan newTimeSpanValue = TimeSpan.Zero;
            if (value is TimeSpan)
            {
                newTimeSpanValue = (TimeSpan) value;
            }
            else
            {
                // A number is read as ticks: 10,000,000 becomes one second. A null converts to 0
                // and so to TimeSpan.Zero.
                newTimeSpanValue = TimeSpan.FromTicks(Convert.ToInt64(value));
            }

            return newTimeSpanValue == m_Value;
        }

        /// <summary>
        /// Converts the input the same way as the equality check; with setBackingField false it
        /// only reports whether the value would change.
        /// </summary>
        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
        {
            TimeSpan newTimeSpanValue = TimeSpan.Zero;
            if (newValue is TimeSpan)
            {
                newTimeSpanValue = (TimeSpan)newValue;
            }
            else
            {
                newTimeSpanValue = TimeSpan.FromTicks(Convert.ToInt64(newValue));
            }

            if (m_Value != newTimeSpanValue)
            {
                if (setBackingField)
                {
                    m_Value = newTimeSpanValue;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value;
        }

        public override string DefaultName { get { return "timeSpanValue"; } }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // A missing "v" element reads as TimeSpan.Zero.
            m_Value = reader.ReadValueAsElement<TimeSpan>(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "v", TimeSpan.Zero);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteValueAsElement<TimeSpan>(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "v", m_Value);
        }
    }
}
