/*
 * Boolean data-point property built on SimpleValueProperty<bool>, which supplies m_Value and the
 * history environment used here. Incoming set values and history items are both passed through
 * Convert.ToBoolean, before the base setter and before the history respectively.
 */
using System;
using System.Windows;

using RALROVO.Core;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties {
    [SerializationGuid("E4C0288B-9D7B-48d8-93BE-FA4A0A787A36")]
    public class BoolValueProperty : SimpleValueProperty<bool> {
        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(bool) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(bool) };

        public BoolValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint) { }

        public BoolValueProperty(string name, string unit, DataPoint parentDataPoint) : base(name, unit, parentDataPoint) { }

        // DPProperty implementation
        public override Type[] SupportedGetTypes {
            get { return m_SupportedGetTypes; }
        }

        public override Type[] SupportedSetTypes {
            get { return m_SupportedSetTypes; }
        }

        // DPValueProperty implementation, guarded by DPData.LockForDPPropertyAccess
        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly) {
            CheckSetValue(value);

            // After CheckSetValue, Convert.ToBoolean turns the object into a bool, for example
            // boxed true stays true. The base overload that takes a bool then receives the
            // converted value.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Convert.ToBoolean(value), attributes, initOnly);
        }

        // SimpleValueProperty implementation
        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(bool newValue) {
            // Override of the SimpleValueProperty hook; it returns true only when the stored bool
            // equals newValue.
            return m_Value == newValue;
        }

        protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem) {
            try {
                // Conversion examples: the string "True" becomes true and an int 0 becomes false.
                // A string such as "yes" throws FormatException, which is caught below.
                historyItem.Value = Convert.ToBoolean(historyItem.Value);

                m_HistoryEnvironment.History.Add(historyItem);
                return true;

            } catch (Exception ex) {
                // A failure in conversion or in History.Add is traced as a warning, and the method
                // returns false instead of throwing.
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Problem with history conversion: {0}", ex.ToString());
            }

            return false;
        }

        // IRalrovoSerializable sub-class codec implementation
        public override string DefaultName {
            get { return "boolValue"; }
        }
    }
}
