/*
 * Reads a client's runtime connections from an XML document into ConnectionConfig objects and
 * writes them back through an XmlWriter in the same element layout. ClientConfig walks the root's
 * direct children: each connection element of its namespace becomes a ConnectionConfig, and
 * elements of other namespaces are set aside. ConnectionConfig starts from built-in defaults and
 * overrides only the values present. On save, ClientConfig raises its own event, then writes each
 * connection's fixed elements and lets the connection write its client-specific part, either
 * through its event or by copying back the nodes it kept.
 */
using System;
using System.Collections;
using System.Xml;

namespace RALROVO.AlvoTix.DataAccess.Client
{
    /// <summary>
    /// Connections a client program makes to runtimes, read from its XML config. The root element
    /// (its name is the client's, e.g. communicationServerConfig) is in the namespace
    /// http://dev.jalmedor.net/xml/config/client/tcp and holds
    /// <code>
    /// &lt;connection cid="First"&gt;
    ///   &lt;host&gt;127.0.0.1&lt;/host&gt;&lt;port&gt;12345&lt;/port&gt;
    ///   &lt;credentials&gt;&lt;user&gt;admin&lt;/user&gt;&lt;password&gt;rw&lt;/password&gt;&lt;/credentials&gt;
    ///   &lt;performance&gt;&lt;refreshRate&gt;1000&lt;/refreshRate&gt;&lt;maxItemsInOneTelegram&gt;100&lt;/maxItemsInOneTelegram&gt;&lt;/performance&gt;
    ///   &lt;timeouts&gt;&lt;read&gt;30000&lt;/read&gt;&lt;write&gt;30000&lt;/write&gt;&lt;/timeouts&gt;
    ///   &lt;platform&gt;&lt;tcpNative&gt;&lt;simplifiedLogin&gt;false&lt;/simplifiedLogin&gt;
    ///     &lt;maxDataRequestLen&gt;1000&lt;/maxDataRequestLen&gt;&lt;maxSetValueRequestLen&gt;1000&lt;/maxSetValueRequestLen&gt;
    ///     &lt;maxTPGDailyEvents&gt;1000&lt;/maxTPGDailyEvents&gt;&lt;maxTPGTotalEvents&gt;10000&lt;/maxTPGTotalEvents&gt;&lt;/tcpNative&gt;&lt;/platform&gt;
    /// &lt;/connection&gt;
    /// </code>
    /// (times in milliseconds). Elements in other namespaces are client-specific nodes: under the root
    /// for the whole client, under a connection for that connection.
    /// </summary>
    public class ClientConfig
    {
        /// <summary>
        /// Namespace that marks elements as connection settings; every other element is treated as
        /// client-specific, and every element SaveToXML writes uses it.
        /// </summary>
        public const string XMLNS = "http://dev.jalmedor.net/xml/config/client/tcp";

        /// <summary>
        /// Connections in document order, followed by those added in code; ids are not checked for
        /// uniqueness here.
        /// </summary>
        private ArrayList m_connections = new ArrayList();
        /// <summary>
        /// Root-level elements of other namespaces, held as nodes of the loaded document.
        /// </summary>
        private ArrayList m_client_specific_nodes = new ArrayList();

        /// <summary>Reads the file; an empty name gives an empty config.</summary>
        public ClientConfig(string file_name)
        {
            // Null or empty skips loading, so both lists stay empty.
            if (!string.IsNullOrEmpty(file_name))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver the loader does not fetch external DTDs or entities the file
                // refers to.
                doc.XmlResolver = null;
                doc.Load(file_name);
                FillConfig(doc);
            }
        }

        public ClientConfig(XmlDocument doc)
        {
            FillConfig(doc);
        }

        public int Count { get { return m_connections.Count; } }
        public ConnectionConfig this[int index] { get { return (ConnectionConfig)m_connections[index]; } }
        public int ClientSpecificNodesCount { get { return m_client_specific_nodes.Count; } }
        public XmlNode GetClientSpecificNode(int index) { return (XmlNode)m_client_specific_nodes[index]; }
        /// <summary>Adds a connection made in code (020/173 build a project's config from its variable connections).</summary>
        public void AddConnection(ConnectionConfig connection) { m_connections.Add(connection); }

