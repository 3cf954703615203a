using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Collections;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Variables
{
    /// <summary>
    /// Provider of variables (from remote plc).
    /// </summary>
    public class RemoteVariablesProvider : IVariablesProvider
    {
        #region MEMBERS
        /// <summary>
        /// Localhost connection.
        /// </summary>
        public static readonly RemoteVariablesProvider m_localHost = new RemoteVariablesProvider("DefaultConnection", "127.0.0.1", 12345, "admin", "rw");
        /// <summary>
        /// Last used connection.
        /// </summary>
        public static RemoteVariablesProvider LastUsedConnection = new RemoteVariablesProvider("DefaultConnection", "127.0.0.1", 12345, "admin", "rw");
        #endregion
        #region HIDING
        private string m_address;
        /// <summary>
        /// Drives two choices in Retrieve: the platform limits set on the socket and the login
        /// algorithm. It is false unless set, and VirtualClone does not copy it.
        /// </summary>
        private bool m_mini_plc_login;
        /// <summary>
        /// Exposed as ConnectionString. It is stamped on every descriptor Retrieve builds, and the
        /// connections container uses it as the unique key for lookups.
        /// </summary>
        private string m_connectionName;
        private string m_userName;
        private string m_password;
        private int m_port;
        /// <summary>
        /// Which variable set Retrieve lists first. Alarms are listed separately and only used to
        /// classify those entries.
        /// </summary>
        private VariableSelection m_selection;
        #endregion
        #region PROPERTIES
        /// <summary>
        /// Localhost connection.
        /// </summary>
        public static RemoteVariablesProvider LocalHost
        {
            // Each access builds a new copy, so two reads never return the same object.
            get { return m_localHost.VirtualClone(); }
        }

        /// <summary>
        /// Gets the connection type.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public VariablesProviderTypeEnum VariablesConnectionType
        {
            get { return VariablesProviderTypeEnum.Remote; }
        }

        /// <summary>
        /// Gets or sets the adress.
        /// </summary>
        [System.ComponentModel.Category("Connection Settings")]
        public string Address
        {
            // Calls ToString on the field, so a null address makes this getter throw.
            get { return m_address.ToString(); }
            set { m_address = value; }
        }

        /// <summary>
        /// Gets or sets connection string.
        /// </summary>
        [System.ComponentModel.Browsable( false) ]
        public string ConnectionString
        {
            get { return m_connectionName; }
            set { this.m_connectionName = value; }
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        [System.ComponentModel.Category("User Settings")]
        public string UserName
        {
            get
            {
                return m_userName;
            }
            set
            {
                m_userName = value;
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        [System.ComponentModel.PasswordPropertyText(true)]
        [System.ComponentModel.Category("User Settings")]
        public string Password
        {
            get
            {
                return m_password;
            }
            set
            {
                m_password = value;
            }
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        [System.ComponentModel.Category("Connection Settings")]
        public int Port
        {
            get
            {
                return m_port;
            }
            set
            {
                m_port = value;
            }
        }

        /// <summary>
        /// When true, Retrieve limits the connected platform before connecting and logs in with the
        /// MiniPLC algorithm instead of the PC one. The value is persisted as the miniPlcConnection
        /// element.
        /// </summary>
        [System.ComponentModel.DisplayName("Connection to MiniPLC"), System.ComponentModel.Category("Connection Settings")]
        public bool MiniPLCLogin
        {
            get { return m_mini_plc_login; }
            set { m_mini_plc_login = value; }
        }

        /// <summary>
        /// Provides the possibility to select the values which will be retrieved
        /// (all values, only monitored values, only static values.
        /// </summary>
        [System.ComponentModel.Category("User Settings")]
        [System.ComponentModel.DisplayName("Variables Selection")]
        [System.ComponentModel.Description("Variables selection, you want to retrieve. Alarms are always retrieved.")]
        public VariableSelection Selection
        {
            get { return m_selection; }
            set { m_selection = value; }
        }
        #endregion
        #region CTOR
        /// <summary>
        /// Initializes variables provider on the specified connection.
        /// </summary>
        /// <param name="connectionName">Connection name.</param>
        /// <param name="address">Connection address.</param>
        /// <param name="port">Connection port.</param>
        /// <param name="userName">User's name.</param>
        /// <param name="password">User's password.</param>
        public RemoteVariablesProvider(string connectionName,
            string address, int port, string userName, string password)
        {
            this.m_connectionName = connectionName;
            this.m_address = address;
            this.m_port = port;
            this.m_userName = userName;
            this.m_password = password;
            // New instances start with monitored variables selected and MiniPLCLogin false.
            // VirtualClone relies on this constructor, so a clone also gets these values instead
            // of the source's.
            this.m_selection = VariableSelection.ReadMonitoredVariables;
        }
        #endregion

        #region SAVE & LOAD
        /// <summary>
        /// Saves this variables provider into XML.
        /// </summary>
        /// <param name="xmlWriter">XmlWriter to save this provider into.</param>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            // Writes a single providerSettings element whose providerType attribute is always
            // "Remote", with one child per setting. The child names, including the "ipAdress"
            // spelling, must stay identical to the cases in LoadFromXML or those values are
            // silently skipped on reload.
            xmlWriter.WriteStartElement("providerSettings");
            xmlWriter.WriteAttributeString("providerType", this.VariablesConnectionType.ToString());
            xmlWriter.WriteStartElement("connectionName");
            xmlWriter.WriteString(m_connectionName);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("ipAdress");
            xmlWriter.WriteString(m_address);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("port");
            // XmlConvert gives culture-independent text, which is what XmlConvert.ToInt32 and
            // ToBoolean expect on load.
            xmlWriter.WriteString(XmlConvert.ToString(this.m_port));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("userName");
            xmlWriter.WriteString(this.m_userName);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("password");
            xmlWriter.WriteString(this.m_password);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("variablesSelect");
            xmlWriter.WriteString(this.Selection.ToString());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("miniPlcConnection");
            xmlWriter.WriteString(XmlConvert.ToString(this.m_mini_plc_login));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Loads variables provider from XML.
        /// </summary>
        /// <param name="node">The xml node to load the provider from.</param>
        /// <returns>Loaded provider.</returns>
        public static RemoteVariablesProvider LoadFromXML(XmlNode node)
        {
            RemoteVariablesProvider connSettings =
                RemoteVariablesProvider.GetDefaultInstance();
            foreach (XmlNode xmlConnectionSettings in node.ChildNodes)
            {
                // Child elements with other names are ignored. A malformed port or boolean makes
                // XmlConvert throw, and that exception leaves this method.
                switch (xmlConnectionSettings.Name)
                {
                    case "connectionName":
                        connSettings.m_connectionName = xmlConnectionSettings.InnerText;
                        break;
                    case "ipAdress":
                        connSettings.m_address = xmlConnectionSettings.InnerText;
                        break;
                    case "port":
                        connSettings.m_port = XmlConvert.ToInt32(xmlConnectionSettings.InnerText);
                        break;
                    case "userName":
                        connSettings.m_userName = xmlConnectionSettings.InnerText;
                        break;
                    case "password":
                        connSettings.m_password = xmlConnectionSettings.InnerText;
                        break;
                    case "variablesSelect":
                        // The stored text is the enum name written by SaveToXML through
                        // Selection.ToString().
                        connSettings.m_selection =
                            (VariableSelection)
                            RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.EnumParse(
                            typeof(VariableSelection),
                                xmlConnectionSettings.InnerText);
                        break;
                    case "miniPlcConnection":
                        connSettings.m_mini_plc_login = XmlConvert.ToBoolean(xmlConnectionSettings.InnerText);
                        break;
                }
            }
            return connSettings;
        }
        #endregion
        #region STATIC HELPERS
        /// <summary>
        /// Gets default variables provider.
        /// </summary>
        /// <returns>Default variables provider.</returns>
        public static RemoteVariablesProvider GetDefaultInstance()
        {
            // Identical to the LocalHost property: a fresh copy of the localhost template.
            return m_localHost.VirtualClone();
        }

        /// <summary>
        /// Clone itself.
        /// </summary>
        /// <returns>Clone of itself.</returns>
        public RemoteVariablesProvider VirtualClone()
        {
            // Copies name, address, port, user and password only. Selection and MiniPLCLogin fall
            // back to the constructor defaults, ReadMonitoredVariables and false.
            return new RemoteVariablesProvider(
                m_connectionName, m_address, m_port, m_userName, m_password);
        }
        #endregion

        /// <summary>
        /// Retrieves the variables together with their current values.
        /// </summary>
        /// <returns>List of retrieved variables.</returns>        
        public List<VariableDescriptor> Retrieve()
        {
            // Stays empty when the socket does not report Connected after Connect, so an empty
            // list can mean either "not connected" or "no variables".
            List<VariableDescriptor> result = new List<VariableDescriptor>();

            try
            {
                // Creation happens inside the outer try, so failures here also end in the message
                // box and a null return.
                SocketClient socketClient = new SocketClient(this.Address, this.Port);
                DeviceAccess deviceAccess = new DeviceAccess(socketClient);

                // The platform limits are assigned before Connect is called and only for MiniPLC
                // connections.
                if (this.MiniPLCLogin)
                    socketClient.ConnectedPlatform = new RALROVO.AlvoTix.DataAccess.Client.GeneralLimitationPlatform(true, 50, 50);

                try
                {
                    // When Connected is false, the whole read block is skipped, and the finally
                    // still closes the socket.
                    socketClient.Connect(true);
                    if (socketClient.Connected)
                    {
                        // Login runs before any listing call and uses the same credentials the
                        // properties expose.
                        deviceAccess.AlvoTixDeviceConfiguration.Login(
                            this.MiniPLCLogin ? LoginAlgorithm.MiniPLCAlgorithm : LoginAlgorithm.PCAlgorithm,
                            this.UserName, this.Password);

                        // The result is built only from this first list.
                        VariableDescriptionList descriptors = deviceAccess.AlvoTixDataStorage.ListAvailableVariables(this.m_selection);
                        // This list only decides which entries of the first list are typed as
                        // Alarm. Alarms that are missing from the first list do not reach the
                        // result.
                        VariableDescriptionList descriptors2 = deviceAccess.AlvoTixDataStorage.ListAvailableVariables(VariableSelection.ReadAlarms);

                        // gets all values
                        Guid[] guids = new Guid[descriptors.Count];
                        // The bounds check keeps the write inside guids even if enumeration yields
                        // more items than Count reported. Any surplus GUIDs are dropped.
                        int i = 0;
                        foreach (VariableDescription desc in descriptors)
                            if (i >= 0 && i < guids.Length)
                                guids[i++] = desc.GUID;
                        // All values are fetched in one round trip for the GUIDs collected above.
                        VariableImageList images = deviceAccess.AlvoTixDataStorage.GetVariablesByGUIDs(guids);

                        // builds image hash table - for easier retrieval of values
                        Hashtable imageHash = new Hashtable(descriptors.Count);
                        // Hashtable.Add throws on a duplicate GUID. That would surface as the
                        // error message box and a null result.
                        foreach (VariableImage img in images)
                            imageHash.Add(img.GUID, img.Value);

                        List<VariableDescription> alarmVariableDescriptors = new List<VariableDescription>();

                        foreach (VariableDescription vd in descriptors2)
                            alarmVariableDescriptors.Add(vd);


                        if (descriptors != null)
                        {
                            // fills results list
                            foreach (VariableDescription desc in descriptors)
                            {
                                // Linear search per variable, so cost grows with (selected count ×
                                // alarm count).
                                bool isAlarmType = alarmVariableDescriptors.Exists(delegate(VariableDescription vd) { return vd.GUID == desc.GUID; });
                                VariableDescriptor.AlvoTixVariableType type =
                                     isAlarmType
                                     ? VariableDescriptor.AlvoTixVariableType.Alarm
                                     : VariableDescriptor.VariableTypeToAlvoTixVariableType(desc.VariableType);

                                // The name joins prefix and name with a dot, for example prefix
                                // "Tank1" and name "Level" give "Tank1.Level". The Hashtable
                                // indexer yields null when no value came back for that GUID.
                                result.Add(new VariableDescriptor(m_connectionName,
                                    desc.NamePrefix + '.' + desc.Name, desc.GUID, imageHash[desc.GUID], type));
                            }
                        }
                    }
                }
                finally
                {
                    // Runs whether the login or any read throws, before control reaches the outer
                    // catch.
                    socketClient.Close();
                }
            }
            catch
            {
                // Swallows every exception after showing a modal error. Callers therefore have to
                // handle null as well as an empty list.
                MessageBox.Show("Variables could not be retrieved.", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
           return result;
        }
        
    }
}
