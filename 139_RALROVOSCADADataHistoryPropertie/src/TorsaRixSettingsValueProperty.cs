/*
 * Data point property that stores history settings as a TorsaRixSettingsValue and hooks the owning
 * data point into the history infrastructure. Reads hand out a clone and writes store a clone, so
 * callers never share the association array with the stored value. Start registers the property
 * with the TorsaRixInfrastructureV2 held in the server's kernel volatile storage, and Stop
 * unregisters it. Both need a server environment. The value access methods run with the data point
 * property sync lock already held.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared.Configuration;
using RALROVO.SCADA.Shared.Connections.Messages;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    [SerializationGuid("5FD1AA45-59FD-4D23-B775-80EDD06A13B7")]
    public class TorsaRixSettingsValueProperty : DPValueProperty
    {
        public const string PropertyName = "TorsaRix_V2";

        /// <summary>
        /// Only TorsaRixSettingsValue can be read or written through this property.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(TorsaRixSettingsValue) };
        /// <summary>
        /// The setter casts to TorsaRixSettingsValue after CheckSetValue, so this list must stay in
        /// step with that cast.
        /// </summary>
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(TorsaRixSettingsValue) };

        /// <summary>
        /// Kept from the last Start call and exposed to infrastructure code within the assembly.
        /// </summary>
        ILocalRunServices m_LocalRunServices;
        internal ILocalRunServices LocalRunServices => m_LocalRunServices;

        TorsaRixSettingsValue m_Value;

        public TorsaRixSettingsValueProperty(DataPoint parentDataPoint) : this("???", parentDataPoint)
        {
        }

        public TorsaRixSettingsValueProperty(string name, DataPoint parentDataPoint) : base(name, string.Empty, parentDataPoint)
        {
        }

        public TorsaRixSettingsValueProperty(string name, DataPoint parentDataPoint, TorsaRixSettingsValue value) : base(name, string.Empty, parentDataPoint)
        {
            m_Value = value;
        }

        public override bool IsServerProperty => true;

        public override bool IsDefinitionProperty => true;

        public override Type[] SupportedGetTypes => m_SupportedGetTypes;

        public override Type[] SupportedSetTypes => m_SupportedSetTypes;

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);
            // Returns a clone so that a caller who edits the associations cannot change the stored
            // value.
            if (t == typeof(TorsaRixSettingsValue))
                return m_Value.Clone();
            else
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);
            // A change of attributes alone is enough to raise the change event, even when the
            // value is equal.
            bool valueChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);
            TorsaRixSettingsValue torsaRixSettings = (TorsaRixSettingsValue)value;

            // Equality is element-wise over the associations. Setting a value equal to the stored
            // one, with unchanged attributes, raises no event and keeps the existing stored copy.
            if (m_Value != torsaRixSettings)
            {
                valueChanged = true;
                m_Value = torsaRixSettings.Clone();
            }

            if (valueChanged)
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value.Clone();
        }

        public override void Start(RunCommand runCommand, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            // The services are stored before any check, so they are kept even when Start then
            // throws on a client or for missing infrastructure.
            m_LocalRunServices = localRunServices;
            if (serverEnvironment != null)
            {
                // Registration happens only when the Start flag is among the bits of runCommand;
                // other commands only record the services.
                if ((RunCommand.Start & runCommand) == RunCommand.Start)
                {
                    TorsaRixInfrastructureV2 infrastructureTorsaRix = TorsaRixInfrastructureV2.GetTorsaRixInfrastructureV2FromKernelVolatileStorage(serverEnvironment);
                    if (infrastructureTorsaRix != null)
                    {
                        infrastructureTorsaRix.RegisterProperty(this, localRunServices);
                    }
                    else
                        throw new ApplicationException("TorsaRixSettings.Start() - infrastructure cannot be null");
                }
            }
            else
                throw new ApplicationException("Cannot start project on a client.");
        }

        public override void Stop(IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            // Unlike Start, a null server environment is ignored here rather than rejected.
            if (serverEnvironment != null)
            {
                TorsaRixInfrastructureV2 infrastructureTorsaRix = TorsaRixInfrastructureV2.GetTorsaRixInfrastructureV2FromKernelVolatileStorage(serverEnvironment);
                if (infrastructureTorsaRix != null)
                {
                    infrastructureTorsaRix.UnregisterProperty(this, localRunServices);
                }
                else
                    throw new ApplicationException("TorsaRixSettings.Stop() - infrastructure cannot be null");
            }
        }

        public override string DefaultName => "torsaRixSettingsValueProp";

        #region serialization
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // Base content is read first and the value after it, under the element name v, in the
            // same order WriteContent uses.
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            m_Value = reader.ReadObject<TorsaRixSettingsValue>("http://dev.jalmedor.eu/scada/hist-props", "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteObject("http://dev.jalmedor.eu/scada/hist-props", "v", m_Value);
        }
        #endregion //serialization
    }

    /// <summary>
    /// Factory for the property. CreateInstance expects the name as a string in position 0 and the
    /// parent DataPoint in position 1; a missing or mistyped entry throws.
    /// </summary>
    public class TorsaRixSettingsValuePropertyDescription : DPPropertyDescription
    {
        public TorsaRixSettingsValuePropertyDescription() : base("JalmeDor Db Settings")
        {
        }

        public override bool IsActionProperty => false;

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            return new TorsaRixSettingsValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }
    }
}
