using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RALROVO.AlvoTix.DataAccess.Server
{
    /// <summary>
    /// Accepts DataAccess clients on the device's TCP port on a background thread and starts one
    /// SocketServer for each; a server removes itself when its connection ends.
    /// </summary>
    public class Listener : IListener
    {
        TcpListener m_tcp_listener;
        IAlvoTixDevice m_alvotix_device;
        ArrayList m_running_servers = ArrayList.Synchronized(new ArrayList());
        AutoResetEvent m_listener_stopped = new AutoResetEvent(false);

        public AutoResetEvent ListenerStoppedEvent
        {
            get { return m_listener_stopped; }
        }

        public Listener(int port, IAlvoTixDevice alvotix_device)
        {
            m_alvotix_device = alvotix_device;
            m_tcp_listener = new TcpListener(IPAddress.Any, port);
            m_tcp_listener.Start();
            Thread t = new Thread(WaitForConnection);
            t.IsBackground = true;
            t.Name = "DataAccess listener thread.";
            t.Start();
        }

        void WaitForConnection()
        {
            try
            {
                while (true)
                {
                    Socket socket = m_tcp_listener.AcceptSocket();
                    m_running_servers.Add(new SocketServer(this, socket, m_alvotix_device));
                }
            }
            catch { }
            finally
            {
                m_listener_stopped.Set();
            }
        }

        public void RemoveServer(SocketServer server)
        {
            m_running_servers.Remove(server);
        }

        /// <summary>Stops accepting and closes every open connection.</summary>
        public void Close()
        {
            m_tcp_listener.Stop();
            foreach (SocketServer server in m_running_servers.ToArray())
            {
                server.ForceStop();
            }
        }
    }
}
