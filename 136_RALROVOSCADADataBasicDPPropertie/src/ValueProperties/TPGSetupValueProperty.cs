/*
 * Wraps a TPGSetupValue as a data point value property that can be read and written only as
 * TPGSetupValue, plus a description class that creates it. The overridden getters and the setter
 * go through Clone, because copying the struct alone would share its Items list with the caller. A
 * set raises the property-changed notification when the value differs under TPGSetupValue's == or
 * when the attribute update reports a change. The value is persisted as a single object element
 * after the base content.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;


namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuidAttribute("04B1B25C-9AE6-4366-A9CE-65DBAD5E0745")]
    public class TPGSetupValueProperty : DPValueProperty
    {
        public const string PropertyName = "TPGSetup";
        
        private const string m_MyNamespace = "http://dev.jalmedor.eu/scada/basic-props";

        private static readonly Type[] m_SupportedGetTypes = { typeof(TPGSetupValue) };
        private static readonly Type[] m_SupportedSetTypes = { typeof(TPGSetupValue) };




        /// <summary>
        /// Starts as the default TPGSetupValue, whose Items is null, until a value is set or read.
        /// </summary>
        private TPGSetupValue m_Value;
        /// <summary>
        /// Unlike the overridden getters, this returns the stored struct without cloning, so its
        /// Items list is the one held here.
        /// </summary>
        public TPGSetupValue Value
        {
            get { return m_Value; }
            private set { m_Value = value; }
        }


        public TPGSetupValueProperty(DataPoint parentDataPoint) : this("???", parentDataPoint) { }
        public TPGSetupValueProperty(string name, DataPoint parentDataPoint) : base(name, string.Empty, parentDataPoint)
        {
        }


        public TPGSetupValueProperty(string name, DataPoint parentDataPoint, TPGSetupValue tpgSetupValue)
            : base(name, string.Empty, parentDataPoint)
        {

            Value = tpgSetupValue;


        }

        /// <summary>A runtime value, as 263's BasicTpg value.</summary>
        public override bool IsDefinitionProperty
        {
            get { return false; }
        }

        public override bool IsServerProperty
        {
            get { return false; }
        }

        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }



        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            base.CheckGetValue(t);

            if (t == typeof(TPGSetupValue))
            {
                return m_Value.Clone();
            }

            // Reached only for a type other than TPGSetupValue that CheckGetValue did not reject.
            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            base.CheckSetValue(value);

            // A change in attributes alone can trigger the notification even when the value is
            // equal.
            bool launchDPPropertyChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);
            TPGSetupValue val = (TPGSetupValue)value;
            // This is a deep comparison: setting an equal setup with unchanged attributes raises
            // no notification, and the stored copy is replaced only on a real change.
            if (m_Value != val)
            {
                launchDPPropertyChanged = true;
                m_Value = val.Clone();
            }

            if (launchDPPropertyChanged)
            {
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {

            return m_Value.Clone();
        }


        public override string DefaultName
        {
            get { return "TPGSetupValueProp"; }
        }



        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // Base content is read first, in the same order WriteContent writes it.
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            m_Value = reader.ReadObject<TPGSetupValue>(m_MyNamespace, "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteObject(m_MyNamespace, "v", m_Value);
        }

        public override string ToString()
        {
            return string.Format("Type: {0}", m_Value.Type);
        }
    }


    public class TPGSetupValuePropertyDescription : DPPropertyDescription
    {
        public TPGSetupValuePropertyDescription() : base("TPG setup")
        {

        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // creationParameters must hold the name as a string at index 0 and the DataPoint at
            // index 1; other types or fewer entries make the casts or the indexing throw.
            return new TPGSetupValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }
    }
}
