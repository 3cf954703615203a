/*
 * Implements a data point property that holds a FileHistorySettingsValue, flagged as both a server
 * and a definition property, and accepting only that type on get and set. Reads and writes run
 * under the base class's property-access lock. Getters return clones, and setters store a clone,
 * so callers never hold the stored instance. Start with the Init flag on a server looks up the
 * file history infrastructure in kernel volatile storage and registers this property with it,
 * together with the local run services, which it also keeps for internal callers. Serialization
 * writes the base content first, then the value as child "v".
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Data.BasicDPProperties.FileHistory;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("7FA3F8D7-D73D-4D6F-9E30-E424690A22B4")]
    public class FileHistorySettingsValueProperty : DPValueProperty
    {
        /// <summary>
        /// Assigned only in Start, so it is null until the property has been started.
        /// </summary>
        private ILocalRunServices m_LocalRunServices;
        private FileHistorySettingsValue m_Value;
        public const string PropertyName = "FileHistory_V1";

        public FileHistorySettingsValue Value
        {
            get { return m_Value; }
            private set { m_Value = value; }
        }

        internal ILocalRunServices LocalRunServices
        {
            get { return m_LocalRunServices; }
        }

        /// <summary>
        /// Used ONLY for creating general object instance (in ObjectFactory)
        /// </summary>
        public FileHistorySettingsValueProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        /// <summary>
        /// For internal use ONLY
        /// </summary>
        public FileHistorySettingsValueProperty(string name, DataPoint parentDataPoint)
            : base(name, string.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// For internal use ONLY
        /// </summary>
        public FileHistorySettingsValueProperty(string name, DataPoint parentDataPoint, FileHistorySettingsValue fileHistorySettingsValue)
            : base(name, string.Empty, parentDataPoint)
        {
            // Stores the supplied instance as is; only later sets through the setter store a
            // clone.
            Value = fileHistorySettingsValue;
        }


        public override bool IsServerProperty
        {
            get { return true; }
        }

        public override bool IsDefinitionProperty
        {
            get { return true; }
        }

        /// <summary>
        /// Static and shared by every instance; SupportedGetTypes returns this array.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = { typeof(FileHistorySettingsValue) };
        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        private static readonly Type[] m_SupportedSetTypes = { typeof(FileHistorySettingsValue) };
        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            // Runs before the type dispatch below, so the final throw is reached only by a type
            // that passes this check but is not matched.
            CheckGetValue(t);

            if (t == typeof(FileHistorySettingsValue))
                return m_Value.Clone();
            //unexpected exception
            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            // A change in attributes alone is enough to raise a notification, even when the value
            // is identical.
            bool valueChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);

            FileHistorySettingsValue newValue = (FileHistorySettingsValue)(value);
            // Compares using FileHistorySettingsValue's != operator. On a difference it stores a
            // clone, so later edits by the caller do not reach the stored value.
            if (m_Value != newValue)
            {
                valueChanged = true;
                m_Value = newValue.Clone();
            }

            // Attribute and value changes together raise at most one change notification per call.
            if (valueChanged) LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value.Clone();
        }

        public override void Start(RunCommand runCommand, RALROVO.SCADA.Shared.Plugins.IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            // Stored before any check, so the services are recorded even on the paths that throw
            // below.
            m_LocalRunServices = localRunServices;

            // A null server environment means the call comes from a client, and Start throws.
            if (serverEnvironment != null)
            {
                //subscribe for value change through Kernel
                if ((runCommand & RunCommand.Init) == RunCommand.Init)
                {
                    FileHistoryInfrastructure fileHistoryInfrastructure = FileHistoryInfrastructure.GetFileHistoryInfrastructureFromKernelVolatileStorage(serverEnvironment);
                    if (fileHistoryInfrastructure != null)
                    {
                        fileHistoryInfrastructure.RegisterProperty(this, localRunServices);
                    }
                    else
                    {
                        // A server start without the infrastructure in kernel storage cannot
                        // register, so it fails the start.
                        throw new ApplicationException("FileHistorySettings.Start() - infrastructure cannot be null");
                    }
                }
            }
            else throw new ApplicationException("Cannot start project on a client.");
        }

        /// <summary>
        /// Stop does nothing, so the registration made in Start is not undone here.
        /// </summary>
        public override void Stop(RALROVO.SCADA.Shared.Plugins.IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            //ignore
        }

        public override string DefaultName
        {
            get { return "fileHistorySettingsValueProp"; }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // Base content is read first to mirror the write order below.
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // Replaces the stored value with the object read from child element "v".
            m_Value = reader.ReadObject<FileHistorySettingsValue>("http://dev.jalmedor.eu/scada/basic-props", "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "v", m_Value);
        }

        public override string ToString()
        {
            // Produces text such as "Store: X, Interval: Y", then a CR/LF line break, then the Id.
            return "Store: " + m_Value.NameOfPropertyToStore + ", Interval: " + m_Value.Interval + "\r\n" + m_Value.Id;
        }
    }
}
