/*
 * Defines the connection settings for a socket link to an AlvoTix device, and a channel that opens
 * that link, logs in, and reads and writes variables over it. The settings object starts with
 * defaults in the channel constructor. It can be replaced through OpenParameters or rebuilt by
 * LoadFromXML, and SaveToXML writes it back. Open builds the SocketClient and DeviceAccess pair,
 * connects and logs in, and on any failure it closes and nulls both. After a failure, Opened,
 * GetValues and SetValues all see no link. GetValues and SetValues never throw; they report
 * failure as null or false.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.AlvoTixChannel
{
	using System;
	using System.Xml;
	using System.Collections;
	using System.Threading;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
	using RALROVO.AlvoTix.DataAccess;
	using RALROVO.AlvoTix.DataAccess.Server;
	using RALROVO.AlvoTix.DataAccess.Client;
	using RALROVO.AlvoTix.DataAccess.RemoteAccess;

	public class AlvoTixNativeChannelParameters : IUpdateChannelOpenParameters
	{
		string m_ip_host;
		int m_port;
		string m_name;
		string m_password;
		bool m_simplified_login; // when 'true', then don't use the login algorithm/auditing system. Simply allow for a connection that has an empty user/pass name

		public string IPHost
		{
			get { return m_ip_host; }
			set { m_ip_host = value; }
		}

		public int Port
		{
			get { return m_port; }
			set { m_port = value; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public string Password
		{
			get { return m_password; }
			set { m_password = value; }
		}

		public bool SimplifiedLogin
		{
			get { return m_simplified_login; }
			set { m_simplified_login = value; }
		}

		/// <summary>
		/// Stores each value exactly as given, with no checks, so null or empty strings are kept as
		/// they are.
		/// </summary>
		public AlvoTixNativeChannelParameters(string ip_or_host, int port, string name, string password, bool simplified_login)
		{
			m_ip_host = ip_or_host;
			m_port = port;
			m_name = name;
			m_password = password;
			m_simplified_login = simplified_login;
		}
	};

	public partial class AlvoTixNativeChannel : IDataUpdateChannel
	{
		HostType m_host_type;

		LoginResult m_login_result;
		SocketClient m_socket_client;
		DeviceAccess m_device_access;

		Guid m_instance_guid;
		string m_name;

		/// <summary>
		/// Volatile, so a value set on one thread is seen by reads on other threads; the channel
		/// itself only stores and returns it.
		/// </summary>
		volatile bool m_PortMonitorActive;

		// channel parameters. Please define,declare and use such variables outside Opened/Closed scope, not inside their events
		AlvoTixNativeChannelParameters m_open_channel_parameters;

		// this variable will be used on a case-by-case basis
		Hashtable m_ChannelDependentGuids;
		/// <summary>
		/// Возвращает HashTable (список) зависимых для данного входа переменных
		/// </summary>
		public Hashtable ChannelDependentGuids { get { return m_ChannelDependentGuids; } }

		/// <summary>
		/// The same identifier is returned for every instance and marks the channel type, while
		/// InstanceGUID tells instances apart.
		/// </summary>
		public static readonly Guid ChannelGUID =
			new Guid("{BE810838-29BE-448d-A15B-F972A5D1E561}");

		public Guid ChannelGuid { get { return ChannelGUID; } }

		public Guid InstanceGUID { get { return m_instance_guid; } set { m_instance_guid = value; } }

		// output variables
		public IUpdateChannelSetParameters ChannelParameters { get { return null; } set { } }

		event ConnectDelegate m_OnConnect;
		public event ConnectDelegate OnConnect
		{
			add { m_OnConnect += value; }
			remove { m_OnConnect -= value; }
		}

		event DisconnectDelegate m_OnDisconnect;
		public event DisconnectDelegate OnDisconnect
		{
			add { m_OnDisconnect += value; }
			remove { m_OnDisconnect -= value; }
		}

		event ErrorDelegate m_OnError;
		public event ErrorDelegate OnError
		{
			add { m_OnError += value; }
			remove { m_OnError -= value; }
		}

		event DataTransmittedDelegate m_OnDataTransmitted;
		public event DataTransmittedDelegate OnDataTransmitted
		{
			add { m_OnDataTransmitted += value; }
			remove { m_OnDataTransmitted -= value; }
		}

		#region IUpdateChannel Members

		/// <summary>
		/// The defaults are localhost, port 12345, an empty name and password, and the normal login
		/// algorithm, with the host state starting as closed.
		/// </summary>
		public AlvoTixNativeChannel()
		{
			m_name = "AlvoTixNativeChannel";
			m_open_channel_parameters = new AlvoTixNativeChannelParameters
			(
				"localhost",
				12345,
				"",
				"",
				false
			);
			m_host_type = HostType.host_Closed;
			m_ChannelDependentGuids = new Hashtable();
			m_PortMonitorActive = false;
		}

		/// <summary>
		/// True only while a client object exists and reports a connection; after a failed Open or
		/// a Close the client is null, so this is false.
		/// </summary>
		public bool Opened { get { return (m_socket_client != null && m_socket_client.Connected); } }

		// input variables
		public IUpdateChannelOpenParameters OpenParameters
		{
			get { return m_open_channel_parameters; }
			set
			{
				// The as cast turns any other parameter type into null; Open then fails inside its
				// try and falls through to teardown.
				m_open_channel_parameters = value as AlvoTixNativeChannelParameters;
			}
		}

		#endregion

		#region IBasicChannel Members

		public void ClearInput()
		{
		}

		/// <summary>
		/// Функция позволяет управлять коммуникационным портом
		/// </summary>
		/// <param name="requestCode">Код запроса</param>
		/// <param name="value">Параметр запроса</param>
		public void IoControl(int requestCode, int value)
		{
			// do nothing ...
		}

		// NOTE: not really obligatory ...
		public HostType Host
		{
			get { return m_host_type; }
			set { m_host_type = value; }
		}

		public void Open()
		{
			try
			{
				// The client and device access are created together and reused by later Open calls
				// until a failure or Close nulls them.
				if (m_socket_client == null)
				{
					m_socket_client = new SocketClient(m_open_channel_parameters.IPHost, m_open_channel_parameters.Port);
					m_device_access = new DeviceAccess(m_socket_client);
				}

				if (!m_socket_client.Connected)
					m_socket_client.Connect(false);

				if (m_socket_client.Connected)
				{
					// SimplifiedLogin picks NoChangeNoAudit, which allows the empty user and
					// password; otherwise the Normal algorithm is used.
					m_login_result = m_device_access.AlvoTixDeviceConfiguration.Login
						(
						m_open_channel_parameters.SimplifiedLogin ? LoginAlgorithm.NoChangeNoAudit : LoginAlgorithm.Normal,
						m_open_channel_parameters.Name,
						m_open_channel_parameters.Password
						);

					// Only a non-null, successful login leaves the link open. No connection, a
					// failed or null result, and any exception all reach the teardown below.
					if (m_login_result != null && m_login_result.Success)
						return;
				}
			}
			catch
			{
			}

			// This Close sits outside the try, so an exception from it reaches the caller and
			// skips the wait and the nulling.
			if (m_socket_client != null)
				m_socket_client.Close();

			// let's wait for a second, in case the other connectin holder hasn't yet released the socket
			Thread.Sleep(1000);

			m_socket_client = null;
			m_device_access = null;
		}

		/// <summary>
		/// Errors from the socket are swallowed, and both fields are always nulled, so calling
		/// Close twice or before Open only clears them.
		/// </summary>
		public void Close()
		{
			try
			{
				if (m_socket_client != null)
					m_socket_client.Close();
			}
			catch
			{
			}

			m_socket_client = null;
			m_device_access = null;
		}

		public string Name { get { return m_name; } set { m_name = value; } }

		public string Description { get { return "AlvoTix native channel"; } }

		/// <summary>
		/// Missing or empty elements keep the local defaults, and unknown elements are ignored. A
		/// missing IPHost gives an empty string rather than the constructor's localhost. For
		/// example, &lt;Port&gt;abc&lt;/Port&gt; fails to parse, so port stays 12345.
		/// </summary>
		public void LoadFromXML(XmlReader channel_params_reader)
		{
			string ip_host = string.Empty;
			int port = 12345;
			string name = string.Empty;
			string password = string.Empty;
			bool simplified_login = false;

			while (Auxiliary.ReadAndMoveToContent(channel_params_reader))
			{
				if (channel_params_reader.NodeType == XmlNodeType.Element && !channel_params_reader.IsEmptyElement)
				{
					switch (channel_params_reader.LocalName)
					{
						case "IPHost":
							{
								ip_host = channel_params_reader.ReadString();
								break;
							}
						case "Port":
							{
								try
								{
									port = XmlConvert.ToInt32(channel_params_reader.ReadString());
								}
								catch { }
								break;
							}
						case "Name":
							{
								name = channel_params_reader.ReadString();
								break;
							}
						case "Password":
							{
								password = channel_params_reader.ReadString();
								break;
							}
						case "SimplifiedLogin":
							{
								try
								{
									simplified_login = XmlConvert.ToBoolean(channel_params_reader.ReadString());
								}
								catch { }
								break;
							}
					}
				}

				// Stops at the closing ChannelParams tag; otherwise the loop runs until the reader
				// has nothing more to read.
				if (channel_params_reader.LocalName == "ChannelParams" && channel_params_reader.NodeType == XmlNodeType.EndElement)
					break;
			}

			// The whole settings object is replaced, even when no element was read.
			m_open_channel_parameters = new AlvoTixNativeChannelParameters(ip_host, port, name, password, simplified_login);
		}

		public void SaveToXML(XmlWriter writer)
		{
			writer.WriteElementString("IPHost", m_open_channel_parameters.IPHost);
			writer.WriteElementString("Port", XmlConvert.ToString(m_open_channel_parameters.Port));
			writer.WriteElementString("Name", m_open_channel_parameters.Name);
			writer.WriteElementString("Password", m_open_channel_parameters.Password);

			// SimplifiedLogin is written only when true; LoadFromXML falls back to false when the
			// element is absent, so a save and reload keeps the value.
			if (m_open_channel_parameters.SimplifiedLogin) // by default 'false'
				writer.WriteElementString("SimplifiedLogin", XmlConvert.ToString(true));
		}

		public Boolean PortMonitorActive
		{
			get { return m_PortMonitorActive; }
			set { m_PortMonitorActive = value; }
		}


		/// <summary>
		/// Returns null both when there is no connection and when the read throws, so callers
		/// cannot tell the two cases apart.
		/// </summary>
		public VariableImageList GetValues(Guid[] variables_to_read)
		{

			try
			{
				if (m_socket_client != null && m_socket_client.Connected && m_device_access != null)
					return m_device_access.AlvoTixDataStorage.GetVariablesByGUIDs(variables_to_read);
			}
			catch
			{
			}

			return null;
		}

		public Boolean SetValues(VariableImageList variables_to_set)
		{
			try
			{
				if (m_socket_client != null && m_socket_client.Connected && m_device_access != null)
				{
					// Passes the version reported by the connected socket; true means only that
					// the call returned without an exception.
					m_device_access.AlvoTixDataStorage.SetVariables(variables_to_set, m_socket_client.ConnectedVersion);
					return true;
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Runs the handlers synchronously on the caller's thread, and does nothing when there are
		/// no subscribers.
		/// </summary>
		public void LaunchDataTransmissionEvent(TransmittedDataDescription dataDescription)
		{
			if (m_OnDataTransmitted != null)
				m_OnDataTransmitted(dataDescription);
		}

		#endregion
	}
}
