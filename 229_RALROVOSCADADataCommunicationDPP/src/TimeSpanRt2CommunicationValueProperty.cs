/*
 * Stores a TimeSpan as the value of an RT2 communication property, with device traffic, quality
 * and configuration persistence handled by the base class. Values can be set as a TimeSpan or as a
 * double counting ticks, and read back as a TimeSpan, a tick count or text, so consumers that
 * handle only numbers can still use the duration. The duration is persisted in a single element,
 * and a description class creates instances for the plugin host.
 */
using System;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    [SerializationGuid("FB9902C2-712C-4A00-86C0-E44ADD06538D")]
    public class TimeSpanRt2CommunicationValueProperty
        : Rt2CommunicationValueProperty
    {
        #region Variables
        /// <summary>
        /// The first get type, TimeSpan, is what the base Update requests from the read element;
        /// String can be read but not set.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(TimeSpan), typeof(double), typeof(String) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(TimeSpan), typeof(double) };

        private TimeSpan m_Value;

        #endregion Variables

        #region Construction

        public TimeSpanRt2CommunicationValueProperty(DataPoint parentDataPoint)
            : this("???", String.Empty, parentDataPoint) { }

        public TimeSpanRt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint) { }

        /// <summary>
        /// The base class converts only DateTime values, so for a TimeSpan this treatment changes
        /// nothing.
        /// </summary>
        public TimeSpanRt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint, DateTimeKindTreatment dateTimeKind)
            : base(name, unit, parentDataPoint, dateTimeKind) { }

        #endregion Construction

        #region Overrides

        public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }
        public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            if (t == typeof(TimeSpan))
            {
                return m_Value;
            }
            else if (t == typeof(double))
            {
                // Ticks are 100 ns, so 1.5 seconds reads as 15000000.0.
                return (double) m_Value.Ticks;
            }
            else if (t == typeof(String))
            {
                // Uses the default TimeSpan format, for example 00:00:01.5000000.
                return m_Value.ToString();
            }

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
        {
            TimeSpan newDuration = TimeSpan.Zero;

            // A double is taken as ticks, so 15000000.0 becomes 1.5 s, and Convert.ToInt64 rounds
            // fractional ticks to the nearest whole tick; any other type must be a TimeSpan or the
            // cast throws.
            if (newValue is double)
            {
                newDuration = TimeSpan.FromTicks(Convert.ToInt64(newValue));
            }
            else
            {
                newDuration = (TimeSpan) newValue;
            }

            if (m_Value != newDuration)
            {
                // With setBackingField false only the difference is reported; the field changes
                // later when the device read arrives.
                if (setBackingField)
                {
                    m_Value = newDuration;
                }

                return true;
            }

            return false;
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value;
        }

        /// <summary>
        /// Gets the name to be used by tags, etc., to identify the instance.
        /// </summary>
        public override string DefaultName { get { return "timeSpanValue"; } }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // A missing element loads as TimeSpan.Zero.
            m_Value = reader.ReadValueAsElement("http://dev.vendor.example/scada/comm-props", "v", TimeSpan.Zero);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteValueAsElement("http://dev.vendor.example/scada/comm-props", "v", m_Value);
        }

        #endregion Overrides
    }

    public class TimeSpanRt2CommunicationValuePropertyDescription
        : RALROVO.SCADA.Shared.Plugins.DPProperties.DPPropertyDescription
    {
        public TimeSpanRt2CommunicationValuePropertyDescription()
            : base("TimeSpan RT 2 Comm Variable") { }

        public override bool IsActionProperty { get { return false; } }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Uses the three-argument constructor, so instances from the description always get
            // UTC DateTime treatment.
            return new TimeSpanRt2CommunicationValueProperty((string)creationParameters[0], String.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
