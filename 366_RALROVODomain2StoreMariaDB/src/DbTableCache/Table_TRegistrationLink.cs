/*
 * Loads every row of t_registration_link into row objects for DbTableBase. Each row holds a code,
 * the domain and user by id and Guid, an expiry time and a type string. GetCurrentData hands off
 * to GetTransactionData with a null name. StoreData provides the connection, which is closed
 * afterwards only when no transaction is set for that name.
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
    /// Every field is read with a plain getter, so none is nullable, and ValidTo is a plain
    /// DateTime.
    /// </summary>
    class TableData_TRegistrationLink : DbTableRowBase
    {
        public string Code;
        public uint DomainId;
        public Guid Domain;
        public uint UserId;
        public Guid User;
        public DateTime ValidTo;
        public string Type;
    }

    class Table_TRegistrationLink : DbTableBase<TableData_TRegistrationLink>
    {
        public Table_TRegistrationLink( StoreData storeData, ILogger logger, StoreModulesConfig storeConfig ) : base( storeData, logger, storeConfig )
        {
        }

        protected override async Task<List<TableData_TRegistrationLink>> GetCurrentData()
        {
            return await GetTransactionData( null );
        }

        /// <summary>
        /// Returns rows whatever their ValidTo, so nothing here drops expired links.
        /// </summary>
        protected override async Task<List<TableData_TRegistrationLink>> GetTransactionData( string transaction )
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction activeTransacion = null;
            List<TableData_TRegistrationLink> rowList = new List<TableData_TRegistrationLink>();
            try
            {
                // Set before the connection is taken so the finally block can leave a
                // transaction's connection open.
                isTransactionSet = m_StoreData.IsTransactionSet( transaction );
                Tuple<MySqlConnection, MySqlTransaction> connTran = m_StoreData.GetConn( transaction );
                conn = connTran.Item1;
                activeTransacion = connTran.Item2;

                // Ordinals 0 to 6 below follow this order, with Code first.
                using ( MySqlCommand cmd = new MySqlCommand( "select `Code`, `DomainId`, `Domain`, `UserId`, `User`, `ValidTo`, `Type` from t_registration_link", conn, activeTransacion ) )
                using ( MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait( false ) as MySqlDataReader )
                {
                    while ( await reader.ReadAsync() )
                    {
                        // Code, ValidTo and Type use plain getters, so a NULL in any of them
                        // throws instead of yielding null.
                        rowList.Add( new TableData_TRegistrationLink
                        {
                            Code = reader.GetString( 0 ),
                            DomainId = reader.GetUInt32( 1 ),
                            Domain = reader.GetGuid( 2 ),
                            UserId = reader.GetUInt32( 3 ),
                            User = reader.GetGuid( 4 ),
                            ValidTo = reader.GetDateTime( 5 ),
                            Type = reader.GetString( 6 ),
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
                // MySqlException becomes STORE_ERROR, while DomainException was rethrown unchanged
                // above.
                throw new DomainException( DomainExceptionType.STORE_ERROR, excep );
            }
            finally
            {
                // A connection opened only for this read is closed and disposed here.
                if ( !isTransactionSet && conn != null )
                {
                    conn.Close();
                    conn.Dispose();
                }
            }           
        }
    }
}
