/*
 * Declares what every store shares: a key, initialization with server id, connection string,
 * logging, stopping token and history flag, an initialized check, an async ping and statistics
 * server settings.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

using RALROVO.StatServer.Shared;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    public interface IStore_Base : IDisposable
    {
        string GetKey();
        bool IsInitialized();
        void Initialize(string serverId, string connectionString, ILoggerFactory loggerFactory, CancellationToken applicationStoppingToken, bool writeStatesHistory);
        Task<bool> Ping();

        void SetStatServer(StatServerClient StatServerClient, string StatServerId, ContextData[] statServerContextData, string dataSource);
    }
}
