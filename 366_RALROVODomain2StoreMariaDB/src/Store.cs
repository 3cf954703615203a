/*
 * Implements the MariaDB store system entry point. Initialize must run first: it reads the
 * connection string, builds the StoreData cache with GetConn as its connection source, waits until
 * the database accepts a connection and can preload all tables. GetConn hands out either a fresh
 * connection or the one bound to a named transaction held by StoreData. GetDataStore exposes that
 * StoreData once it is set. The static fields steer statistics reporting in the operator classes
 * and are read independently of any instance.
 */
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Threading;

namespace RALROVO.Domain2.Store.MariaDB
{
    public class Store : I_DS_API_InternalStoreSys
    {

        string m_ConnString;
        StoreData m_storeData;
        ILogger m_Logger;

        #region static params with high priority - are set up sooner then constructor
        /// <summary>
        /// Read by StoreStatisticsOperatorBase.IsStatsEnabled; reporting happens only when this
        /// flag, StatServerClient and a non-empty StatServerId are all set.
        /// </summary>
        public static bool SaveMonitoringToStatServer_StoreExtraStats;
        /// <summary>
        /// Null or empty means every method is reported; otherwise only method names containing one
        /// of these substrings are reported.
        /// </summary>
        public static System.Collections.Generic.List<string> SaveMonitoringToStatServer_StoreExtraStatsFilter;
        public static RALROVO.StatServer.Shared.StatServerClient StatServerClient;
        public static string StatServerId;
        public static string StatServerDataSource;
        public static RALROVO.StatServer.Shared.ContextData[] ContextData;
        #endregion

        public Store()
        {
        }

        public void Initialize(StoreModulesConfig storeConfig, ILoggerFactory loggerFactory)
        {
            try
            {
                if (storeConfig == null)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "storeConfig is null");
                }

                m_Logger = loggerFactory?.CreateLogger<Store>();
                if (m_Logger == null)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "StoreMariaDB: logger is null");
                }

                m_ConnString = storeConfig.ConnectionStringMariaDb;

                // Must be assigned before the probe loop, because GetConn goes through
                // GetDataStore, which throws while m_storeData is null.
                m_storeData = new StoreData(GetConn, m_Logger, storeConfig);

                // Probes every 2 s. The sum passes 60000 only after the 31st failure (31 × 2000 =
                // 62000), so startup gives up after about a minute of sleeping and wraps the last
                // exception.
                int waitForMilisecondsSum = 0;
                MySqlConnection testConn = null;
                while (true)
                {
                    try
                    {
                        // A successful open is the whole test. Because break sits inside the try,
                        // the finally block still closes the probe connection.
                        testConn = GetConn(string.Empty, true).Item1;
                        break;
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogWarning(ex, " >> Store.MariaDB is waiting for database service ... ");
                        Thread.Sleep(2000);
                        waitForMilisecondsSum += 2000;
                        if (waitForMilisecondsSum > 60000)
                        {
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Store.MariaDB can't create connection to database. Operation timeout. Last Exception is oncluded.", ex);
                        }
                    }
                    finally
                    {
                        if (testConn != null)
                        {
                            testConn.Close();
                            testConn.Dispose();
                        }
                    }
                }

                // Optional preload of every registered table into the cache, timed and logged.
                if (storeConfig.InitAllTablesDataAfterStart)
                {
                    m_Logger.LogWarning("InitAllTablesDataAfterStart is set up, DB cache is going to fill up");
                    var batchStart = DateTime.UtcNow;
                    m_storeData.InitAllRegisteredTablesData();
                    m_Logger.LogWarning($"InitAllTablesDataAfterStart duration: {DateTime.UtcNow - batchStart}");
                }
            }
            catch (MySqlException e)
            {
                // Only MySqlException is wrapped here; DomainExceptions thrown above pass out
                // unchanged.
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Error during Store.MariaDB init!", e);
            }
        }
        public string GetversionOfStore()
        {
            return "16.08.2019";
        }
        internal Tuple<MySqlConnection, MySqlTransaction> GetConn(string transactionName, bool openConnIfClosed)
        {
            Tuple<MySqlConnection, MySqlTransaction> conn = null;
            // Without a transaction registered under this name, a new unopened connection with no
            // transaction is built. Otherwise StoreData's connection and transaction for that name
            // are reused.
            if (!GetDataStore().IsTransactionSet(transactionName))
            {
                conn = new Tuple<MySqlConnection, MySqlTransaction>(new MySqlConnection(m_ConnString), null);
            }
            else
            {
                conn = m_storeData.GetConnTransaction(transactionName);
            }

            if (openConnIfClosed)
            {
                // Opening and the OpenTransaction call happen only for a connection that is not
                // yet open, so an already open transaction connection is returned as it is.
                if (conn.Item1.State != System.Data.ConnectionState.Open)
                {
                    // Times the open as an "OpenConnection" call in the cache-layer statistics.
                    using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "OpenConnection", null))
                    {
                        conn.Item1.Open();
                    }
                    //is it a new open transaction?
                    if (!m_storeData.IsReadOnlyTransaction(transactionName))
                    {
                        m_storeData.OpenTransaction(transactionName);
                    }
                }
            }
            return conn;
        }

        /// <summary>
        /// Throws until Initialize has created the StoreData.
        /// </summary>
        public I_DS_API_InternalStore GetDataStore()
        {
            if (m_storeData == null)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Store.MariaDB is not initialized!");
            }
            return m_storeData as I_DS_API_InternalStore;
        }
    }
}
