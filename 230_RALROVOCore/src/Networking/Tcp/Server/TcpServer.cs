/*
 * Listens for IPv4 TCP clients on a port and passes accepted work to a TcpAsyncServerWorker, which
 * also supplies ClientCount. Start binds to every local IPv4 address and listens with a backlog of
 * 100. It then begins an asynchronous accept that reports to AcceptCallback through one reused
 * SocketAsyncEventArgs. Dispose runs Stop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Networking.Tcp.Server
{
    public partial class TcpServer : IDisposable
    {
        private Logging.RalrovoTraceSource m_TraceSource;
        private Microsoft.Extensions.Logging.ILogger m_Logger;

        private Socket m_ListenSocket;
        private int m_Port;
        private SocketAsyncEventArgs m_SocketEventArgs;

        private TcpAsyncServerWorker m_AsyncServerWorker;
        private ITcpSeverIntegrationSink m_IntegrationSink;

        private volatile bool m_Running;
        private volatile bool m_Stopped;


        public int ClientCount
        {
            get { return m_AsyncServerWorker.ClientCount; }
        }


        [Obsolete("Use constructor with loggerFactory")]
        public TcpServer(int port, ITcpSeverIntegrationSink integrationSink, Logging.RalrovoTraceSource traceSource)
        {
            m_Port = port;
            m_IntegrationSink = integrationSink;
            m_TraceSource = traceSource;

            // The worker is created here, so its maintenance timer starts before Start is called.
            m_AsyncServerWorker = new TcpAsyncServerWorker(traceSource);
        }


        public void Start()
        {
            m_Running = true;
            m_Stopped = false;

            m_ListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_ListenSocket.Bind(new IPEndPoint(IPAddress.Any, m_Port));
            // Up to 100 pending connections can wait to be accepted.
            m_ListenSocket.Listen(100);

            m_SocketEventArgs = new SocketAsyncEventArgs();
            m_SocketEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(AcceptCallback);

            bool asyncAccept = m_ListenSocket.AcceptAsync(m_SocketEventArgs);
            // AcceptAsync returns false when the accept finished synchronously. Completed is then
            // not raised, so the callback is called directly.
            if (!asyncAccept)
            {
                AcceptCallback(m_ListenSocket, m_SocketEventArgs);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }
    }
}
