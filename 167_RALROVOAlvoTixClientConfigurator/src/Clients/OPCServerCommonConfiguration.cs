/*
 * Reads OPC server connection definitions from XML into a ClientConfiguration; its own common
 * settings are empty, so SaveToXML writes only an empty element and the edit-control methods do
 * nothing. For each Connection node it gathers host, port, ID and credentials, falling back to
 * defaults, and builds a ConnectionConfig plus a matching connection-specific object. It then
 * hooks that object into the connection's save event and registers both with the
 * ClientConfiguration.
 */
using System.Xml;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess.Client;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
    public class OPCServerCommonConfiguration : IClientCommonConfiguration
    {
        #region IClientCommonConfiguration Members

        public void SaveToXML(XmlWriter writer)
        {
            if (writer != null)
            {
                writer.WriteStartElement("opcServerCommonProperties", "http://dev.jalmedor.net/xml/config/client/opc");
                writer.WriteEndElement();
            }
        }

        public void LoadFromXML(ClientConfiguration clientConfiguration, XmlNode node)
        {
            // Only a Connections node whose parent is OPCServerConfiguration is processed; any
            // other node is ignored without error.
            if ((node != null) &&
                (node.LocalName == "Connections") &&
                (node.ParentNode != null) &&
                (node.ParentNode.LocalName == "OPCServerConfiguration"))
            {
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (n.LocalName == "Connection")
                    {
                        #region Connection node
                        // Defaults kept for any missing value. A missing attribute makes
                        // Attributes[...] return null, so .Value throws and the empty catch leaves
                        // the default in place.
                        string host = "localhost";
                        string id = "DefaultConnection";
                        string user = "admin";
                        string password = "rw";
                        int port = 12345;

                        try
                        {
                            host = n.Attributes["Host"].Value;
                        }
                        catch
                        {
                            //hostname could not be found
                        }

                        try
                        {
                            // An unparsable port also lands in the catch. Example: Port="abc"
                            // leaves port at 12345.
                            port = XmlConvert.ToInt32(n.Attributes["Port"].Value);
                        }
                        catch
                        {
                            //port could not be found
                        }

                        foreach (XmlNode n2 in n.ChildNodes)
                        {
                            switch (n2.LocalName)
                            {
                                // The tag name prefix becomes the ID passed to ConnectionConfig.
                                case "OPCTagNamePrefix":
                                    try
                                    {
                                        id = n2.Attributes["Value"].Value;
                                    }
                                    catch
                                    {
                                        //OPCTagNamePrefix could not be found!
                                    }
                                    break;
                                case "User":
                                    try
                                    {
                                        user = n2.Attributes["Value"].Value;
                                    }
                                    catch
                                    {
                                        //User could not be found!
                                    }
                                    break;
                                case "Password":
                                    try
                                    {
                                        password = n2.Attributes["Value"].Value;
                                    }
                                    catch
                                    {
                                        //Password could not be found!
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // ClientConfigurationProperties must already be set on
                        // clientConfiguration, because its factory supplies the
                        // connection-specific object. That object then reads its own data from the
                        // same Connection node.
                        IClientConnectionSpecificConfiguration connectionSpecific =
                            clientConfiguration.ClientConfigurationProperties.CreateConnectionSpecificConfiguration();
                        connectionSpecific.LoadFromXML(n);

                        ConnectionConfig connection = new ConnectionConfig(host, port, id);
                        connection.Credentials.User = user;
                        connection.Credentials.Password = password;
                        // The specific object's SaveToXML runs whenever the connection raises this
                        // event, so its settings are written together with the connection.
                        connection.SaveClientConnectionSpecificToXml += connectionSpecific.SaveToXML;
                        // Linking by CID lets GetClientConnectionSpecific and
                        // RemoveClientConnectionSpecific find this entry from the connection. This
                        // is why the connection is created before this assignment.
                        connectionSpecific.ConnectionID = connection.CID;

                        clientConfiguration.ClientConfig.AddConnection(connection);
                        clientConfiguration.AddClientConnectionSpecific(connectionSpecific);
                        #endregion
                    }
                }
            }
        }

        public void FillValues(Control edit_control)
        {
        }

        public void GetValues(Control edit_control)
        {
        }

        /// <summary>
        /// There are no values to check, so validation always passes and ValuesChanged always
        /// reports no change.
        /// </summary>
        public bool ValidateValues(Control edit_control, bool show_info)
        {
            return (true);
        }

        public bool ValuesChanged(Control edit_control)
        {
            return (false);
        }

        #endregion
    }
}
