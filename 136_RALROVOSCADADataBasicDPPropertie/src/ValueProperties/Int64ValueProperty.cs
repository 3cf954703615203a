/*
 * 64-bit integer data-point property built on SimpleValueProperty<Int64>. Incoming Int64, Int32,
 * UInt32 or Double values are converted to Int64 before the base class stores them. Reads can
 * convert the stored value to Int64, UInt32 or Double. History items are converted to Int64 with
 * the invariant culture before being added, and conversion failures are logged as warnings instead
 * of thrown.
 */
using System;
using System.Globalization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("C9540582-8C2E-4fdc-A00D-8F85199454C4")]
    public class Int64ValueProperty : SimpleValueProperty<Int64>
    {
        public Int64ValueProperty(DataPoint parentDataPoint)
            : this("???", String.Empty, parentDataPoint)
        {
        }

        public Int64ValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
        {
        }

        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(Int64), typeof(UInt32), typeof(Double) };

        /// <summary>
        /// Int32 is accepted on set but is not offered as a get type.
        /// </summary>
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(Int64), typeof(Int32), typeof(UInt32), typeof(Double) };

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            if (t == typeof(Int64))
                return this.m_Value;

            // In an unchecked context this keeps the low 32 bits; for example, -1 reads as
            // 4294967295.
            if (t == typeof(UInt32))
                return (UInt32)this.m_Value;

            if (t == typeof(Double))
                return (Double)this.m_Value;

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            // Convert.ToInt64 rounds doubles to the nearest integer with ties to even, so 2.5
            // stores 2 and 3.5 stores 4.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Convert.ToInt64(value), attributes, initOnly);
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(Int64 newValue)
        {
            return this.m_Value == newValue;
        }

        protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            try
            {
                // The invariant culture makes string values convert the same regardless of machine
                // locale. A value that cannot convert throws, is caught below, and yields false
                // without adding anything to the history.
                historyItem.Value = Convert.ToInt64(historyItem.Value, CultureInfo.InvariantCulture);

                m_HistoryEnvironment.History.Add(historyItem);

                return true;
            }
            catch (Exception ex)
            {
                ScadaServerTraceSource.Engine.TraceEvent (System.Diagnostics.TraceEventType.Warning, 0, "Problem with history conversion: {0}", new object[] { ex.ToString() });
            }

            return false;
        }
        
        public override string DefaultName
        {
            get { return "int64Value"; }
        }
    }
}
