using System;
using System.Diagnostics;
using System.Globalization;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    [SerializationGuid("E6A14005-FC1C-4c04-A590-79F653DDC9EB")]
    public class DoubleCommunicationValueProperty : CommunicationValueProperty
    {
        private double m_Value = 0;

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(double) };
        /// <summary>
        /// A bool converts to 1.0 or 0.0, and long or ulong values beyond 2^53 in magnitude are
        /// rounded to the nearest double.
        /// </summary>
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(double), typeof(float), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(bool) };

        public DoubleCommunicationValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// Starts as a read-only double variable with value 0.0 and a new Guid. Times are treated
        /// as UTC unless another treatment is passed.
        /// </summary>
        public DoubleCommunicationValueProperty(string name, string unit, DataPoint parentDataPoint, DateTimeKindTreatment dateTimeKind = DateTimeKindTreatment.UTC)
            : base(new DoubleCommunicationVariable(name, string.Empty, ValueAccess.Read, 0.0, System.Guid.NewGuid()), unit, parentDataPoint, dateTimeKind)
        {
        }

        public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }
        public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }
        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            if (t == typeof(double))
            {
                return m_Value;
            }
            else
            {
                // Reached only if CheckGetValue lets through a type other than double.
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
            }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Convert.ToDouble(value), attributes, initOnly);
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(object value)
        {
            // This is an exact comparison, so any difference in the double, however small, counts
            // as unequal.
            return Convert.ToDouble(value) == m_Value;
        }

        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
        {
            bool valueChanged = false;

            double newDoubleValue = Convert.ToDouble(newValue);

            // Returns true on a change even when setBackingField is false, so the caller can
            // detect a change without storing it.
            if (m_Value != newDoubleValue)
            {
                if (setBackingField)
                {
                    m_Value = newDoubleValue;
                }

                valueChanged = true;
            }

            return valueChanged;
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value;
        }

        /// <summary>
        /// Converts the item's value with the invariant culture, so the string "1.5" becomes 1.5
        /// under any locale. On a conversion failure, a warning is traced and false is returned
        /// instead of throwing, and the item is not added to the history.
        /// </summary>
        protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            try
            {
                historyItem.Value = Convert.ToDouble(historyItem.Value, CultureInfo.InvariantCulture);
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
                return "doubleValue";
            }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // Follows the base read to mirror WriteContent. A missing "v" element yields 0.
            m_Value = reader.ReadValueAsElement<double>("http://dev.example/scada/comm-props", "v", 0);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteValueAsElement<double>("http://dev.example/scada/comm-props", "v", m_Value);
        }
    }

    public class DoubleCommunicationValuePropertyDescription : DPPropertyDescription
    {
        public DoubleCommunicationValuePropertyDescription() : base("Double comm variable") { }

        public override bool IsActionProperty => false;

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects the name in creationParameters[0] and the parent DataPoint in [1]. The unit
            // is left empty.
            return new DoubleCommunicationValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
