/*
 * Listens for TCP connections on the given port on every IPv4 address and hands each accepted
 * socket, with the integration sink, to a worker (plain or SSL). A single `SocketAsyncEventArgs`
 * is reused for all accepts, in a loop that also handles synchronous completion. `Stop` closes the
 * listening socket and waits until the accept loop reports that it has finished. It then stops the
 * worker and releases the event args. `Start` must come before `Stop` for any shutdown to happen.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RALROVO.Core.Logging;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Networking.Tcp.Server
{
    [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
    public class TcpServer : IDisposable
    {
        private   RalrovoTraceSource   m_TraceSource        = null;
        private   readonly ILogger m_Logger             = null;
        private   Socket           m_ListenSocket       = null;
        private   readonly int     m_Port;
        private   SocketAsyncEventArgs  m_SocketEventArgs   = null;
        private   ITcpServerWorker<TcpConnection>  m_AsyncServerWorker   = null;
        private   ITcpSeverIntegrationSink  m_IntegrationSink = null;
        /// <summary>
        /// `m_Running` is written by `Start` and `Stop` and read on the accept thread to tell
        /// shutdown from a real error. `m_Stopped` is set by the accept path and polled by `Stop`;
        /// both are volatile because they cross threads.
        /// </summary>
        volatile  bool             m_Running = false;
        volatile  bool             m_Stopped = false;

        public int ClientCount
        {
            // Delegates to the worker's connection count.
            get { return m_AsyncServerWorker.ClientCount; }
        }

        [Obsolete("Use constructor with loggerFactory")]
        public TcpServer(
            int port, ITcpSeverIntegrationSink integrationSink, RalrovoTraceSource traceSource,
            bool   useSsl=false, string serverCertPath=null, string serverCertPass=null )
        {
            m_Port = port;
            m_IntegrationSink = integrationSink;
            m_TraceSource = traceSource;
            // The certificate path and password reach only the SSL worker; the plain worker
            // ignores them.
            if (useSsl){
                m_AsyncServerWorker = new TcpAsyncSslServerWorker( traceSource, serverCertPath, serverCertPass );
            } else {
                m_AsyncServerWorker = new TcpAsyncServerWorker( traceSource );
            }
        }

        /// <summary>
        /// Entered from the `Completed` event or directly from `Start`. `AcceptAsync` returns false
        /// when it completed synchronously, so the loop handles the next result on this thread
        /// instead of recursing. When it returns true, the next result arrives through `Completed`
        /// and this invocation ends.
        /// </summary>
        private void AcceptCallback(object listenSocket, SocketAsyncEventArgs eventArgs)
        {
            do
            {
                Socket clientSocket = null;
                try
                {
                    clientSocket = m_SocketEventArgs.AcceptSocket;
                    // Ownership of an accepted socket passes to the worker here.
                    if (m_SocketEventArgs.SocketError == SocketError.Success)
                    {
                        m_AsyncServerWorker.AddItem(m_SocketEventArgs.AcceptSocket, m_IntegrationSink);
                        m_TraceSource?.TraceEvent(TraceEventType.Verbose, 0, "Connection accepted: {0}", clientSocket?.RemoteEndPoint);
                        m_Logger?.LogTrace("Connection accepted: {0}", clientSocket?.RemoteEndPoint);
                    }
                    else
                    {
                        // After `Stop` clears `m_Running`, the failed accept caused by closing the
                        // listen socket ends the loop: `break` skips `AcceptNext`, so no further
                        // accept is issued. While still running, errors are logged and accepting
                        // continues.
                        if (m_Running)
                        {
                            m_TraceSource?.TraceEvent(TraceEventType.Error, 0, "Error #1 while accepting connections: {0}, Remote: {1}",
                                m_SocketEventArgs.SocketError, clientSocket?.RemoteEndPoint);
                            m_Logger?.LogError("Error #1 while accepting connections: {0}, Remote: {1}",
                                m_SocketEventArgs.SocketError, clientSocket?.RemoteEndPoint);
                            try
                            {
                                clientSocket?.Close();
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            m_Stopped = true;
                            break;
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    // Any exception, including one from the worker's `AddItem`, is logged and the
                    // loop goes on to the next accept.
                    m_TraceSource?.TraceEvent(TraceEventType.Error, 0, "Error #2 while accepting connections: {0}", exception.ToString());
                    m_Logger?.LogError("Error #2 while accepting connections: {0}", exception.ToString());
                }
                finally
                {
                    m_SocketEventArgs.AcceptSocket = null; // enable reuse of an event args
                }
            } while (!AcceptNext());
        }

        /// <summary>
        /// Returning true ends the accept loop. An `ObjectDisposedException` means `Stop` already
        /// closed the socket, so that is also where `m_Stopped` is set.
        /// </summary>
        private bool AcceptNext()
        {
            try
            {
                return m_ListenSocket.AcceptAsync(m_SocketEventArgs);
            }
            catch (ObjectDisposedException)
            {
                m_Stopped = true;
                return true;
            }
        }

        public void Start()
        {
            m_Running = true;
            // Resetting `m_Stopped` lets `Stop` wait correctly after a restart.
            m_Stopped = false;

            m_ListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_ListenSocket.Bind(new IPEndPoint(IPAddress.Any, m_Port));
            // Backlog of 100 pending connections.
            m_ListenSocket.Listen(100);

            // A new event args object is created per `Start`, and the handler is attached before
            // the first accept so that no completion is missed.
            m_SocketEventArgs = new SocketAsyncEventArgs();
            m_SocketEventArgs.Completed += AcceptCallback;

            // if no async operation
            if (!m_ListenSocket.AcceptAsync(m_SocketEventArgs))
            {
                AcceptCallback(m_ListenSocket, m_SocketEventArgs);
            }
        }

        /// <summary>
        /// Returns at once when `Start` was never called or a previous `Stop` already ran; in that
        /// case the worker is not stopped.
        /// </summary>
        public void Stop()
        {
            m_Running = false;
            if (m_ListenSocket == null)
            {
                return;
            }
            m_TraceSource?.TraceEvent(TraceEventType.Information, 0, "Closing listen socket");
            m_Logger?.LogInformation("Closing listen socket");
            try
            {
                // Closing the listening socket makes the pending accept complete with an error, or
                // the next `AcceptAsync` throw `ObjectDisposedException`; either path sets
                // `m_Stopped`.
                m_ListenSocket.Close();
            }
            catch (Exception exception)
            {
                m_TraceSource?.TraceEvent(TraceEventType.Error, 0, "Closing the socket: {0}", exception.ToString());
                m_Logger?.LogError("Closing the socket: {0}", exception.ToString());
            }

            m_TraceSource?.TraceEvent(TraceEventType.Information, 0, "Waiting for accept shutdown...");
            m_Logger?.LogInformation("Waiting for accept shutdown...");
            // Polls every 10 ms with no time limit until the accept loop has exited, so the event
            // args are not disposed while an accept still uses them.
            while (!m_Stopped)
            {
                Thread.Sleep(10);
            }

            m_TraceSource?.TraceEvent(TraceEventType.Information, 0, "Closing the client servers...");
            m_Logger?.LogInformation("Closing the client servers...");
            m_AsyncServerWorker.Stop();
            m_TraceSource?.TraceEvent(TraceEventType.Information, 0, "Client servers closed.");
            m_Logger?.LogInformation("Client servers closed.");

            try
            {
                m_SocketEventArgs.Dispose();
            }
            catch (Exception exception)
            {
                m_TraceSource?.TraceEvent(TraceEventType.Error, 0, "Disposing the event args: {0}", exception.ToString());
                m_Logger?.LogError("Disposing the event args: {0}", exception.ToString());
            }
            // Clearing these makes a later `Stop` or `Dispose` return early and lets `Start` build
            // fresh objects.
            m_ListenSocket = null;
            m_SocketEventArgs = null;
        }

        public void Dispose()
        {
            // `Dispose` is `Stop`; it blocks the same way.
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
