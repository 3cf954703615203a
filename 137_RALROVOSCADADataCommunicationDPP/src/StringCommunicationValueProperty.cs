/*
 * Communication value property that keeps a string, backed by a new StringCommunicationVariable
 * with read-write access and a fresh GUID. Values are passed through Convert.ToString before they
 * are set, compared or written to history. The stored value is serialized as element "v" after the
 * base content. The overrides named _AlreadyLocked... run while the caller holds the property's
 * access lock.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    [SerializationGuid("B76743DC-1AE3-4F77-B948-1F13B470F18B")]
    public class StringCommunicationValueProperty : CommunicationValueProperty
    {
        private string m_Value;

        /// <summary>
        /// Defaults the name to "???" and leaves the unit empty.
        /// </summary>
        public StringCommunicationValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint)
        {

        }

        /// <summary>
        /// Each instance creates its own variable with Guid.NewGuid, so no two properties share a
        /// variable id.
        /// </summary>
        public StringCommunicationValueProperty(string name, string unit, DataPoint parentDataPoint, DateTimeKindTreatment dateTimeKind = DateTimeKindTreatment.UTC)
            : base(new StringCommunicationVariable(name, string.Empty, ValueAccess.ReadWrite, string.Empty, Guid.NewGuid()), unit, parentDataPoint, dateTimeKind)
        {
        }

        /// <summary>
        /// String is the only type advertised for both getting and setting.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = { typeof(string) };
        public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }
        private static readonly Type[] m_SupportedSetTypes = { typeof(string) };
        public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            // After CheckGetValue, any type other than string reaches the throw.
            if (t == typeof(string))
            {
                return m_Value;
            }
            else
            {
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
            }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            // Convert.ToString turns a null object into an empty string, so setting null stores ""
            // instead of null.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Convert.ToString(value), attributes, initOnly);
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(object value)
        {
            // m_Value starts as null, while a null argument converts to "", so the two do not
            // compare equal until a value has been set.
            return Convert.ToString(value) == m_Value;
        }

        /// <summary>
        /// With setBackingField false this only reports whether the value would change and stores
        /// nothing.
        /// </summary>
        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
        {
            string newStringValue = Convert.ToString(newValue);
            if (m_Value != newStringValue)
            {
                if (setBackingField)
                {
                    m_Value = newStringValue;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value;
        }

        /// <summary>
        /// Converts the history value to a string before adding it; a failure is logged as a
        /// warning and makes the method return false.
        /// </summary>
        protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            try
            {
                historyItem.Value = Convert.ToString(historyItem.Value);
                m_HistoryEnvironment.History.Add(historyItem);
                return true;
            }
            catch (Exception ex)
            {
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Problem with history conversion: {0}", ex.ToString());
            }
            return false;
        }

        public override string DefaultName { get { return "stringValue"; } }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // A missing "v" element reads as an empty string.
            m_Value = reader.ReadValueAsElement<string>(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "v", string.Empty);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteValueAsElement<string>(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "v", m_Value);
        }
    }
}
