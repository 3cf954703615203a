using System;
using System.Xml;
using System.Collections;
using System.Runtime.CompilerServices;

using OPCDA;
using OPCDA.NET;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.OPCUpdateChannel
{
	/// <summary>
	/// Implements the class for using OPC channels for data update of SCADA system
	/// </summary>
	public class OPCUpdateChannel : IDataUpdateChannel
	{
		public void CancelAllAsyncOperations() { }
		public System.Threading.Tasks.Task OpenAsync() { Open(); return System.Threading.Tasks.Task.FromResult(true); }
		public string DefaultName => "oPCUpdateChannel";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private HostType m_host_type;
		private OpcServer m_server;

		/// <summary>
		/// Volatile because Opened can reset it through Close while other threads read it. Only
		/// Open sets it to true, and only when the connect result counts as a success.
		/// </summary>
		private volatile bool m_connected = false;
		private Guid m_instance_guid;
		private string m_name;
		private volatile bool m_PortMonitorActive;
		private OPCOpenChannelParameters m_open_channel_parameters;
		private Hashtable m_ChannelDependentGuids;

		/// <summary>
		/// Creates the channel with default settings
		/// </summary>
		public OPCUpdateChannel()
		{
			m_connected = false;
			m_server = new OpcServer();
			m_name = "OPCChannel";
			// The empty server name means SaveToXML writes an empty OPCServer element before any
			// configuration is loaded.
			m_open_channel_parameters = new OPCOpenChannelParameters("");
			m_host_type = default(HostType);
			m_ChannelDependentGuids = new Hashtable();
			m_PortMonitorActive = false;
		}

		private event ConnectDelegate OnConnectEvent;
		/// <summary>
		/// Link for registration of connect event
		/// </summary>
		public event ConnectDelegate OnConnect { [MethodImpl(MethodImplOptions.Synchronized)] add { OnConnectEvent += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { OnConnectEvent -= value; } }

		private event DisconnectDelegate OnDisconnectEvent;
		/// <summary>
		/// Link for registration of disconnect event
		/// </summary>
		public event DisconnectDelegate OnDisconnect { [MethodImpl(MethodImplOptions.Synchronized)] add { OnDisconnectEvent += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { OnDisconnectEvent -= value; } }

		private event ErrorDelegate OnErrorEvent;
		/// <summary>
		/// Link for registration of error event
		/// </summary>
		public event ErrorDelegate OnError { [MethodImpl(MethodImplOptions.Synchronized)] add { OnErrorEvent += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { OnErrorEvent -= value; } }

		private event DataTransmittedDelegate OnDataTransmittedEvent;
		/// <summary>
		/// Link for registration of data transmit event
		/// </summary>
		public event DataTransmittedDelegate OnDataTransmitted { [MethodImpl(MethodImplOptions.Synchronized)] add { OnDataTransmittedEvent += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { OnDataTransmittedEvent -= value; } }

		static public readonly Guid ChannelGUID = new Guid( "829F8848-20B9-41aa-B3AD-2EB9E5531E49" );
		/// <summary>
		/// Returns GUID of channel type
		/// </summary>
		public Guid ChannelGuid { get { return OPCUpdateChannel.ChannelGUID; } }

		/// <summary>
		/// Returns or sets GUID of channel instance
		/// </summary>
		public Guid InstanceGUID { get { return m_instance_guid; } set { m_instance_guid = value; } }

		/// <summary>
		/// Returns the live table rather than a copy, so callers can change its contents.
		/// </summary>
		public Hashtable ChannelDependentGuids { get { return m_ChannelDependentGuids; } }

		/// <summary>
		/// OPC server object
		/// </summary>
		public OpcServer Server { get { return m_server; } }

		/// <summary>
		/// Provides settings when opening port
		/// </summary>
		public IUpdateChannelSetParameters ChannelParameters { get { return null; } set{} }

		/// <summary>
		/// Returns true if port is open
		/// </summary>
		public bool Opened
		{
			get 
			{ 
				// Reading this property has a side effect. If the connected server no longer
				// reports the running state, or the status call throws, the channel closes itself
				// and the property returns false.
				if (m_server != null)
				{
					try
					{
						if (m_connected)
						{
							SrvStatus2 status;
							m_server.GetStatus(out status);
							if(status.ServerState != OpcServerState.OPC_STATUS_RUNNING)
								Close();
						}
					}
					catch
					{
						Close();
					}
				}
				return m_connected; 
			}
		}

		/// <summary>
		/// Provides settings when opening the channel.
		/// </summary>
		public IUpdateChannelOpenParameters OpenParameters
		{
			get
			{
				return m_open_channel_parameters;
			}
			set
			{
				// Any parameters object of another type turns into null here. Open and SaveToXML
				// would then fail on the null, and Open swallows that failure and leaves the
				// connected flag unchanged.
				m_open_channel_parameters = value as OPCOpenChannelParameters;
			}
		}

		/// <summary>
		/// Clears the input of the channel
		/// </summary>
		public void ClearInput()
		{
		}

		/// <summary>
		/// Package processing module. It will be called for managing data transmission from side user's SCADA-system eg. command for resetting data on the channel.
		/// </summary>
		/// <param name="requestCode"></param>
		/// <param name="value"></param>
		public void IoControl(int requestCode, int value)
		{
		}

		/// <summary>
		/// Returns or sets channel host type.
		/// </summary>
		public HostType Host
		{
			get
			{
				return m_host_type;
			}
			set
			{
				m_host_type = value;
			}
		}

		/// <summary>
		/// The method to open the port
		/// </summary>
		public void Open()
		{
			try
			{
				// Failures from connect, both an unsuccessful result and an exception, are
				// swallowed. Callers learn the outcome only through Opened, and no connect or
				// error event is raised.
				m_connected = OPC.HRESULTS.Succeeded(m_server.Connect(m_open_channel_parameters.OPCServer));
			}
			catch
			{
			}
		}

		/// <summary>
		/// The method to close the port
		/// </summary>
		public void Close()
		{
			try
			{
				// The flag is cleared before Disconnect so the channel reads as closed even if
				// Disconnect throws, and that exception is swallowed.
				m_connected = false;
				m_server.Disconnect();
			}
			catch
			{
			}
		}
						  
		/// <summary>
		/// Returns or sets channel name
		/// </summary>
		public string Name { get { return m_name; } set { m_name = value; } }

		/// <summary>
		/// Returns a text description of the channel
		/// </summary>
		public string Description { get { return "OPC channel"; } }

		/// <summary>
		/// Configures the channel object from the XML serialized.
		/// </summary>
		/// <param name="channel_params_reader">
		/// Channel XML serialized.
		/// </param>
		public void LoadFromXML(XmlReader channel_params_reader)
		{
			string opc_server = String.Empty;

			while ( Auxiliary.ReadAndMoveToContent(channel_params_reader) )
			{
				// Empty elements are skipped, so <OPCServer/> leaves the name as String.Empty.
				if (channel_params_reader.NodeType == XmlNodeType.Element && 
					!channel_params_reader.IsEmptyElement)
				{
					switch(channel_params_reader.LocalName)
					{
						case "OPCServer":
							// If OPCServer occurs more than once, the last value wins.
							opc_server = channel_params_reader.ReadString();
							break;
					}
				}

				// Reading stops at the closing ChannelParams tag so the reader goes no further
				// than this channel's section.
				if (channel_params_reader.LocalName == "ChannelParams" && 
					channel_params_reader.NodeType == XmlNodeType.EndElement)
					break;
			}

			// Replaces the parameters even when no OPCServer element was found, which resets the
			// name to an empty string.
			m_open_channel_parameters = new OPCOpenChannelParameters(opc_server);
		}

		/// <summary>
		/// Save data to XmlWriter appropritate element.
		/// </summary>
		/// <param name="writer">Writer to add element</param>
		public void SaveToXML(XmlWriter writer)
		{
			// Writes only the element, with no ChannelParams wrapper. LoadFromXML reads the same
			// OPCServer name back.
			writer.WriteElementString("OPCServer",  m_open_channel_parameters.OPCServer);
		}
		
		public void LaunchDataTransmissionEvent(TransmittedDataDescription dataDescription)
		{
			// The event field is read twice without a local copy, so a handler removed between the
			// check and the call can leave it null.
			if (OnDataTransmittedEvent != null)
				OnDataTransmittedEvent(dataDescription);
		}
		
		public bool PortMonitorActive
		{
			get
			{
				return m_PortMonitorActive;
			}
			set
			{
				m_PortMonitorActive = value;
			}
		}

	}
}
