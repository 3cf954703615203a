/*
 * Keeps a DateTime from a communication channel as a data point property. The value can be read as
 * a DateTime, as seconds since 1970-01-01 in a double, or as a "G" formatted string, and only a
 * DateTime is accepted on set. Set values go through Convert.ToDateTime before reaching the base
 * class. Local/UTC conversion uses a time zone stored with the property when one was read.
 * Serialization writes the base content, the time zone and the value in that order, and a
 * description class creates instances from a name and a parent data point.
 */
using System;
using System.Linq;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.History;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    [SerializationGuid("1569CBC5-E94E-4B3F-8F5C-9B7C47929169")]
    public class DateTimeCommunicationValueProperty : CommunicationValueProperty
    {
        private DateTime m_Value = DateTime.MinValue;

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(DateTime), typeof(double), typeof(string) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(DateTime) };

        private TimeZoneHelper m_TimeZoneHelper;

        public DateTimeCommunicationValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// Builds a read-only DateTime communication variable starting at DateTime.MinValue with a
        /// new Guid. The variable's unit is empty, while the property's unit goes to the base
        /// class, and times are treated as UTC unless another treatment is passed.
        /// </summary>
        public DateTimeCommunicationValueProperty(string name, string unit, DataPoint parentDataPoint, DateTimeKindTreatment dateTimeKind = DateTimeKindTreatment.UTC)
            :base(new DateTimeCommunicationVariable(name, string.Empty, ValueAccess.Read, DateTime.MinValue, Guid.NewGuid()), unit, parentDataPoint, dateTimeKind)
        {
        }

        public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }
        public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }
        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            if (t == typeof(DateTime))
            {
                return m_Value;
            }
            else if (t == typeof(double))
            {
                // The epoch has Kind Unspecified, and DateTime subtraction ignores Kind, so this
                // is the plain tick difference in seconds. For example, 1970-01-02 00:00 gives
                // 86400, and the default MinValue gives a large negative number.
                return (m_Value - new DateTime(1970, 1, 1)).TotalSeconds;
            }
            else if (t == typeof(string))
            {
                // "G" is the current culture's general date and long time pattern, so the text
                // depends on the thread's culture.
                return m_Value.ToString("G");
            }
            else
            {
                // Reached only for a type that CheckGetValue lets through and that none of the
                // three branches handles.
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
            }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            // The base class receives the converted DateTime, not the caller's object.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Convert.ToDateTime(value), attributes, initOnly);
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(object value)
        {
            // Convert.ToDateTime runs on the incoming object before the exact comparison with the
            // stored value.
            return Convert.ToDateTime(value) == m_Value;
        }

        /// <summary>
        /// Reports a change when the values differ, even if setBackingField is false. A caller can
        /// therefore test for a change without storing the value.
        /// </summary>
        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
        {
            bool valueChanged = false;

            DateTime newDateTimeValue = Convert.ToDateTime(newValue);

            if (m_Value != newDateTimeValue)
            {
                if (setBackingField)
                {
                    m_Value = newDateTimeValue;
                }

                valueChanged = true;
            }

            return valueChanged;
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value;
        }

        public override DateTime GetLocalTimeFromUtc(DateTime utc)
        {
            // A non-null TimeZoneId means a time zone was stored with this property and read back
            // in ReadContent. That time zone then governs the conversion instead of the base
            // class.
            if (m_TimeZoneHelper.TimeZoneId != null) /* UNIX: If specific TimeZoneInfo has not been stored with DPProperty, system abstraction from base class will be used instead. */
            {
                return m_TimeZoneHelper.GetLocalTimeFromUtcTime(utc);
            }
            else
            {
                return base.GetLocalTimeFromUtc(utc);
            }
        }

        public override DateTime GetUtcTimeFromLocal(DateTime local)
        {
            if (m_TimeZoneHelper.TimeZoneId != null) /* UNIX: If specific TimeZoneInfo has not been stored with DPProperty, system abstraction from base class will be used instead. */
            {
                return m_TimeZoneHelper.GetUtcTimeFromLocalTime(local);
            }
            else
            {
                return base.GetUtcTimeFromLocal(local);
            }
        }

        public override string DefaultName
        {
            get
            {
                return "dateTimeValue";
            }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // The read order must mirror WriteContent: base content, then the time zone, then the
            // "v" element. A missing "v" element gives DateTime.MinValue.
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            /* UNIX: Attempt to read TimeZoneInfo stored for this DPProperty. */
            m_TimeZoneHelper = TimeZoneHelper.ReadFrom(reader, null);

            m_Value = reader.ReadValueAsElement<DateTime>("http://dev.example/scada/comm-props", "v", DateTime.MinValue);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            // Changing this order breaks reading of stored content, because ReadContent expects
            // the same sequence.
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            /* UNIX: Attempt to store TimeZoneInfo for this DPProperty. */
            m_TimeZoneHelper.WriteTo(writer);

            writer.WriteValueAsElement<DateTime>("http://dev.example/scada/comm-props", "v", m_Value);
        }
    }

    public class DateTimeCommunicationValuePropertyDescription : DPPropertyDescription
    {
        public DateTimeCommunicationValuePropertyDescription() : base("DateTime comm variable") { }

        public override bool IsActionProperty => false;

        /// <summary>
        /// creationParameters[0] must be the name string and [1] the parent DataPoint. The unit is
        /// left empty and UTC treatment applies.
        /// </summary>
        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            return new DateTimeCommunicationValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
