/*
 * Accepts TCP connections for the telecontrol server and gives each accepted socket its own
 * TelecontrolSocketServer, which runs on its own thread. StartListening takes the host and port
 * from the TCP client channel's open parameters. It then starts a thread that loops on
 * AcceptSocket, adds every new server to a synchronized list and logs through the channel.
 * RegisteredItems and DriverParameters must be set before the first client connects, because each
 * socket server reads them in its constructor. Close stops the listener, which makes AcceptSocket
 * throw and ends the accept thread, then force-stops the servers and waits for each one to call
 * RemoveServer.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolServer
{
    class TelecontrolListener
    {
        TcpListener m_tcp_listener;
        Thread m_listener_thread;
        IClientDataUpdateChannel m_ClientChannel;
        /// <summary>
        /// Set by the accept thread when it exits, whether the listener was stopped or failed.
        /// </summary>
        AutoResetEvent m_listener_stopped;
        /// <summary>
        /// Shared by the accept thread, Close and the socket server threads that call RemoveServer;
        /// ArrayList.Synchronized makes each single Add, Remove or Count lock its SyncRoot.
        /// </summary>
        ArrayList m_running_servers;
        UpdaterItemsList m_RegisteredItems;
        TelecontrolServerDriverParameters m_DriverParameters;

        public AutoResetEvent ListenerStoppedEvent
        {
            get { return m_listener_stopped; }
        }
        public ArrayList RunningServers
        {
            get
            {
                return m_running_servers;
            }
            set
            {
                m_running_servers = value;
            }
        }
        public UpdaterItemsList RegisteredItems
        {
            get
            { 
                return m_RegisteredItems; 
            }
            set
            {
                m_RegisteredItems = value;
            }
        }
        public TelecontrolServerDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters; 
            }
            set
            {
                m_DriverParameters = value;
            }
        }

        public TelecontrolListener()
        {
            // running servers list is thread-safe synchronized for potential problems
            m_running_servers = ArrayList.Synchronized(new ArrayList());
            m_listener_stopped = new AutoResetEvent(false);
            // StartListening replaces this thread before it is ever started.
            ThreadStart del = new ThreadStart(WaitForConnection);
            m_listener_thread = new Thread(del);
            m_listener_thread.IsBackground = true;
            m_listener_thread.Name = "Telecontrol server listener thread.";
        }

        int m_port;
        string m_host;

        public void StartListening(IClientDataUpdateChannel clientChannel)
        {
            m_ClientChannel = clientChannel;
            // The channel must be a TcpClientUpdateChannel whose OpenParameters are
            // TcpClientOpenParameters; if not, the cast or the null from "as" throws here, before
            // any thread starts.
            TcpClientOpenParameters parameters = (TcpClientOpenParameters)(m_ClientChannel as TcpClientUpdateChannel).OpenParameters;
            ThreadStart del = new ThreadStart(WaitForConnection);
            m_listener_thread = new Thread(del);
            m_host = parameters.Host;
            m_port = parameters.Port;
            // start the thread which will wait for connection of a client
            m_listener_thread.Start();
        }

        void WaitForConnection()
        {
            try
            {
                IPAddress ip_listen = IPAddress.Any;
                try
                { 
                    // If the host string is not a valid IP address, Parse throws, the empty catch
                    // swallows it, and the listener binds to IPAddress.Any.
                    ip_listen = IPAddress.Parse(m_host);
                } 
                catch
                { }         
                m_tcp_listener = new TcpListener(ip_listen, m_port);                
                // Start is called once; once the listener is stopped,
                // AcceptSocket throws and the catch ends the thread.
                m_tcp_listener.Start();
                while (true)
                {
                    // Blocks until a client connects; once Close stops the listener this throws,
                    // and that is the loop's only exit.
                    Socket socket = m_tcp_listener.AcceptSocket();
                    IPEndPoint remote_endpoint = socket.RemoteEndPoint as IPEndPoint;
                    // create the socket server, ans start the telecontrol communication
                    TelecontrolSocketServer socket_server = new TelecontrolSocketServer(this, socket, m_ClientChannel);
                    // The count logged below therefore already includes the new server.
                    m_running_servers.Add(socket_server);
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format(
                            "Listener : New connection accepted, total count = {0} address = {1}:{2}",
                            m_running_servers.Count,remote_endpoint.Address.ToString(),
                            remote_endpoint.Port.ToString())));
                }
            }
            catch (Exception ex)
            {
                // Also runs on a normal shutdown, because stopping the listener shows up as an
                // exception from AcceptSocket.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                    string.Format("Listener : Stopped, {0}", ex.Message)));
            }
            finally
            {
                // Set in finally, so waiters on ListenerStoppedEvent are released even when Start
                // fails, for example because the port is already in use.
                m_listener_stopped.Set();
            }
        }

        public void Close()
        {
            // StartListening must have run long enough for the accept thread to create the
            // listener; before that, m_tcp_listener is null.
            m_tcp_listener.Stop();
            // stop the listener thread
            // wait for the sockets to be closed
            int count_to_wait = 30; // normaly this must will not be need
            do
            {
                // Holding SyncRoot keeps RemoveServer calls from other threads from shifting the
                // list while it is walked. ForceStop only closes the socket, so each server
                // removes itself later from its own thread.
                lock (m_running_servers.SyncRoot)
                {
                    for (int i = 0; i < m_running_servers.Count; i++)
                    {
                        (m_running_servers[i] as TelecontrolSocketServer).ForceStop();
                    }
                }
                // wait untill servers are deattached from the list
                Thread.Sleep(1000);
                // count_to_wait starts at 30 and is post-decremented after each pass, so the body
                // runs at most 31 times. That is about 31 seconds of sleeping before Close
                // returns, even if some servers remain.
                if (m_running_servers.Count <= 0)
                {
                    // no more servers - thus break the loop and wait
                    break;
                }
            }
            while (count_to_wait-- > 0);
        }

        internal void RemoveServer(TelecontrolSocketServer server)
        {
            // Called by each socket server thread as its last step; it takes the same SyncRoot as
            // the loop in Close.
            m_running_servers.Remove(server);
            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                string.Format("Listener : Client socket removed, total connection count = {0}",
                m_running_servers.Count)));
        }
    }
}
