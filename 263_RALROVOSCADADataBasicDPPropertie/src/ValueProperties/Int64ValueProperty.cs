/*
 * Implements an Int64 data point property on SimpleValueProperty<Int64>, which holds m_Value. Set
 * accepts Int64, Int32, uint and double, converting each to Int64 before handing it to the base.
 * Get returns the value as Int64, uint or double. History items are converted to Int64 with the
 * invariant culture before being added; a failed conversion is logged and reported as false.
 */
using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.History;
using RALROVO.Core.Persistence.Serialization;
using System.Globalization;
using Microsoft.Extensions.Logging;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("C9540582-8C2E-4fdc-A00D-8F85199454C4")]
    public class Int64ValueProperty : SimpleValueProperty<Int64>
    {
        public Int64ValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint)
        {
        }

        public Int64ValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
        { }

        /// <summary>
        /// Int32 is accepted on set but not offered on get.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = { typeof(Int64), typeof(uint), typeof(double) };
        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        private static readonly Type[] m_SupportedSetTypes = { typeof(Int64), typeof(Int32), typeof(uint), typeof(double) };
        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            if (t == typeof(Int64))
                return m_Value;
            else if (t == typeof(uint))
                return (uint)m_Value;
            else if (t == typeof(double))
                return (double)m_Value;
            //unexpected exception
            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);
            // Convert.ToInt64 rounds a double to the nearest integer, with ties going to even (2.5
            // becomes 2, 3.5 becomes 4). A double outside the Int64 range throws
            // OverflowException.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Convert.ToInt64(value), attributes, initOnly);
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(long newValue)
        {
            // Plain numeric equality; the base class uses it to decide whether a set counts as a
            // change.
            return m_Value == newValue;
        }

        protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            try
            {
                // Invariant culture keeps string values converting the same way regardless of the
                // server locale. The item is modified in place before it is added.
                historyItem.Value = Convert.ToInt64(historyItem.Value, System.Globalization.CultureInfo.InvariantCulture);
                m_HistoryEnvironment.History.Add(historyItem);
                return true;
            }
            catch (Exception ex)
            {
                // Logs only if a logger factory existed when the static logger was created; the
                // exception goes no further.
                m_Logger?.LogWarning("Problem with history conversion: {0}", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Created once per type when the class is first initialized, and null when no logger
        /// factory is set.
        /// </summary>
        private static Microsoft.Extensions.Logging.ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<Int64ValueProperty>();
        public override string DefaultName
        {
            get { return "int64Value"; }
        }
    }
}
