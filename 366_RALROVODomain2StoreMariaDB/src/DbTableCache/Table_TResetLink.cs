/*
 * Loads every row of t_reset_link into row objects for DbTableBase. Each row holds a code, a user
 * and a user auth entry by numeric id and Guid, and an expiry time. GetCurrentData forwards to
 * GetTransactionData with a null transaction name. StoreData provides the connection, which is
 * closed here only when no transaction is set for that name.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.Extensions;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    /// <summary>
    /// Unlike the registration link row there is no domain field; a row is tied to a user and a
    /// user auth entry only.
    /// </summary>
    class TableData_TResetLink : DbTableRowBase
    {
        public string Code;
        public uint UserId;
        public Guid User;
        public uint UserAuthId;
        public Guid UserAuth;
        public DateTime ValidTo;
    }

    class Table_TResetLink : DbTableBase<TableData_TResetLink>
    {
        public Table_TResetLink( StoreData storeData, ILogger logger, StoreModulesConfig storeConfig ) : base( storeData, logger, storeConfig )
        {
        }

        protected override async Task<List<TableData_TResetLink>> GetCurrentData()
        {
            return await GetTransactionData( null );
        }

        /// <summary>
        /// Every row is returned, including any whose ValidTo has passed, since no filter is
        /// applied.
        /// </summary>
        protected override async Task<List<TableData_TResetLink>> GetTransactionData( string transaction )
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction activeTransacion = null;
            List<TableData_TResetLink> rowList = new List<TableData_TResetLink>();
            try
            {
                // Checked first so the finally block can keep a transaction's connection open.
                isTransactionSet = m_StoreData.IsTransactionSet( transaction );
                Tuple<MySqlConnection, MySqlTransaction> connTran = m_StoreData.GetConn( transaction );
                conn = connTran.Item1;
                activeTransacion = connTran.Item2;

                // Ordinals 0 to 5 below follow this column order.
                using ( MySqlCommand cmd = new MySqlCommand( "select `Code`, `UserId`, `User`, `UserAuthId`, `UserAuth`, `ValidTo` from t_reset_link", conn, activeTransacion ) )
                using ( MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait( false ) as MySqlDataReader )
                {
                    while ( await reader.ReadAsync() )
                    {
                        // All columns use plain getters, so a NULL in any of them throws rather
                        // than giving null.
                        rowList.Add( new TableData_TResetLink
                        {
                            Code = reader.GetString( 0 ),
                            UserId = reader.GetUInt32( 1 ),
                            User = reader.GetGuid( 2 ),
                            UserAuthId = reader.GetUInt32( 3 ),
                            UserAuth = reader.GetGuid( 4 ),
                            ValidTo = reader.GetDateTime( 5 ),
                        } );
                    }
                    return rowList;
                }
            } 
            catch ( DomainException ) 
            {
                throw;
            }
            catch ( MySqlException excep )
            {
                // Driver errors become STORE_ERROR with the cause kept, and other exceptions pass
                // through unchanged.
                throw new DomainException( DomainExceptionType.STORE_ERROR, excep );
            }
            finally
            {
                if ( !isTransactionSet && conn != null )
                {
                    conn.Close();
                    conn.Dispose();
                }
            }           
        }
    }
}
