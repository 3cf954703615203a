/*
 * Loads every row of t_role_permissions_default into row objects for DbTableBase; each row gives a
 * permission state for a role and permission pair. GetCurrentData hands off to GetTransactionData
 * with a null transaction name. StoreData supplies the connection, which is closed here only when
 * no transaction is set.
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
    /// Has no domain columns. Role and State are enum values, and the permission is carried as
    /// numeric id and Guid.
    /// </summary>
    class TableData_TRolePermissionsDefault : DbTableRowBase
    {
        public DomainInfoRole.DomainInfoRoleKeys_Role Role;
        public uint PermissionId;
        public Guid Permission;
        public PermissionInfo.PermissionInfoKeys_State State;
    }

    class Table_TRolePermissionsDefault : DbTableBase<TableData_TRolePermissionsDefault>
    {
        public Table_TRolePermissionsDefault( StoreData storeData, ILogger logger, StoreModulesConfig storeConfig ) : base( storeData, logger, storeConfig )
        {
        }

        protected override async Task<List<TableData_TRolePermissionsDefault>> GetCurrentData()
        {
            return await GetTransactionData( null );
        }

        /// <summary>
        /// Reads the whole table with no filter, and an empty table returns an empty list.
        /// </summary>
        protected override async Task<List<TableData_TRolePermissionsDefault>> GetTransactionData( string transaction )
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction activeTransacion = null;
            List<TableData_TRolePermissionsDefault> rowList = new List<TableData_TRolePermissionsDefault>();
            try
            {
                // Must come before GetConn so the finally block knows whether to leave the
                // connection open for its transaction.
                isTransactionSet = m_StoreData.IsTransactionSet( transaction );
                Tuple<MySqlConnection, MySqlTransaction> connTran = m_StoreData.GetConn( transaction );
                conn = connTran.Item1;
                activeTransacion = connTran.Item2;

                // Ordinals 0 to 3 below follow this column order.
                using ( MySqlCommand cmd = new MySqlCommand( "select `Role`, `PermissionId`, `Permission`, `State` from t_role_permissions_default", conn, activeTransacion ) )
                using ( MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait( false ) as MySqlDataReader )
                {
                    while ( await reader.ReadAsync() )
                    {
                        // Role and State are both read unsigned and cast with no range check, so a
                        // stored 6 becomes (Role)6 even if no member defines it.
                        rowList.Add( new TableData_TRolePermissionsDefault
                        {
                            Role = ( DomainInfoRole.DomainInfoRoleKeys_Role ) reader.GetUInt32( 0 ),
                            PermissionId = reader.GetUInt32( 1 ),
                            Permission = reader.GetGuid( 2 ),
                            State = ( PermissionInfo.PermissionInfoKeys_State ) reader.GetUInt32( 3 ),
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
                // Only MySqlException is wrapped, as STORE_ERROR. DomainException was rethrown
                // unchanged, and other types pass through.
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
