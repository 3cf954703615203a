/*
 * Keeps a project's communication hardware setup. Each ChannelConfiguration pairs a named
 * data-update channel with the drivers that serve it, and Channels indexes those configurations by
 * name. Both types persist through the IRalrovoSerializable reader and writer. Channels.ReadFrom
 * fetches the kernel communication infrastructure from the server environment, hands it to each
 * configuration it loads and adds each one under its name. A loaded configuration must have a
 * name, a channel and at least one driver, or reading fails.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Plugins;
using System.Collections.Generic;
using System.Collections;
using System;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{

    /// <summary>
    /// Holds one named channel and its drivers; the name is the key under which Channels stores it.
    /// </summary>
    [SerializationGuid("E223AE23-B4AA-4ade-903D-89E245A1A91D")]
    public class ChannelConfiguration : IRalrovoSerializable
    {
        String m_Name;
        public string Name { get { return m_Name; } set { m_Name = value; } }

        IDataUpdateChannel m_Channel;
        public IDataUpdateChannel Channel {  get { return m_Channel; } set { m_Channel = value; } }

        private List<IDataUpdatingDriver> m_Drivers;
        public List<IDataUpdatingDriver> Drivers { get { return m_Drivers; } }

        KernelCommunicationInfrastructure m_CommunicationInfrastructure;

        /// <summary>
        /// Builds an unnamed configuration with no infrastructure, holding one channel and one
        /// driver. Name stays empty until it is set, and Channels.Add uses Name as the key.
        /// </summary>
        public ChannelConfiguration(IDataUpdateChannel channel, IDataUpdatingDriver driver): this(null, string.Empty, null, null)
        {
            m_Channel = channel;
            m_Drivers.Add(driver);
        }

        public ChannelConfiguration(KernelCommunicationInfrastructure communicationInfrastructure) : this(communicationInfrastructure, string.Empty, null, null)
        {
        }

        /// <summary>
        /// The driver list is always created, so Drivers is never null even when drivers is null;
        /// the given drivers are copied into it.
        /// </summary>
        internal ChannelConfiguration(KernelCommunicationInfrastructure communicationInfrastructure, string name, IDataUpdateChannel channel, IEnumerable<IDataUpdatingDriver> drivers)
        {
            this.m_Name = name;
            this.m_Channel = channel;
            this.m_Drivers = new List<IDataUpdatingDriver>();
            if (drivers != null)
            {
                this.m_Drivers.AddRange(drivers);
            }
            this.m_CommunicationInfrastructure = communicationInfrastructure;
        }

        #region IRalrovoSerializable Members

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public string DefaultName
        {
            get { return "channelConfig"; }
        }

        /// <summary>
        /// Replaces the name, the channel and the whole driver list from the serialized form.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_Name = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/comm-project-hw-config", "name", string.Empty);
            m_Channel = reader.ReadAbstractObject("http://dev.vendor.example/scada/comm-project-hw-config", "channel", new object[0]) as IDataUpdateChannel;
            
            IList<IRalrovoSerializable> deserializedDrivers = reader.ReadListOfAbstractObjects("http://dev.vendor.example/scada/comm-project-hw-config", "drivers", new object[0]);
            m_Drivers = new List<IDataUpdatingDriver>();
            
            foreach (IRalrovoSerializable driver in deserializedDrivers)
            {
                IDataUpdatingDriver d = driver as IDataUpdatingDriver;
                m_Drivers.Add(d);
            }

            // Validation runs only after all fields are assigned, so a failed read still leaves
            // the partly loaded values in the object. Example: a name and a channel with an empty
            // drivers list throws ArgumentException.
            if (m_Name == string.Empty || m_Channel == null ||  m_Drivers.Count == 0 )
            {
                throw new ArgumentException("Project HW config badly configured.");
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/comm-project-hw-config", "name", m_Name);
            // The cast requires the channel to implement IRalrovoSerializable; otherwise writing
            // throws InvalidCastException.
            writer.WriteAbstractObject("http://dev.vendor.example/scada/comm-project-hw-config", "channel", (IRalrovoSerializable)m_Channel);
            writer.WriteListOfAbstractObjects("http://dev.vendor.example/scada/comm-project-hw-config", "drivers", m_Drivers);
        }

        #endregion
    }


    /// <summary>
    /// Name-keyed collection of a project's channel configurations; names must be unique because
    /// the dictionary rejects duplicate keys.
    /// </summary>
    [SerializationGuid("C6D3980B-3F98-48a5-8904-DDA29BB50EF6")]
    public class Channels : IEnumerable<KeyValuePair<String, ChannelConfiguration>>, IRalrovoSerializable
    {
        Project m_Project;
        IServerEnvironment m_ServerEnvironment;


        Dictionary<String, ChannelConfiguration> m_Configurations;

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public ChannelConfiguration this[String name]
        {
            get
            {
                ChannelConfiguration conf;
                if (m_Configurations.TryGetValue(name, out conf))
                {
                    return conf;
                }
                return null;
            }
        }

        public Channels(Project project, IServerEnvironment serverEnvironment)
        {
            m_Configurations = new Dictionary<string, ChannelConfiguration>();
            m_Project = project;
            m_ServerEnvironment = serverEnvironment;
        }

        /// <summary>
        /// Stores the configuration under its current Name. Adding a second configuration with the
        /// same name throws ArgumentException, and renaming a configuration after adding it does
        /// not move its key.
        /// </summary>
        public void Add(ChannelConfiguration configuration)
        {
            m_Configurations.Add(configuration.Name, configuration);
        }

        /// <summary>
        /// Removes whatever entry is stored under the configuration's name, which need not be the
        /// same instance; an unknown name is ignored.
        /// </summary>
        public void Remove(ChannelConfiguration channelConfig)
        {
            if (m_Configurations.ContainsKey(channelConfig.Name))
            {
                m_Configurations.Remove(channelConfig.Name);
            }
        }

        public int Count { get { return m_Configurations.Count; } }

        public IEnumerator<KeyValuePair<String, ChannelConfiguration>> GetEnumerator()
        {
            return m_Configurations.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.m_Configurations.GetEnumerator();
        }

        #region IRalrovoSerializable Members

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public string DefaultName
        {
            get { return "channels"; }
        }

        /// <summary>
        /// Entries are added to the existing dictionary, so reading into a non-empty collection
        /// throws when a loaded name is already present. The infrastructure is fetched once and
        /// given as the construction argument for every loaded configuration.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            KernelCommunicationInfrastructure infr = KernelCommunicationInfrastructure.GetCommunicationInfrastructureFromKernelVolatileStorage(m_ServerEnvironment);

            IList<ChannelConfiguration> chlist = reader.ReadListOfObjects<ChannelConfiguration>("http://dev.vendor.example/scada/comm-project-hw-config", "configurations",
                "config", new object[] { infr });

            if (chlist != null)
            {
                foreach (ChannelConfiguration conf in chlist)
                {
                    m_Configurations.Add(conf.Name, conf);
                }
            }
        }

        /// <summary>
        /// Only the configurations are written; on reading, the dictionary keys are rebuilt from
        /// each Name.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects<ChannelConfiguration>
                ("http://dev.vendor.example/scada/comm-project-hw-config", "configurations",
                "config", m_Configurations.Values);
        }

        #endregion
    }
}
