/*
 * Builds a table of data-channel plugin types from the *.dll files in a folder, keyed by the Guid
 * each type exposes through a static ChannelGUID member. For each type it keeps the Type and one
 * factory instance. CreateChannelInstance makes a fresh instance on every call and stamps it with
 * a name and an instance Guid. An unknown Guid gives null from both lookups.
 */
using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels
{
	public class ChannelsManager : IEnumerable
	{
		public class ChannelInfo
		{
			public Type ChannelType;
			public Guid GUID;
			public IDataUpdateChannel FactoryInstance;
		}
		
		private string m_dll_path;
		private Hashtable m_channels;

		public ChannelsManager(string dll_path)
		{
			m_channels = new Hashtable();
			m_dll_path = dll_path;
				
			PluginAssemblyInfo[] pluginInfos = Plugins.Plugins.LoadTypesImplementingTypes(typeof(IDataUpdateChannel), m_dll_path, "*.dll");
			foreach (PluginAssemblyInfo pluginInfo in pluginInfos)
			{
				Type pluginType = pluginInfo.ImplementingType;

				//get the static "ChannelGUID" member
				object resultObj = Plugins.Plugins.InvokeStaticFieldMember(pluginType, "ChannelGUID");
				// Skips any type whose lookup yields null or an object that is not exactly a Guid;
				// a duplicate Guid makes Hashtable.Add throw.
				if (resultObj != null && resultObj.GetType() == typeof(Guid))
				{
					ChannelInfo channelInfo = new ChannelInfo();

					channelInfo.GUID = (Guid)resultObj;
					channelInfo.ChannelType = pluginType;
					channelInfo.FactoryInstance = Activator.CreateInstance(pluginType) as IDataUpdateChannel;
				
					m_channels.Add(channelInfo.GUID, channelInfo);
				}
			}
		}

		private ChannelInfo GetChannelInfo(Guid channel_guid)
		{
			if (m_channels.Contains(channel_guid))
				return (ChannelInfo) m_channels[channel_guid];
			else
				return null;
		}

		public IDataUpdateChannel CreateChannelInstance(Guid channel_guid, string channel_name, Guid channel_instance_guid)
		{
			ChannelInfo chInfo=GetChannelInfo(channel_guid);
			if (chInfo!=null)
			{
				// Creates a new object on each call, separate from FactoryInstance; the result is
				// null if the type does not implement IDataUpdateChannel.
				IDataUpdateChannel channel = Activator.CreateInstance(chInfo.ChannelType) as IDataUpdateChannel;
				if (channel!=null)
				{
					channel.Name = channel_name;
					channel.InstanceGUID = channel_instance_guid;
				}
				return channel;
			}

			return null;
		}

		public IDataUpdateChannel GetFactoryInstance(Guid guid)
		{
			if (m_channels.Contains(guid))
				return (m_channels[guid] as ChannelInfo).FactoryInstance;
			else
				return null;
		}

		#region IEnumerable Members

		/// <summary>
		/// Enumerates DictionaryEntry pairs whose Key is the Guid and whose Value is the
		/// ChannelInfo, in no set order.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_channels.GetEnumerator();
		}

		#endregion
	}
}
