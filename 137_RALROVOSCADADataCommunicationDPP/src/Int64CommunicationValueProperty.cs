/*
 * Keeps a 64-bit integer from a communication channel as a data point property. The value can be
 * read as Int64, UInt32 or double. Int64, int and uint are accepted on set, converted with
 * Convert.ToInt64 and passed to the base class. History items are converted to Int64 with the
 * invariant culture, and the value is serialized as element "v" after the base content.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.History;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    [SerializationGuid("B5E177E9-68B7-4534-B393-2317C5901D80")]
    public class Int64CommunicationValueProperty : CommunicationValueProperty
    {
        private Int64 m_Value = 0;

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(Int64), typeof(UInt32), typeof(double) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(Int64), typeof(int), typeof(uint) };

        public Int64CommunicationValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// Starts as a read-only Int64 variable with value 0 and a new Guid. Times are treated as
        /// UTC unless another treatment is passed.
        /// </summary>
        public Int64CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint, DateTimeKindTreatment dateTimeKind = DateTimeKindTreatment.UTC)
            : base(new Int64CommunicationVariable(name, string.Empty, ValueAccess.Read, 0, System.Guid.NewGuid()), unit, parentDataPoint, dateTimeKind)
        {
        }

        public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }
        public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }
        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            if (t == typeof(Int64))
            {
                return m_Value;
            }
            else if (t == typeof(UInt32))
            {
                // In an unchecked context the cast keeps only the low 32 bits, so -1 reads as
                // 4294967295 and 4294967296 reads as 0.
                return (UInt32)m_Value;
            }
            else if (t == typeof(double))
            {
                // Exact up to 2^53 in magnitude. Larger values round to the nearest double.
                return (double)m_Value;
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

            // Every accepted set type (long, int and uint) fits in Int64, so this conversion
            // cannot overflow.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Convert.ToInt64(value), attributes, initOnly);
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(object value)
        {
            // Convert.ToInt64 throws for values outside the Int64 range and rounds fractional
            // values before the comparison.
            return Convert.ToInt64(value) == m_Value;
        }

        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
        {
            bool valueChanged = false;

            Int64 newInt64Value = Convert.ToInt64(newValue);

            // Reports a change even when setBackingField is false, so a caller can test for a
            // change without storing the value.
            if (m_Value != newInt64Value)
            {
                if (setBackingField)
                {
                    m_Value = newInt64Value;
                }

                valueChanged = true;
            }

            return valueChanged;
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value;
        }

        protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            try
            {
                // Convert.ToInt64 rounds a double to the nearest integer with ties to even, so 2.5
                // gives 2 and 3.5 gives 4. Strings are parsed with the invariant culture. On
                // overflow or unparsable text, a warning is traced, false is returned and nothing
                // is added.
                historyItem.Value = Convert.ToInt64(historyItem.Value, CultureInfo.InvariantCulture);
                m_HistoryEnvironment.History.Add(historyItem);
                
                return true;
            }
            catch (Exception ex)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
                    "Problem with history conversion: {0}", ex.ToString());
            }

            return false;
        }

        public override string DefaultName
        {
            get
            {
                return "int64Value";
            }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // Follows the base read to mirror WriteContent. A missing "v" element yields 0.
            m_Value = reader.ReadValueAsElement<Int64>("http://dev.example/scada/comm-props", "v", 0);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteValueAsElement<Int64>("http://dev.example/scada/comm-props", "v", m_Value);
        }
    }

    public class Int64CommunicationValuePropertyDescription : DPPropertyDescription
    {
        public Int64CommunicationValuePropertyDescription() : base("Int64 comm variable") { }
        
        public override bool IsActionProperty => false;

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects the name in creationParameters[0] and the parent DataPoint in [1]. The unit
            // is left empty.
            return new Int64CommunicationValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