        /// <summary>
        /// Replaces rather than merges: both lists are cleared first, so calling it twice leaves
        /// only the second document's contents. Only direct children of the root are examined.
        /// Comments, text and whitespace are skipped, and settings-namespace elements other than
        /// connection are dropped.
        /// </summary>
        public void FillConfig(XmlDocument doc)
        {
            m_connections.Clear();
            m_client_specific_nodes.Clear();
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;
                if (node.NamespaceURI != XMLNS)
                    m_client_specific_nodes.Add(node);
                else if (node.LocalName == "connection")
                    m_connections.Add(new ConnectionConfig(node));
            }
        }

        /// <summary>Writes the client's own settings when the config is saved (before the connections).</summary>
        public event ConnectionConfig.SaveToXMLDelegate SaveClientCommonSpecificToXml;

        /// <summary>The connection with this id, or null.</summary>
        public ConnectionConfig this[string cid]
        {
            get
            {
                // Linear search returning the first match, so with duplicate ids the later
                // connections cannot be reached by id.
                foreach (ConnectionConfig c in m_connections)
                    if (c.CID == cid)
                        return c;
                return null;
            }
        }

        /// <summary>Forgets the connections and client-specific nodes read.</summary>
        public void Clear() { m_connections.Clear(); m_client_specific_nodes.Clear(); }

        /// <summary>
        /// Removes only the first connection with this id. An unknown id gives null, which
        /// ArrayList.Remove ignores, so nothing happens.
        /// </summary>
        public void RemoveConnection(string cid) { m_connections.Remove(this[cid]); }

        /// <summary>Writes the connections as FillConfig reads them, into the element the writer is in.</summary>
        public void SaveToXML(XmlWriter writer)
        {
            // The client's common settings come before any connection element. Root-level
            // client-specific nodes kept by FillConfig are written only if this handler writes
            // them.
            if (SaveClientCommonSpecificToXml != null)
                SaveClientCommonSpecificToXml(writer);
            foreach (ConnectionConfig c in m_connections)
            {
                // The cid is written as an unqualified attribute, the form the reading constructor
                // looks up.
                writer.WriteStartElement("connection", XMLNS);
                writer.WriteAttributeString("cid", c.CID);
                writer.WriteElementString("host", XMLNS, c.Host);
                writer.WriteElementString("port", XMLNS, XmlConvert.ToString(c.Port));
                writer.WriteStartElement("credentials", XMLNS);
                writer.WriteElementString("user", XMLNS, c.Credentials.User);
                writer.WriteElementString("password", XMLNS, c.Credentials.Password);
                writer.WriteEndElement();
                writer.WriteStartElement("performance", XMLNS);
                // Times are written as whole milliseconds and the int cast drops fractions, so 1.5
                // s becomes 1500 and 2.7 ms becomes 2.
                writer.WriteElementString("refreshRate", XMLNS, XmlConvert.ToString((int)c.Performance.RefreshRate.TotalMilliseconds));
                writer.WriteElementString("maxItemsInOneTelegram", XMLNS, XmlConvert.ToString(c.Performance.MaxItemsInOneTelegram));
                writer.WriteEndElement();
                writer.WriteStartElement("timeouts", XMLNS);
                writer.WriteElementString("read", XMLNS, XmlConvert.ToString((int)c.Timeouts.Read.TotalMilliseconds));
                writer.WriteElementString("write", XMLNS, XmlConvert.ToString((int)c.Timeouts.Write.TotalMilliseconds));
                writer.WriteEndElement();
                writer.WriteStartElement("platform", XMLNS);
                writer.WriteStartElement("tcpNative", XMLNS);
                // XmlConvert writes lowercase true or false, which ToBoolean reads back.
                writer.WriteElementString("simplifiedLogin", XMLNS, XmlConvert.ToString(c.Platform.TCPNativeConfig.SimplifiedLogin));
                writer.WriteElementString("maxDataRequestLen", XMLNS, XmlConvert.ToString(c.Platform.TCPNativeConfig.MaxDataRequestLen));
                writer.WriteElementString("maxSetValueRequestLen", XMLNS, XmlConvert.ToString(c.Platform.TCPNativeConfig.MaxSetValueRequestLen));
                writer.WriteElementString("maxTPGDailyEvents", XMLNS, XmlConvert.ToString(c.Platform.TCPNativeConfig.MaxTPGDailyEvents));
                writer.WriteElementString("maxTPGTotalEvents", XMLNS, XmlConvert.ToString(c.Platform.TCPNativeConfig.MaxTPGTotalEvents));
                writer.WriteEndElement();
                writer.WriteEndElement();
                // Client-specific content goes after platform and before the connection's end tag,
                // so it stays inside that connection element.
                c.SaveClientSpecificToXML(writer);
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>One connection of a ClientConfig.</summary>
    public class ConnectionConfig
    {
        public class CredentialsConfig
        {
            public string User = "";
            public string Password = "";
        }

        public class PerformanceConfig
        {
            /// <summary>
            /// 1000 ms, the value the reader falls back to when refreshRate is missing.
            /// </summary>
            public TimeSpan RefreshRate = TimeSpan.FromSeconds(1);
            public int MaxItemsInOneTelegram = 100;
        }

        public class TimeoutsConfig
        {
            /// <summary>
            /// Both default to 30000 ms.
            /// </summary>
            public TimeSpan Read = TimeSpan.FromSeconds(30);
            public TimeSpan Write = TimeSpan.FromSeconds(30);
        }

        /// <summary>Limits of the runtime platform; the defaults are the full runtime's.</summary>
        public class TCPNativeConfigData
        {
            /// <summary>
            /// False unless the file says otherwise.
            /// </summary>
            public bool SimplifiedLogin;
            public int MaxDataRequestLen = 1000;
            public int MaxSetValueRequestLen = 1000;
            /// <summary>TPG (time program) event limits; 020 sets them low for a MiniPLC login.</summary>
            public int MaxTPGDailyEvents = 1000;
            public int MaxTPGTotalEvents = 10000;
        }

        public class PlatformConfig
        {
            public TCPNativeConfigData TCPNativeConfig = new TCPNativeConfigData();
        }

        /// <summary>
        /// Child elements of this connection that lie outside the settings namespace, written back
        /// on save when no handler is attached.
        /// </summary>
        private ArrayList m_client_specific_nodes = new ArrayList();

        public string Host { get; set; }
        public int Port { get; set; }
        public string CID { get; set; }
        /// <summary>
        /// The four groups are created once by the constructor and cannot be replaced from outside;
        /// callers edit their fields in place.
        /// </summary>
        public CredentialsConfig Credentials { get; private set; }
        public PerformanceConfig Performance { get; private set; }
        public TimeoutsConfig Timeouts { get; private set; }
        public PlatformConfig Platform { get; private set; }

        public ConnectionConfig(string host, int port, string cid)
        {
            Host = host;
            Port = port;
            CID = cid;
            Credentials = new CredentialsConfig();
            Performance = new PerformanceConfig();
            Timeouts = new TimeoutsConfig();
            Platform = new PlatformConfig();
        }

        /// <summary>
        /// Starts from the public constructor's defaults (empty host and id, port 0) and overrides
        /// only what the element holds, so a connection with just a host keeps every other default.
        /// A missing cid attribute leaves the id empty. Text that XmlConvert cannot parse as a
        /// number or boolean throws out of the constructor.
        /// </summary>
        internal ConnectionConfig(XmlNode node) : this("", 0, "")
        {
            XmlAttribute cid = node.Attributes["cid"];
            if (cid != null)
                CID = cid.Value;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element)
                    continue;
                if (child.NamespaceURI != ClientConfig.XMLNS)
                {
                    m_client_specific_nodes.Add(child);
                    continue;
                }
                // Settings-namespace children with other names are ignored. A repeated element is
                // read again, and its values replace the earlier ones.
                switch (child.LocalName)
                {
                    case "host": Host = child.InnerText.Trim(); break;
                    // Port has no fallback: non-numeric text throws, and a missing element leaves
                    // 0.
                    case "port": Port = XmlConvert.ToInt32(child.InnerText.Trim()); break;
                    case "credentials":
                        Credentials.User = Value(child, "user", Credentials.User);
                        Credentials.Password = Value(child, "password", Credentials.Password);
                        break;
                    case "performance":
                        // Each fallback is the current value turned into text, so a missing child
                        // parses back to the same value: no refreshRate gives "1000" and thus 1
                        // second.
                        Performance.RefreshRate = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(Value(child, "refreshRate", XmlConvert.ToString((int)Performance.RefreshRate.TotalMilliseconds))));
                        Performance.MaxItemsInOneTelegram = XmlConvert.ToInt32(Value(child, "maxItemsInOneTelegram", XmlConvert.ToString(Performance.MaxItemsInOneTelegram)));
                        break;
                    case "timeouts":
                        Timeouts.Read = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(Value(child, "read", XmlConvert.ToString((int)Timeouts.Read.TotalMilliseconds))));
                        Timeouts.Write = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(Value(child, "write", XmlConvert.ToString((int)Timeouts.Write.TotalMilliseconds))));
                        break;
                    case "platform":
                        // Only the local name is matched here, while Value also requires the
                        // settings namespace for the leaf elements.
                        foreach (XmlNode p in child.ChildNodes)
                            if (p.LocalName == "tcpNative")
                            {
                                TCPNativeConfigData tcp = Platform.TCPNativeConfig;
                                // The fallback is the literal false, which equals the field's
                                // initial value.
                                tcp.SimplifiedLogin = XmlConvert.ToBoolean(Value(p, "simplifiedLogin", "false"));
                                tcp.MaxDataRequestLen = XmlConvert.ToInt32(Value(p, "maxDataRequestLen", XmlConvert.ToString(tcp.MaxDataRequestLen)));
                                tcp.MaxSetValueRequestLen = XmlConvert.ToInt32(Value(p, "maxSetValueRequestLen", XmlConvert.ToString(tcp.MaxSetValueRequestLen)));
                                tcp.MaxTPGDailyEvents = XmlConvert.ToInt32(Value(p, "maxTPGDailyEvents", XmlConvert.ToString(tcp.MaxTPGDailyEvents)));
                                tcp.MaxTPGTotalEvents = XmlConvert.ToInt32(Value(p, "maxTPGTotalEvents", XmlConvert.ToString(tcp.MaxTPGTotalEvents)));
                            }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the trimmed text of the first direct child with this name in the settings
        /// namespace, otherwise the default. Only one level is searched, so grandchildren do not
        /// match.
        /// </summary>
        private static string Value(XmlNode parent, string name, string default_value)
        {
            foreach (XmlNode child in parent.ChildNodes)
                if (child.LocalName == name && child.NamespaceURI == ClientConfig.XMLNS)
                    return child.InnerText.Trim();
            return default_value;
        }

        public int ClientSpecificNodesCount { get { return m_client_specific_nodes.Count; } }
        public XmlNode GetClientSpecificNode(int index) { return (XmlNode)m_client_specific_nodes[index]; }

        /// <summary>
        /// Handler type for both save events; it receives the writer positioned where its content
        /// belongs.
        /// </summary>
        public delegate void SaveToXMLDelegate(XmlWriter writer);

        /// <summary>Writes the client's settings of this connection when it is saved.</summary>
        public event SaveToXMLDelegate SaveClientConnectionSpecificToXml;

        /// <summary>Without a handler, the client-specific nodes read with the connection are written back.</summary>
        internal void SaveClientSpecificToXML(XmlWriter writer)
        {
            // A handler replaces the copying of the kept nodes entirely; if those nodes are to
            // survive, the handler must write them itself.
            if (SaveClientConnectionSpecificToXml != null)
                SaveClientConnectionSpecificToXml(writer);
            else
                for (int i = 0; i < ClientSpecificNodesCount; i++)
                    GetClientSpecificNode(i).WriteTo(writer);
        }
    }
}
