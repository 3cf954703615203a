/*
 * Provides the MariaDB-backed store: the constructor reads the connection string from the
 * executable's app settings, builds the StoreData object with GetConn as its connection source,
 * and blocks until a probe connection to the database succeeds. GetConn either creates a new
 * connection or returns the connection and transaction that StoreData holds for a named
 * transaction, opening it on request and, for a transaction that is not read-only, asking
 * StoreData to open a transaction on it. The public static fields configure the statistics that
 * StoreStatisticsOperator reports around each database call.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using System;
using System.Configuration;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.StatServer.Shared;
using System.Diagnostics;
using MySql.Data.MySqlClient;

namespace RALROVO.Domain2.Store.MariaDB
{
    public class Store : I_DS_API_InternalStoreSys
    {
        #region Data Members
        private string m_ConnString;
        private StoreData m_storeData;

        public static bool SaveMonitoringToStatServer_StoreExtraStats;
        /// <summary>
        /// StatServerClient must be set and StatServerId must be non-empty before a
        /// StoreStatisticsOperator is created, or that operator reports nothing.
        /// </summary>
        public static StatServerClient StatServerClient;
        public static string StatServerId;
        /// <summary>
        /// When not null, these entries are added to the context of every statistics message that
        /// is sent.
        /// </summary>
        public static ContextData[] ContextData;
        #endregion


        #region Constructor
        public Store()
        {
            var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            try
            {
                m_ConnString = configFile.AppSettings.Settings["Store.MariaDB.ConnectionString"].Value;

                // StoreData receives GetConn as a delegate, so it gets its connections through
                // this class.
                m_storeData = new StoreData(GetConn);

                int elapsedTime = 0;
                MySqlConnection conn = null;
                // Retries every 2000 ms and checks elapsedTime after adding to it: 30 failures
                // reach exactly 60000, which is not greater, so it retries again; the 31st failure
                // reaches 62000 and throws, after about 62 s of sleeping.
                while (true)
                {
                    try
                    {
                        conn = GetConn(string.Empty, true).Item1;
                        break;
                    }
                    catch (System.Exception exc)
                    {
                        Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, 
                                                             System.Threading.Thread.CurrentThread.ManagedThreadId, " >> Store.MariaDB is waiting for database service ... ");
                        System.Threading.Thread.Sleep(2000);

                        elapsedTime += 2000;
                        if (elapsedTime > 60000)
                        {
                            throw new DomainException(DomainExceptionType.DbSystemUnknownError,
                                                      "Store.MariaDB can't create connection to database. Operation timeout. Last Exception is oncluded.", exc);
                        }
                    }
                    finally
                    {
                        // The probe connection only proves the database is reachable, so it is
                        // closed at once; conn is assigned only when GetConn succeeds.
                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }
                    }
                }
                
            }
            catch (MySqlException exc)
            {
                throw new DomainException(DomainExceptionType.DbSystemUnknownError, "Error during Store.MariaDB init!", exc);
            }
        }
        #endregion


        #region GetversionOfStore
        public string GetversionOfStore()
        {
            return "05.04.2019"; //Date
        }
        #endregion


        #region GetConn
        internal Tuple<MySqlConnection, MySqlTransaction> GetConn(string transactionName, bool openConnIfClosed)
        {
            Tuple<MySqlConnection, MySqlTransaction> conn = null;

            // If no transaction of that name is registered, the caller gets a new connection with
            // a null transaction and is responsible for disposing it.
            if (GetDataStore().IsTransactionSet(transactionName) == false)
            {
                conn = new Tuple<MySqlConnection, MySqlTransaction>(new MySqlConnection(m_ConnString), null);
            }
            else
            {
                conn = m_storeData.GetConnTransaction(transactionName);
            }

            // The connection is opened only when the caller asks and it is not already open; the
            // open is timed under the name OpenConnection.
            if (openConnIfClosed == true && conn.Item1.State != System.Data.ConnectionState.Open)
            {
                using (new StoreStatisticsOperator(transactionName, "OpenConnection"))          
                { 
                    conn.Item1.Open();
                }

                // StoreData gets the OpenTransaction call only when the connection had to be
                // opened here; an already open connection skips it.
                if (m_storeData.IsReadOnlyTransaction(transactionName) == false)
                {
                    m_storeData.OpenTransaction(transactionName);
                }    
            }

            return conn;
        }
        #endregion


        #region GetDataStore
        public I_DS_API_InternalStore GetDataStore()
        {
            return m_storeData;
        }
        #endregion
    }
}
