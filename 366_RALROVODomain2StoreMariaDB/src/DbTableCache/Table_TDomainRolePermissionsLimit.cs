/*
 * Reads all of t_domain_role_permissions_limit into typed row objects for DbTableBase.
 * GetCurrentData hands off to GetTransactionData with a null name, so both share one reader loop,
 * one error mapping and one connection rule. The connection comes from the shared StoreData and is
 * closed here only when no transaction is set for the name.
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
    class Table_TDomainRolePermissionsLimit : DbTableBase<TableData_TDomainRolePermissionsLimit>
    {
        public Table_TDomainRolePermissionsLimit( StoreData storeData, ILogger logger, StoreModulesConfig storeConfig ) : base( storeData, logger, storeConfig )
        {
        }

        /// <summary>
        /// A null name means the read runs on whatever connection StoreData.GetConn gives when no
        /// transaction is named.
        /// </summary>
        protected override async Task<List<TableData_TDomainRolePermissionsLimit>> GetCurrentData()
        {
            return await GetTransactionData( null );
        }

        protected override async Task<List<TableData_TDomainRolePermissionsLimit>> GetTransactionData( string transaction )
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction activeTransacion = null;
            List<TableData_TDomainRolePermissionsLimit> rowList = new List<TableData_TDomainRolePermissionsLimit>();
            try
            {
                isTransactionSet = m_StoreData.IsTransactionSet( transaction );
                Tuple<MySqlConnection, MySqlTransaction> connTran = m_StoreData.GetConn( transaction );
                conn = connTran.Item1;
                activeTransacion = connTran.Item2;

                // The select's column order fixes ordinals 0 to 4 below, so moving a column means
                // renumbering the Get calls.
                using ( MySqlCommand cmd = new MySqlCommand( "select `DomainId`, `Domain`, `Role`, `PermissionId`, `Permission` from t_domain_role_permissions_limit", conn, activeTransacion ) )
                using ( MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait( false ) as MySqlDataReader )
                {
                    while ( await reader.ReadAsync() )
                    {
                        // Role is cast from the unsigned column with no range check, so a stored 9
                        // becomes (Role)9 even if no member has that value.
                        rowList.Add( new TableData_TDomainRolePermissionsLimit
                        {
                            DomainId = reader.GetUInt32( 0 ),
                            Domain = reader.GetGuid( 1 ),
                            Role = ( DomainInfoRole.DomainInfoRoleKeys_Role ) reader.GetUInt32( 2 ),
                            PermissionId = reader.GetUInt32( 3 ),
                            Permission = reader.GetGuid( 4 ),
                        } );
                    }
                    // An empty table yields an empty list, not null.
                    return rowList;
                }
            } 
            catch ( DomainException ) 
            {
                throw;
            }
            catch ( MySqlException excep )
            {
                // Driver errors become STORE_ERROR with the cause kept. DomainException is
                // rethrown above so it is not wrapped twice.
                throw new DomainException( DomainExceptionType.STORE_ERROR, excep );
            }
            finally
            {
                // A connection tied to a set transaction stays open for later statements in that
                // transaction.
                if ( !isTransactionSet && conn != null )
                {
                    conn.Close();
                    conn.Dispose();
                }
            }           
        }
    }
}
