using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    [RALROVO.Core.Persistence.Serialization.SerializationGuid("82FC785D-6FF3-4E5F-9302-52228DE83F6F")]
    public class BoolRt2CommunicationValueProperty : Rt2CommunicationValueProperty
    {

        /// <summary>
        /// Both lists hold the same types, so any numeric type that can be read can also be
        /// written; Convert maps true to 1 and false to 0.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = { typeof(bool), typeof(double), typeof(float), typeof(int), typeof(uint), typeof(long), typeof(ulong) };
        private static readonly Type[] m_SupportedSetTypes = { typeof(bool), typeof(double), typeof(float), typeof(int), typeof(uint), typeof(long), typeof(ulong) };

        private bool m_Value;

        private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<BoolRt2CommunicationValueProperty>();

        // Creates a new bool communication variable.
        // parentDataPoint is the parent DataPoint of the DPProperty to create - or null if the DataPoint is not yet known
        public BoolRt2CommunicationValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint)
        {
        }

        // Creates a new bool communication variable.
        // parentDataPoint is the parent DataPoint of the DPProperty to create - or null if the DataPoint is not yet known
        public BoolRt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
        {
        }

        public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }

        public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t) // t is valid
        {
            CheckGetValue(t);

            if (t == typeof(bool)) return m_Value;
            else if (t == typeof(int)) return Convert.ToInt32(m_Value);
            else if (t == typeof(uint)) return Convert.ToUInt32(m_Value);
            else if (t == typeof(long)) return Convert.ToInt64(m_Value);
            else if (t == typeof(ulong)) return Convert.ToUInt64(m_Value);
            else if (t == typeof(double)) return Convert.ToDouble(m_Value);
            else if (t == typeof(float)) return Convert.ToSingle(m_Value);
            else throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        /// <summary>
        /// Any nonzero number converts to true and zero to false, so a set of 5 stores true.
        /// </summary>
        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
        {
            bool value = Convert.ToBoolean(newValue);
            // The caller receives the value normalized to bool, whatever type it passed in.
            newValue = value;
            // Setting the same value again reports no change.
            if (m_Value != value)
            {
                // With setBackingField false this only reports whether the value would change,
                // leaving the stored value as it is.
                if (setBackingField) m_Value = value;
                return true;
            }
            return false;
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value;
        }

        protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            // Try to convert the value - any exception will simply return false and the will be not history recording.
            try
            {
                // A value that cannot be converted throws here, so the item is never added to the
                // history buffer.
                historyItem.Value = Convert.ToBoolean(historyItem.Value, CultureInfo.InvariantCulture);

                // Add to buffer
                m_HistoryEnvironment.History.Add(historyItem);
                return true;
            }
            catch (Exception ex)
            {
                // Conversion problems are logged and swallowed; the logger may be null when no
                // factory was configured.
                m_Logger?.LogWarning("Problem with history conversion: {0}", ex.ToString());
            }
            return false;
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // The base call must run first because it reads the schema and the shared content that
            // precede this element.
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader); // Also loads schema

            // Load everything after the schema version
            m_Value = reader.ReadValueAsElement<bool>("http://dev.jalmedor.eu/scada/comm-props", "v", false);
        }

        /// <summary>
        /// The element is written after the base content so that reading it back finds the same
        /// order.
        /// </summary>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            // And store the content.
            writer.WriteValueAsElement<bool>("http://dev.jalmedor.eu/scada/comm-props", "v", m_Value);

        }

        public override string DefaultName => "boolValue";
    }
}
