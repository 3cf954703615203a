/*
 * Data-point property holding a FileHistorySettingsValue. Get and set follow the base class's
 * sync-locked pattern using clones. A set raises the change notification when either the value or
 * its attributes change. At run time, Start records the local run services. On a server start, it
 * registers this property with the FileHistoryInfrastructure taken from the kernel's volatile
 * storage, and the stored services stay reachable through LocalRunServices. The settings persist
 * as one nested object named "v" after the base content.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Data.BasicDPProperties.FileHistory;
using RALROVO.SCADA.Shared;


namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("7FA3F8D7-D73D-4D6F-9E30-E424690A22B4")]
    public class FileHistorySettingsValueProperty : DPValueProperty
    {
        public const string PropertyName = "FileHistory_V1";

        public FileHistorySettingsValueProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        /// <summary>
        /// Leaves m_Value at its default, with a zero interval and null strings, which is not
        /// FileHistorySettingsValue.Empty.
        /// </summary>
        public FileHistorySettingsValueProperty(string name, DataPoint parentDataPoint)
            : base(name, string.Empty, parentDataPoint)
        {
        }

        public FileHistorySettingsValueProperty(string name, DataPoint parentDataPoint, FileHistorySettingsValue fileHistorySettingsValue) 
            : base(name, string.Empty, parentDataPoint)
        {
            // Goes through the private setter, storing the given struct directly without running
            // the set path or raising a change notification.
            this.Value = fileHistorySettingsValue;
        }

        public override bool IsServerProperty
        {
            // Returning true marks the property as server-side, unlike the far-reference property,
            // whose override returns false.
            get { return true; }
        }

        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(FileHistorySettingsValue) };

        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(FileHistorySettingsValue) };

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);

            if (t == typeof(FileHistorySettingsValue))
            {
                return this.m_Value.Clone();
            }


            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            // Starts from whether the attributes changed, so a set with an equal value but new
            // attributes still notifies.
            var valueChange = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

            FileHistorySettingsValue newValue = (FileHistorySettingsValue)value;
            // Field-wise comparison of interval, store name and id, using the struct's own
            // operator.
            if (this.m_Value != newValue)
            {
                valueChange = true;
                this.m_Value = newValue.Clone();
            }

            if (valueChange)
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
        }


        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return this.m_Value.Clone();
        }

        private FileHistorySettingsValue m_Value;

        public FileHistorySettingsValue Value
        {
            get { return m_Value; }
            private set { m_Value = value; }
        }

        /// <summary>
        /// Exposes the services handed to the most recent Start call; it is null before Start has
        /// run.
        /// </summary>
        internal ILocalRunServices LocalRunServices
        {
            get { return m_LocalRunServices; }
        }

        private ILocalRunServices m_LocalRunServices;

        public override void Start(RunCommand runCommand, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            // Stored before the checks below, so the services are kept even when Start goes on to
            // throw.
            m_LocalRunServices = localRunServices;

            // Registration needs both a server environment and the StartOnServer flag in
            // runCommand. A server start without the flag skips registration without error.
            if (null != serverEnvironment && 0 != (runCommand & RunCommand.StartOnServer))
            {
                var infrastructure = FileHistoryInfrastructure.GetFileHistoryInfrastructureFromKernelVolatileStorage(serverEnvironment);

                // A missing infrastructure stops the start with an exception rather than leaving
                // the property unregistered.
                if (null == infrastructure)
                    throw new ApplicationException("FileHistorySettings.Start() - infrastructure cannot be null");


                infrastructure.RegisterProperty(this, localRunServices);
            }

            // A null server environment always throws, after m_LocalRunServices has already been
            // set.
            if (null == serverEnvironment)
            {
                throw new ApplicationException("Cannot start project on a client.");
            }
        }

        /// <summary>
        /// Takes no action; no registration made in Start is undone here.
        /// </summary>
        public override void Stop(IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
        }

        public override string DefaultName
        {
            get { return "fileHistorySettingsValueProp"; }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            this.m_Value = reader.ReadObject<FileHistorySettingsValue>("http://props.example/scada/basic-props", "v", new object[] { });
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteObject("http://props.example/scada/basic-props", "v", this.m_Value);
        }

        public override string ToString()
        {
            // For example, store "Output", interval 00:01:00 and id "A" give "Store: Output,
            // Interval: 00:01:00", then a CR LF line break, then "A".
            return string.Format("Store: {0}, Interval: {1}\r\n{2}", m_Value.NameOfPropertyToStore, m_Value.Interval, m_Value.Id);
        }
    }
}
