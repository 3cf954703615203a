/*
 * Keeps one lazily created, process-wide StoreProvider that wraps the MariaDB store and hands out
 * its data-store interface and version. GetProvider creates the instance under a lock the first
 * time, and the constructor copies the statistics settings from Store onto the MariaDB store
 * before building it.
 */
using System;
using RALROVO.Domain2.Shared.Api;

namespace RALROVO.Domain2.Store
{
    internal class StoreProvider
    {
        #region Variables
        private static object m_constructorLock = new object();
        #endregion
        #region Properties
        #endregion
        /// <summary>
        /// Get <seealso cref="Domain2.Store.StoreProvider"/> class
        /// </summary>
        /// <returns>New or exiting <seealso cref="Domain2.Store.StoreProvider"/></returns>
        internal static StoreProvider GetProvider()
        {
            // The lock is taken on every call, not only the first, so concurrent first callers
            // cannot create two instances.
            lock (m_constructorLock)
            {
                if (m_StoreProvider == null)
                {
                    // If the constructor throws, the field stays null and the next call tries
                    // again.
                    m_StoreProvider = new StoreProvider();
                }
            }

            return m_StoreProvider;
        }
        /// <summary>
        /// Get Store
        /// </summary>
        /// <returns><seealso cref="Domain2.Shared.Api.I_DS_API_InternalStore"/></returns>
        internal Domain2.Shared.Api.I_DS_API_InternalStore GetStore()
        {
            return m_Store.GetDataStore();
        }
        /// <summary>
        /// Get store version
        /// </summary>
        /// <returns>Version of store</returns>
        internal string GetVersionOfStore()
        {
            return this.m_Store.GetversionOfStore();
        }

        #region Ctor
        /// <summary>
        /// Private <seealso cref="Domain2.Store.StoreProvider"/> constructor
        /// </summary>
        private StoreProvider()
        {
            try
            {
                // These statics are assigned before the MariaDB store is created, so they are
                // already set when its constructor runs.
                RALROVO.Domain2.Store.MariaDB.Store.StatServerClient = Store.StatServerClient;
                RALROVO.Domain2.Store.MariaDB.Store.StatServerId = Store.StatServerId;
                RALROVO.Domain2.Store.MariaDB.Store.ContextData = Store.ContextData;

                this.m_Store = new RALROVO.Domain2.Store.MariaDB.Store();
            }
            catch (RALROVO.Domain2.Shared.Exception.DomainException domainEx)
            {
                throw domainEx;
            }
            catch (Exception ex)
            {
                // Failures other than DomainException are wrapped as StoreGeneralError.
                throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.StoreGeneralError, ex);
            }
        }
        #endregion
        #region Members
        private RALROVO.Domain2.Shared.Api.I_DS_API_InternalStoreSys m_Store;

        private static StoreProvider m_StoreProvider;
        #endregion
    }
}
