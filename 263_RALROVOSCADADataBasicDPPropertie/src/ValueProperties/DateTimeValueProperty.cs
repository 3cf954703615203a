/*
 * Holds a DateTime value for a data point on top of SimpleValueProperty and adds a time zone
 * helper to its persisted content. Set values pass through Convert.ToDateTime. Reading and writing
 * both delegate to the base first and then handle the helper, so the two directions keep the same
 * element order.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("7062ECB6-2002-4FE6-87B6-2D43D420F556")]
    public class DateTimeValueProperty : SimpleValueProperty<DateTime>
    {
        public DateTimeValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint)
        {
        }

        public DateTimeValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
        {
        }

        public override System.Type[] SupportedGetTypes
        {
            get
            {
                return m_SupportedGetTypes;
            }
        }

        public override System.Type[] SupportedSetTypes
        {
            get
            {
                return m_SupportedSetTypes;
            }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Convert.ToDateTime(value), attributes, initOnly);
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(DateTime newValue)
        {
            // DateTime.Equals compares ticks only and ignores Kind. A UTC value and a local value
            // with the same ticks are therefore treated as equal.
            return m_Value.Equals(newValue);
        }

        #region additional save/load functionality

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // Reads the helper after the base content, which matches the write order below. The
            // null argument is passed through to TimeZoneHelper.ReadFrom unchanged.
            m_TimeZoneHelper = TimeZoneHelper.ReadFrom(reader, null);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            // m_TimeZoneHelper is only assigned in ReadContent; before any load it is the empty
            // helper (a struct), which writes no time zone attribute.
            m_TimeZoneHelper.WriteTo(writer);
        }

        #endregion additional save/load functionality

        public override string DefaultName
        {
            get { return "dateTimeValue"; }
        }

        /// <summary>
        /// The get list also includes double, while the set list has only DateTime. This class has
        /// no typed-get override of its own.
        /// </summary>
        private static readonly System.Type[] m_SupportedGetTypes = new System.Type[] { typeof(DateTime), typeof(double) };
        private static readonly System.Type[] m_SupportedSetTypes = new System.Type[] { typeof(DateTime) };

        /// <summary>
        /// Holds the time zone information loaded with the content, which is written back on save.
        /// </summary>
        private TimeZoneHelper m_TimeZoneHelper = default;
    }

    public class DateTimeValuePropertyDescription : DPPropertyDescription
    {
        public DateTimeValuePropertyDescription()
            : base("DateTime variable")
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
            return new DateTimeValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
