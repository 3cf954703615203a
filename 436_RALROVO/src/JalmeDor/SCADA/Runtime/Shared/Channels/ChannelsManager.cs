/*
 * Loads every *.dll in a directory and keeps each concrete type implementing IDataUpdateChannel
 * whose public ChannelGUID field holds a Guid, indexed by that Guid. One shared factory instance
 * per type is created up front, while CreateChannelInstance builds a fresh named instance on each
 * request. The table is filled only in the constructor, so later lookups and enumeration see a
 * fixed set of channel types.
 */
using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels {
    /// <summary>
    /// An entity of this class provides support for instantiation of channels 
    /// obtained from a given directory by searching the assemblies with a fixed extension
    /// searching for classes that implement the IDataUpdateChannel interface and having
    /// a static field ChannelGUID.
    /// </summary>   
    public class ChannelsManager : IEnumerable {
		// ***** Inner class 

		public class ChannelInfo {
			/// <summary>
			/// Type used by Activator to build new channels; it needs a public parameterless
			/// constructor or creation throws.
			/// </summary>
			public Type ChannelType;
			public Guid GUID;
			/// <summary>
			/// Created once while loading and returned by GetFactoryInstance; no Name or
			/// InstanceGUID is assigned to it.
			/// </summary>
			public IDataUpdateChannel FactoryInstance;
			}

		// ***** Non - brec

		private string m_dll_path;
		/// <summary>
		/// Maps a channel type Guid to its ChannelInfo.
		/// </summary>
		private Hashtable m_channels;

		// ***** Methods

        public ChannelsManager(string dll_path) {
            m_channels = new Hashtable();

            m_dll_path = dll_path;
            PluginAssemblyInfo[] channels = Plugins.Plugins.LoadTypesImplementingTypes(typeof(IDataUpdateChannel), m_dll_path, "*.dll");

            foreach (PluginAssemblyInfo pinfo in channels) {
                Type type = pinfo.ImplementingType;
                // Types whose field is missing or not exactly a Guid are left out without error.
                object guid = Plugins.Plugins.InvokeStaticFieldMember(type, "ChannelGUID");

                if ((guid != null) && (guid.GetType() == typeof(Guid))) {
                    ChannelInfo info = new ChannelInfo();
                    info.GUID = (Guid)guid;
                    info.ChannelType = type;
                    info.FactoryInstance = Activator.CreateInstance(type) as IDataUpdateChannel;
                    // Hashtable.Add throws ArgumentException when two plugin types declare the
                    // same ChannelGUID, which aborts the whole constructor.
                    m_channels.Add(info.GUID, info);
                }
            }
        }

        private ChannelInfo GetChannelInfo(Guid channel_guid) {
			if (m_channels.Contains (channel_guid)) {
				return (ChannelInfo) m_channels[channel_guid];
				}
			return null;
			}

		/// <summary>
		/// Unlike GetFactoryInstance, this builds a new object on every call and stamps it with the
		/// given name and instance Guid; an unknown channel_guid yields null.
		/// </summary>
		public IDataUpdateChannel CreateChannelInstance (Guid channel_guid, string channel_name, Guid channel_instance_guid) {
			ChannelInfo info = GetChannelInfo (channel_guid);
			
			if (info != null) {
				IDataUpdateChannel instance = Activator.CreateInstance (info.ChannelType) as IDataUpdateChannel;				
				if (instance != null)	{
					instance.Name = channel_name;
					instance.InstanceGUID = channel_instance_guid;
					}
				return instance;
				}
			return null;
			}

		/// <summary>
		/// Every caller gets the same load-time instance; an unknown Guid yields null.
		/// </summary>
		public IDataUpdateChannel GetFactoryInstance (Guid guid) {
			if (m_channels.Contains(guid))
				return (m_channels[guid] as ChannelInfo).FactoryInstance;
			return null;
			}

        /// <summary>
        /// Items are DictionaryEntry pairs with the Guid as key and ChannelInfo as value, in
        /// Hashtable order rather than load order.
        /// </summary>
        public IEnumerator GetEnumerator() {
            return m_channels.GetEnumerator();
        }

        }
    }
