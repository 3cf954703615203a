/*
 * Accepts TCP connections on a background task and hands each socket to the server. Start launches
 * the loop, which binds to every address on the port and keeps accepting while the server reports
 * it is running. Stop stops the listener and returns the loop's task so the caller can await it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Engine;

internal class TcpAsyncListener
{
    private readonly INetDriverServer m_Engine;

    private readonly ILogger m_Logger;

    protected readonly TimeSpan m_Timeout;

    private readonly int m_Port;

    private readonly bool m_NoIPv6;

    private Task m_ExecutionTask;

    private TcpListener m_Listener;

    public TcpAsyncListener(INetDriverServer engine, ILogger logger, int port, bool noIPv6, TimeSpan timeout)
    {
        m_Engine = engine;
        m_Logger = logger;
        m_Port = port;
        m_NoIPv6 = noIPv6;
        m_Timeout = timeout;
        m_ExecutionTask = null;
    }

    private void OnAccept(Socket socket)
    {
        m_Engine.RegisterConnection(socket);
    }

    private async Task Execute()
    {
        try
        {
            // With IPv6 enabled the listener binds to the IPv6 any-address; otherwise it binds to
            // the IPv4 any-address only.
            IPAddress ipAddress = (m_NoIPv6 ? IPAddress.Any : IPAddress.IPv6Any);
            m_Listener = new TcpListener(new IPEndPoint(ipAddress, m_Port));
            if (!m_NoIPv6)
            {
                // Dual mode lets the IPv6 socket also accept IPv4 clients.
                m_Listener.Server.DualMode = true;
            }

            m_Listener.Start();
            while (m_Engine.IsRunning)
            {
                try
                {
                    Socket obj = await m_Listener.AcceptSocketAsync();
                    OnAccept(obj);
                }
                catch (Exception ex)
                {
                    // A failed accept is logged and the loop continues, so one bad connection does
                    // not end listening.
                    m_Logger?.LogError($"Problem in the listener: {ex}");
                }
            }
        }
        catch (Exception ex2)
        {
            m_Logger?.LogCritical($"Listener execution failed: {ex2}");
        }
    }

    public void Start()
    {
        try
        {
            // Execute runs on the thread pool, so Start returns at once and its failures are
            // logged inside the loop.
            m_ExecutionTask = Task.Run(() => Execute());
        }
        catch (Exception arg)
        {
            m_Logger?.LogCritical($"Listener start failed: {arg}");
        }
    }

    public Task Stop()
    {
        m_Listener?.Stop();
        return m_ExecutionTask;
    }
}
