/*
 * Common lifecycle for every store. Initialize takes a server id, connection string, logger
 * factory and stopping token, after which IsInitialized and Ping report its state. GetKey
 * identifies the store, and SetStatServer attaches statistics reporting.
 */
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    /// <summary>
    /// Base class for store.
    /// </summary>
    public interface IStore_Base: IDisposable
    {
        string GetKey();
        bool IsInitialized();
         void Initialize(string serverId, string connectionString, ILoggerFactory loggerFactory, CancellationToken applicationStoppingToken);
        Task<bool> Ping();
        void SetStatServer(StatServerClient StatServerClient, string StatServerId, ContextData[] statServerContextData);
    }
}
