/*
 * Holds the web server's common settings and moves them between XML and the
 * WebServerCommonProperties edit control. The settings are port, secure flag, key file and
 * password, login name and password, PIN, and a timeout in seconds. SaveToXML writes two sibling
 * elements, serverStartup and login, and LoadFromXML takes one of them per call, choosing by the
 * node's local name. FillValues copies fields into the control, GetValues copies them back, and
 * ValuesChanged compares the two. The timeout passes through a date picker as an offset from a
 * fixed reference date.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
    public class WebServerCommonConfiguration : IClientCommonConfiguration
    {
        /// <summary>
        /// Starting defaults; the loaders also fall back to port 8080 and timeout 600 seconds when
        /// a value fails to parse.
        /// </summary>
        private int m_port = 8080;

        private string m_key_file = "";
        private string m_key_password = "";
        private bool m_secure = false;

        /// <summary>
        /// Credentials for the single user entry under webServerAccess, plus the PIN and timeout
        /// for general write access.
        /// </summary>
        private string m_user_name = "";
        private string m_password = "";
        private string m_pin = "";
        private int m_timeout = 600;

        #region IClientCommonConfiguration Members

        /// <summary>
        /// A null writer writes nothing. Otherwise it writes serverStartup, then login, in the
        /// client namespace. Login nests webServerAccess/users/user (name, password) and
        /// generalApplicationWriteAccess (pin, timeout), which is the shape LoadLoginInformation
        /// walks.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (writer != null)
            {
                writer.WriteStartElement("serverStartup", "http://dev.jalmedor.net/xml/config/client/ws");
                // XmlConvert produces culture-independent text, for example true becomes "true",
                // which XmlConvert parses back on load.
                writer.WriteElementString("webServerPort", XmlConvert.ToString(m_port));
                writer.WriteElementString("secure", XmlConvert.ToString(m_secure));
                writer.WriteElementString("keyFile", m_key_file);
                writer.WriteElementString("keyPassword", m_key_password);
                writer.WriteEndElement();

                writer.WriteStartElement("login", "http://dev.jalmedor.net/xml/config/client/ws");
                writer.WriteStartElement("webServerAccess");
                writer.WriteStartElement("users");
                writer.WriteStartElement("user");
                writer.WriteStartElement("name");
                writer.WriteString(m_user_name);
                writer.WriteEndElement();
                writer.WriteStartElement("password");
                writer.WriteString(m_password);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement("generalApplicationWriteAccess");
                writer.WriteStartElement("pin");
                writer.WriteString(m_pin);
                writer.WriteEndElement();
                writer.WriteStartElement("timeout");
                writer.WriteString(XmlConvert.ToString(m_timeout));
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Walks webServerAccess, users and user to read name and password, and
        /// generalApplicationWriteAccess to read pin and timeout; unknown elements are skipped. If
        /// there are several user elements, the values from the last one read are kept.
        /// </summary>
        private void LoadLoginInformation(XmlNode node)
        {
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "webServerAccess":
                        foreach (XmlNode n2 in n.ChildNodes)
                        {
                            if (n2.LocalName == "users")
                            {
                                foreach (XmlNode n3 in n2.ChildNodes)
                                {
                                    if (n3.LocalName == "user")
                                    {
                                        foreach (XmlNode n4 in n3.ChildNodes)
                                        {
                                            switch (n4.LocalName)
                                            {
                                                case "name":
                                                    try
                                                    {
                                                        m_user_name = n4.InnerText;
                                                    }
                                                    catch
                                                    {
                                                        m_user_name = "";
                                                    }
                                                    break;
                                                case "password":
                                                    try
                                                    {
                                                        m_password = n4.InnerText;
                                                    }
                                                    catch
                                                    {
                                                        m_password = "";
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case "generalApplicationWriteAccess":
                        foreach (XmlNode n2 in n.ChildNodes)
                        {
                            switch (n2.LocalName)
                            {
                                case "pin":
                                    try
                                    {
                                        m_pin = n2.InnerText;
                                    }
                                    catch
                                    {
                                        m_pin = "1234";
                                    }
                                    break;
                                case "timeout":
                                    try
                                    {
                                        // A non-numeric or out-of-range timeout falls back to 600
                                        // seconds; for example "ten" gives 600.
                                        m_timeout = XmlConvert.ToInt32(n2.InnerText);
                                    }
                                    catch
                                    {
                                        m_timeout = 600;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reads port, secure, keyFile and keyPassword. Port and secure fall back to 8080 and false
        /// when their text does not parse, while the key values are taken as they are.
        /// </summary>
        private void LoadServerStartupInformation(XmlNode node)
        {
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "webServerPort":
                        try
                        {
                            m_port = XmlConvert.ToInt32(n.InnerText);
                        }
                        catch
                        {
                            m_port = 8080;
                        }
                        break;
                    case "secure":
                        try
                        {
                            // XmlConvert.ToBoolean accepts only true, false, 1 or 0, allowing
                            // surrounding whitespace; anything else, such as "yes", gives false.
                            m_secure = XmlConvert.ToBoolean(n.InnerText);
                        }
                        catch
                        {
                            m_secure = false;
                        }
                        break;
                    case "keyFile":
                        m_key_file = n.InnerText;
                        break;
                    case "keyPassword":
                        m_key_password = n.InnerText;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Handles one element per call, login or serverStartup, chosen by local name. Any other
        /// node, or null, changes nothing.
        /// </summary>
        public void LoadFromXML(ClientConfiguration clientConfiguration, XmlNode node)
        {
            if (node != null)
            {
                if (node.LocalName == "login")
                {
                    LoadLoginInformation(node);
                }
                else if (node.LocalName == "serverStartup")
                {
                    LoadServerStartupInformation(node);
                }
            }
        }

        public void FillValues(Control edit_control)
        {
            // A control of any other type is ignored, so nothing is filled.
            Properties.WebServerCommonProperties p = edit_control as Properties.WebServerCommonProperties;
            if (p != null)
            {
                DateTime timeoutBreakPoint = new DateTime(2000, 1, 1);
                // Protocol combo index 1 means secure and 0 means not secure; GetValues and
                // ValuesChanged read back the same mapping.
                p.cmbProtocol.SelectedIndex = (m_secure) ? 1 : 0;
                p.nmPort.Value = m_port;
                p.tbKeyFile.Text = m_key_file;
                p.tbKeyPassword.Text = m_key_password;
                p.tbUserName.Text = m_user_name;
                p.tbPassword.Text = m_password;
                p.tbPIN.Text = m_pin;
                // The timeout is shown as a time on the fixed reference date; for example, 600
                // seconds becomes 00:10:00 on that day.
                p.dtTimeout.Value = timeoutBreakPoint + TimeSpan.FromSeconds(m_timeout);
            }
        }

        public void GetValues(Control edit_control)
        {
            Properties.WebServerCommonProperties p = edit_control as Properties.WebServerCommonProperties;
            if (p != null)
            {
                DateTime timeoutBreakPoint = new DateTime(2000, 1, 1);
                m_user_name = p.tbUserName.Text;
                m_password = p.tbPassword.Text;
                m_pin = p.tbPIN.Text;
                // Reverses FillValues: a picker showing 00:10:00 on the reference date gives 600
                // seconds, and the cast drops any fractional seconds.
                m_timeout = (int)(p.dtTimeout.Value - timeoutBreakPoint).TotalSeconds;
                m_key_file = p.tbKeyFile.Text;
                m_key_password = p.tbKeyPassword.Text;
                m_secure = (p.cmbProtocol.SelectedIndex == 1);
                m_port = (int)p.nmPort.Value;
            }
        }

        /// <summary>
        /// No checks are made, so any values pass.
        /// </summary>
        public bool ValidateValues(Control edit_control, bool show_info)
        {
            return true;
        }

        /// <summary>
        /// User name, password, PIN, timeout, port, protocol and key settings are all compared.
        /// </summary>
        public bool ValuesChanged(Control edit_control)
        {
            // Returns true at the first field that differs from its control value. A control of
            // another type, or no difference at all, gives false.
            Properties.WebServerCommonProperties p = edit_control as Properties.WebServerCommonProperties;
            if (p != null)
            {
                DateTime timeoutBreakPoint = new DateTime(2000, 1, 1);

                if ((p.tbUserName.Text != m_user_name) ||
                    (p.tbPassword.Text != m_password) ||
                    (p.tbPIN.Text != m_pin) ||
                    (p.dtTimeout.Value != (timeoutBreakPoint + TimeSpan.FromSeconds(m_timeout))) ||
                    ((int)p.nmPort.Value != m_port) ||
                    ((p.cmbProtocol.SelectedIndex == 1) != m_secure) ||
                    (p.tbKeyFile.Text != m_key_file) ||
                    (p.tbKeyPassword.Text != m_key_password))
                {
                    return (true);
                }
            }
            return (false);
        }

        #endregion
    }
}
