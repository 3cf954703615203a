/*
 * Implements a data point property wrapping IntervalSettingsValue; it is neither a server nor a
 * definition property and accepts only that type. Values are stored and returned as copies under
 * the base class's property-access lock. A set raises one change notification when either the
 * attributes or the value differ. Content serialization writes the base data, then the value as
 * child "v".
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("C9EBE767-4644-473C-B71E-DFB12422D123")]
    public class IntervalSettingsValueProperty : DPValueProperty
    {
        public const string PropertyName = "IntervalSettings";
        private IntervalSettingsValue m_Value;

        public IntervalSettingsValue Value
        {
            get { return m_Value; }
            private set { m_Value = value; }
        }

        /// <summary>
        /// Used ONLY for creating general object instance (in ObjectFactory)
        /// </summary>
        public IntervalSettingsValueProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        /// <summary>
        /// For internal use ONLY
        /// </summary>
        public IntervalSettingsValueProperty(string name, DataPoint parentDataPoint)
            : base(name, string.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// For internal use ONLY
        /// </summary>
        public IntervalSettingsValueProperty(string name, DataPoint parentDataPoint, IntervalSettingsValue intervalSettingsValue)
            : base(name, string.Empty, parentDataPoint)
        {
            // Stores the supplied value directly, bypassing the change check in the setter.
            Value = intervalSettingsValue;
        }

        public override bool IsServerProperty
        {
            get { return false; }
        }

        public override bool IsDefinitionProperty
        {
            get { return false; }
        }

        /// <summary>
        /// Static arrays shared by every instance and returned by SupportedGetTypes and
        /// SupportedSetTypes.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = { typeof(IntervalSettingsValue) };
        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        private static readonly Type[] m_SupportedSetTypes = { typeof(IntervalSettingsValue) };
        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            // Validation runs first, so the throw below is reached only by a type that passes
            // CheckGetValue but is not matched.
            CheckGetValue(t);

            if (t == typeof(IntervalSettingsValue))
                return m_Value.Clone();
            //unexpected exception
            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            // A change in attributes alone is enough to make valueChanged true.
            bool valueChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);

            IntervalSettingsValue newValue = (IntervalSettingsValue)(value);
            // ValueType.Equals compares the struct field by field. For example, Type "LastYear"
            // with the same flags counts as equal, so no copy and no notification follow.
            if (!m_Value.Equals(newValue))
            {
                valueChanged = true;
                m_Value = newValue.Clone();
            }

            // Notifies once for any combination of attribute and value changes.
            if (valueChanged) LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value.Clone();
        }

        public override string DefaultName
        {
            get { return "IntervalSettingsValueProp"; }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // Base content is read first, mirroring the write order, then child "v" replaces the
            // stored value.
            m_Value = reader.ReadObject<IntervalSettingsValue>("http://dev.jalmedor.eu/scada/basic-props", "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "v", m_Value);
        }

        public override string ToString()
        {
            // Gives text such as "Type: ActualYear".
            return "Type: " + m_Value.Type;
        }
    }
}
