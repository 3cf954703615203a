/*
 * Keeps the server's current state behind a lock so any thread can set, test or read it, and logs
 * each real change; it starts in ServerRunningWithoutImage.
 */
using Microsoft.Extensions.Logging;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Engine;

internal class ServerStateMachine
{
    private readonly object m_Lock = new object();

    private readonly ILogger m_Logger;

    private ServerState m_ServerState_ReqLock;

    public ServerStateMachine(ILogger logger)
    {
        m_Logger = logger;
        m_ServerState_ReqLock = ServerState.ServerRunningWithoutImage;
    }

    public void SetState(ServerState newState)
    {
        ServerState previousState;
        lock (m_Lock)
        {
            previousState = m_ServerState_ReqLock;
            m_ServerState_ReqLock = newState;
        }

        // The log is written after the lock is released, and setting the state it already has logs
        // nothing.
        if (previousState != newState)
        {
            m_Logger?.LogInformation($"Server state changed from {previousState} to {newState}");
        }
    }

    internal bool CheckState(ServerState desiredState)
    {
        lock (m_Lock)
        {
            return m_ServerState_ReqLock == desiredState;
        }
    }

    internal ServerState GetState()
    {
        lock (m_Lock)
        {
            return m_ServerState_ReqLock;
        }
    }
}
