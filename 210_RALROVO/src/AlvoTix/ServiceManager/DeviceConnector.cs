/*
 * Builds a connection to a data-access service on localhost. The constructor first reads the user,
 * password and TCP port from an XML config file, then opens a socket client on that port and wraps
 * it in a DeviceAccess. Callers do their work through DeviceAccess, check IsConnected, call
 * Reconnect after a drop, and call Close to shut the socket.
 */
using RALROVO.AlvoTix.DataAccess.Client;
using System.Windows.Forms;
using System.Resources;
using System.Xml;

namespace RALROVO.AlvoTix.ServiceManager
{
    public class DeviceConnector
    {
        const string mServer = "localhost";
        private DeviceAccess m_device_access;
        private SocketClient m_socket_client;

        string mUser;
        string mPassword;
        int mPort;

        public string User        {get{return mUser;}}
        public string Password    {get{return mPassword;}}
        public int Port           {get{return mPort;}}

        public DeviceConnector()
        {
            // Must run before the socket client is created, because the client takes mPort when it
            // is constructed.
            ReadConfigSettings();
            m_socket_client = new SocketClient(mServer, mPort);
            m_device_access = new DeviceAccess(m_socket_client);
        }

        void ReadConfigSettings()
        {
            // These defaults stay in effect for any key that is absent, empty or fails to parse.
            // If the file is missing or malformed, all three stay, because the outer catch
            // swallows every error.
            mUser = "admin";
            mPassword = "rw";
            mPort = 12345;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load("alvotix.config");
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    switch (node.LocalName)
                    {
                        case "appSettings":
                            foreach (XmlNode child in node)
                            {
                                switch (child.LocalName)
                                {
                                    case "add":
                                        try
                                        {
                                            // An add element without a key or value attribute
                                            // makes the indexer return null, so .Value throws; the
                                            // inner catch skips only that entry.
                                            string key = child.Attributes["key"].Value;
                                            string val = child.Attributes["value"].Value;
                                            if (null != key && null != val && "" != val)
                                            {
                                                switch (key)
                                                {
                                                    case "DATA_ACCESS_TCP_PORT":
                                                        // Text that is not a number throws here and leaves
                                                        // the earlier port unchanged; for example, the value
                                                        // "8080" sets mPort to 8080.
                                                        mPort = XmlConvert.ToInt32(val);
                                                        break;
                                                    case "USER_NAME":
                                                        mUser = val;
                                                        break;
                                                    case "PASSWORD":
                                                        mPassword = val;
                                                        break;
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                }
                            }
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        public DeviceAccess DeviceAccess
        {
            get
            {
                return m_device_access;
            }
        }

        public bool IsConnected
        {
            get
            {
                return m_socket_client.Connected;
            }
        }

        public void Reconnect()
        {
            // Connects only when the client reports no connection, so calling this on a live
            // socket does nothing.
            if (!m_socket_client.Connected)
            {
                m_socket_client.Connect(false);
            }
        }

        public void Close()
        {
            m_socket_client.Close();
        }
    }
}
