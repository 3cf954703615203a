/*
 * Stores a plain string as the value of an RT2 communication property; the base class handles
 * device reads, writes and configuration, calling the overrides here under the property lock.
 * Every incoming value is converted with Convert.ToString before comparison, so numbers or other
 * objects from the device are kept as text. History items are converted the same way before they
 * are added, and the string is persisted in a single element.
 */
using System;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    [SerializationGuid("C14B6EC6-B39A-41E3-84BE-07ECB7778E45")]
    public class StringRt2CommunicationValueProperty
        : Rt2CommunicationValueProperty
    {
        #region Variables

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(string) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(string) };

        private String m_Value;

        /// <summary>
        /// May be null when no logger factory is set; its only use goes through the
        /// null-conditional operator.
        /// </summary>
        private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<StringRt2CommunicationValueProperty>();

        #endregion Variables

        #region Construction

        public StringRt2CommunicationValueProperty(DataPoint parentDataPoint)
            : this("???", String.Empty, parentDataPoint) { }

        public StringRt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint) { }

        #endregion Construction

        #region Overrides

        public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }
        public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            if (t == typeof(string))
            {
                return m_Value;
            }

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
        {
            // Convert.ToString maps null to an empty string, so null matches a stored empty string
            // and reports no change; an int 42 becomes "42".
            string value = Convert.ToString(newValue);
            if (m_Value != value)
            {
                // With setBackingField false, as in a normal user set, the change is reported but
                // the field keeps its old text until the device read-back.
                if (setBackingField)
                {
                    m_Value = value;
                }

                return true;
            }

            return false;
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            // Strings are immutable, so the field itself is returned without a copy.
            return m_Value;
        }

        // overriden to convert the historical values of int, etc. to string automatically
        protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            try
            {
                // Rewrites the item's value in place, for example int 7 becomes "7", before it
                // enters the history.
                historyItem.Value = Convert.ToString(historyItem.Value);
                m_HistoryEnvironment.History.Add(historyItem);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, in conversion or in adding, is logged as a warning and reported as
                // false instead of being thrown.
                m_Logger?.LogWarning("Problem with history conversion: {0}", ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Gets the name to be used by tags, etc., to identify the instance.
        /// </summary>
        public override string DefaultName { get { return "stringValue"; } }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // A missing element loads as an empty string.
            m_Value = reader.ReadValueAsElement("http://dev.vendor.example/scada/comm-props", "v", string.Empty);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteValueAsElement("http://dev.vendor.example/scada/comm-props", "v", m_Value);
        }

        #endregion Overrides
    }

    public class StringRt2CommunicationValuePropertyDescription
        : RALROVO.SCADA.Shared.Plugins.DPProperties.DPPropertyDescription
    {
        public StringRt2CommunicationValuePropertyDescription()
            : base("String RT 2 Comm Variable") { }

        public override bool IsActionProperty { get { return false; } }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Index 0 is the name and index 1 the parent DataPoint; the unit is always empty.
            return new StringRt2CommunicationValueProperty((string)creationParameters[0], String.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
