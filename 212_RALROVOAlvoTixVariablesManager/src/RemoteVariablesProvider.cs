/*
 * Fetches variable descriptors from a device over a socket connection and persists its own
 * connection settings as XML. The properties carry System.ComponentModel attributes so a property
 * grid can group, hide or mask them. Retrieve connects, logs in, lists the variables for Selection
 * plus the alarm list, reads current values by GUID and merges the three into VariableDescriptor
 * objects. SaveToXML and LoadFromXML are a matched pair keyed by element names. Default instances
 * are copies of the static m_localHost, so editing one leaves the shared template unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Windows.Forms;

using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.VariablesManager
{
    public class RemoteVariablesProvider : IVariablesProvider
    {
        private IPAddress m_address;
        private bool m_mini_plc_login;
        private string m_connectionName;
        private string m_userName;
        private string m_password;
        private int m_port;
        private VariableSelection m_selection;

        /// <summary>
        /// Template that GetDefaultInstance and LocalHost copy. It is meant to be read, not handed
        /// out directly.
        /// </summary>
        public static readonly RemoteVariablesProvider m_localHost =
            new RemoteVariablesProvider("DefaultConnection", IPAddress.Parse("127.0.0.1"), 12345, "admin", "rw");

        public static RemoteVariablesProvider LocalHost
        {
            // Returns a new copy on every access, so changes to the result leave m_localHost
            // untouched.
            get { return m_localHost.VirtualClone(); }
        }

        public static RemoteVariablesProvider LastUsedConnection = new RemoteVariablesProvider("DefaultConnection", IPAddress.Parse("127.0.0.1"), 12345, "admin", "rw");

        #region IVariablesProvider Members
        /// <summary>
        /// Browsable(false) hides the member from a property grid. Category groups the visible
        /// settings under the headings shown.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public VariablesProviderTypeEnum VariablesConnectionType
        {
            get { return VariablesProviderTypeEnum.Remote; }
        }

        [System.ComponentModel.Category("Connection Settings")]
        public string Address
        {
            get { return m_address.ToString(); }
            // IPAddress.Parse accepts only numeric addresses and throws FormatException for
            // anything else, including host names.
            set { m_address = IPAddress.Parse(value); }
        }

        [System.ComponentModel.Browsable(false)]
        public string ConnectionString
        {
            get { return m_connectionName; }
            set { m_connectionName = value; }
        }

        [System.ComponentModel.Category("User Settings")]
        public string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }

        [System.ComponentModel.Category("User Settings")]
        [System.ComponentModel.PasswordPropertyText(true)]
        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        [System.ComponentModel.Category("Connection Settings")]
        public int Port
        {
            get { return m_port; }
            set { m_port = value; }
        }

        [System.ComponentModel.Category("Connection Settings")]
        [System.ComponentModel.DisplayName("Connection to MiniPLC")]
        public bool MiniPLCLogin
        {
            get { return m_mini_plc_login; }
            set { m_mini_plc_login = value; }
        }

        [System.ComponentModel.Category("User Settings")]
        [System.ComponentModel.Description("Variables selection, you want to retrieve. Alarms are always retrieved.")]
        [System.ComponentModel.DisplayName("Variables Selection")]
        public VariableSelection Selection
        {
            get { return m_selection; }
            set { m_selection = value; }
        }

        #endregion

        public RemoteVariablesProvider(string connectionName, IPAddress address, int port, string userName, string password)
        {
            m_connectionName = connectionName;
            m_address = address;
            m_port = port;
            m_userName = userName;
            m_password = password;
            // Every new instance starts with Selection set to All and MiniPLCLogin false.
            m_selection = VariableSelection.All;
        }

        /// <summary>
        /// Writes one "providerSettings" element tagged with the provider type. The child element
        /// names, including the "ipAdress" spelling, must stay identical to the cases in
        /// LoadFromXML or saved settings stop loading.
        /// </summary>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("providerSettings");
            xmlWriter.WriteAttributeString("providerType", this.VariablesConnectionType.ToString());

            xmlWriter.WriteStartElement("connectionName");
            xmlWriter.WriteString(m_connectionName);
            xmlWriter.WriteEndElement();

            // The address is stored in IPAddress.ToString form so that IPAddress.Parse in
            // LoadFromXML can read it back.
            xmlWriter.WriteStartElement("ipAdress");
            xmlWriter.WriteString(m_address.ToString());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("port");
            xmlWriter.WriteString(XmlConvert.ToString(m_port));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("userName");
            xmlWriter.WriteString(m_userName);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("password");
            xmlWriter.WriteString(m_password);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("variablesSelect");
            xmlWriter.WriteString(m_selection.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("miniPlcConnection");
            xmlWriter.WriteString(XmlConvert.ToString(m_mini_plc_login));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Starts from a localhost default, so any element missing from the node keeps its default
        /// value and unknown elements are ignored. A malformed address, port or boolean throws from
        /// the Parse or XmlConvert call.
        /// </summary>
        public static RemoteVariablesProvider LoadFromXML(XmlNode node)
        {
            RemoteVariablesProvider rvp = GetDefaultInstance();

            foreach (XmlNode subNode in node.ChildNodes)
            {
                switch (subNode.Name)
                {
                    case "connectionName":
                        rvp.m_connectionName = subNode.InnerText;
                        break;
                    case "ipAdress":
                        rvp.m_address = IPAddress.Parse(subNode.InnerText);
                        break;
                    case "port":
                        rvp.m_port = XmlConvert.ToInt32(subNode.InnerText);
                        break;
                    case "userName":
                        rvp.m_userName = subNode.InnerText;
                        break;
                    case "password":
                        rvp.m_password = subNode.InnerText;
                        break;
                    case "variablesSelect":
                        // The stored text is the enum name written by m_selection.ToString() in
                        // SaveToXML.
                        rvp.m_selection = (VariableSelection)Auxiliary.EnumParse(typeof(VariableSelection), subNode.InnerText);
                        break;
                    case "miniPlcConnection":
                        rvp.m_mini_plc_login = XmlConvert.ToBoolean(subNode.InnerText);
                        break;
                }
            }
            return rvp;
        }

        public static RemoteVariablesProvider GetDefaultInstance()
        {
            return m_localHost.VirtualClone();
        }

        public RemoteVariablesProvider VirtualClone()
        {
            return new RemoteVariablesProvider(this.m_connectionName, this.m_address, this.m_port, this.m_userName, this.m_password);
        }

        /// <summary>
        /// Returns null when any step throws, after showing a message. Returns an empty list when
        /// the socket does not report Connected. Otherwise returns one descriptor per variable in
        /// Selection.
        /// </summary>
        public List<VariableDescriptor> Retrieve()
        {
            List<VariableDescriptor> returnList = new List<VariableDescriptor>();

            try
            {
                SocketClient sc = new SocketClient(this.Address, this.Port);

                DeviceAccess m_deviceAccess = new DeviceAccess(sc);

                if (this.MiniPLCLogin)
                {
                    // The MiniPLCLogin setting affects both the client platform set here and the
                    // login algorithm chosen below, so the two stay in step.
                    sc.ConnectedPlatform = new GeneralLimitationPlatform(true, 50, 50);
                }

                try
                {
                    // The finally block closes the socket on every path once construction has
                    // succeeded, including a failed login.
                    sc.Connect(true);
                    if (sc.Connected)
                    {
                        m_deviceAccess.AlvoTixDeviceConfiguration.Login((this.MiniPLCLogin ? LoginAlgorithm.MiniPLC : LoginAlgorithm.FullPLC),
                            this.UserName, this.Password);

                        VariableDescriptionList variables = m_deviceAccess.AlvoTixDataStorage.ListAvailableVariables(m_selection);
                        // Alarms are listed separately because the flag on each descriptor is
                        // decided by GUID membership in this list, not by the main selection.
                        VariableDescriptionList alarmVariables = m_deviceAccess.AlvoTixDataStorage.ListAvailableVariables(VariableSelection.Alarms);

                        Guid[] variableGuids = new Guid[variables.Count];

                        int i = 0;
                        foreach (VariableDescription desc in variables)
                        {
                            if (i >= 0 && i < variableGuids.Length)
                            {
                                variableGuids[i++] = desc.GUID;
                            }
                        }

                        // Values are fetched in one request for all listed GUIDs. Hashtable.Add
                        // throws if the reply holds a GUID twice, which ends in the null return.
                        VariableImageList images = m_deviceAccess.AlvoTixDataStorage.GetVariablesByGUIDs(variableGuids);
                        Hashtable hashVariableValues = new Hashtable(variables.Count);

                        foreach (VariableImage image in images)
                        {
                            hashVariableValues.Add(image.GUID, image.Value);
                        }

                        List<VariableDescription> alarms = new List<VariableDescription>();

                        foreach (VariableDescription desc in alarmVariables)
                        {
                            alarms.Add(desc);
                        }

                        if (variables != null)
                            foreach (VariableDescription desc in variables)
                            {
                                // For example, a variable whose GUID also appears in the alarm
                                // list is marked as an alarm even when Selection excludes alarms.
                                bool isAlarm = alarms.Exists(vd => vd.GUID == desc.GUID);

                                // The display name joins prefix and name with a dot, e.g. prefix
                                // "Tank" and name "Level" give "Tank.Level". The Hashtable indexer
                                // yields null for a GUID with no value.
                                VariableDescriptor rcVarDesc = new VariableDescriptor(m_connectionName, (desc.NamePrefix + "." + desc.Name), desc.GUID, hashVariableValues[desc.GUID], isAlarm);
                                // Only BOOL, DINT and REAL are mapped to .NET type names. For any
                                // other VariableType, Type stays null.
                                switch (desc.VariableType)
                                {
                                    case VariableType.BOOL:
                                        rcVarDesc.Type = "System.Boolean";
                                        break;
                                    case VariableType.DINT:
                                        rcVarDesc.Type = "System.Int64";
                                        break;
                                    case VariableType.REAL:
                                        rcVarDesc.Type = "System.Double";
                                        break;
                                }

                                returnList.Add(rcVarDesc);
                            }
                    }
                }
                finally
                {
                    sc.Close();
                }
            }
            catch
            {
                MessageBox.Show("Variables could not be retrieved.", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            return returnList;
        }
    }
}
