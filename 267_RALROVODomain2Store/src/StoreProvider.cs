/*
 * Holds a single process-wide MariaDB-backed store and hands its data store to the Store methods.
 * Before creating that store, the private constructor copies Store's static stat-server settings
 * into MariaDB.Store. Those settings must therefore be set before the first GetProvider call, and
 * later changes are not copied.
 */
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;
using System;

namespace RALROVO.Domain2.Store
{
    internal class StoreProvider
    {
        private Shared.Api.I_DS_API_InternalStoreSys m_Store = null;
        private static StoreProvider m_StoreProvider = null;
        private static object m_constructorLock = new object();
        private StoreProvider()
        {
            try
            {
                MariaDB.Store.SaveMonitoringToStatServer_StoreExtraStats = Store.SaveMonitoringToStatServer_StoreExtraStats;
                MariaDB.Store.SaveMonitoringToStatServer_StoreExtraStatsFilter = Store.SaveMonitoringToStatServer_StoreExtraStatsFilter;
                MariaDB.Store.StatServerClient = Store.StatServerClient;
                MariaDB.Store.StatServerId = Store.StatServerId;
                MariaDB.Store.StatServerDataSource = Store.StatServerDataSource;
                MariaDB.Store.ContextData = Store.ContextData;
                m_Store = new MariaDB.Store();
                
            }
            catch (Shared.Exception.DomainException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UNKNOWN_ERROR, ex);
            }
        }
        /// <summary>
        /// Creation happens inside a lock, so concurrent first calls build only one instance. If
        /// the constructor throws, m_StoreProvider stays null and the next call tries again.
        /// </summary>
        internal static StoreProvider GetProvider()
        {
            lock (m_constructorLock)
            {
                if (m_StoreProvider == null)
                {
                    m_StoreProvider = new StoreProvider();
                }
            }
            return m_StoreProvider;
        }

        /// <summary>
        /// Forwards the module configuration and logger factory to the MariaDB store created in the
        /// constructor.
        /// </summary>
        internal void Initialize(StoreModulesConfig storeConfig, ILoggerFactory loggerFactory)
        {
            m_Store.Initialize(storeConfig, loggerFactory);
        }
        /// <summary>
        /// Asks the MariaDB store for its data store on every call; the Store methods call this
        /// once per operation instead of caching the result.
        /// </summary>
        internal Shared.Api.I_DS_API_InternalStore GetStore()
        {
            return m_Store.GetDataStore();
        }
        internal string GetVersionOfStore()
        {
           return m_Store.GetversionOfStore();
        }
    }
}
