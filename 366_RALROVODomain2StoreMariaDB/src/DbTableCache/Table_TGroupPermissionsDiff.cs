/*
 * Loads every row of t_group_permissions_diff into row objects for DbTableBase; each row ties a
 * group and a permission within a domain to a permission state. GetCurrentData forwards to
 * GetTransactionData with a null transaction name. Connection and transaction come from StoreData,
 * and the connection is closed afterwards only when no transaction is set for that name.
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
    /// Group, permission and domain each appear as a numeric id and a Guid. State is the only field
    /// not paired this way.
    /// </summary>
    class TableData_TGroupPermissionsDiff : DbTableRowBase
    {
        public uint GroupId;
        public Guid Group;
        public uint PermissionId;
        public Guid Permission;
        public uint DomainId;
        public Guid Domain;
        public PermissionInfo.PermissionInfoKeys_State State;
    }

    class Table_TGroupPermissionsDiff : DbTableBase<TableData_TGroupPermissionsDiff>
    {
        public Table_TGroupPermissionsDiff( StoreData storeData, ILogger logger, StoreModulesConfig storeConfig ) : base( storeData, logger, storeConfig )
        {
        }

        protected override async Task<List<TableData_TGroupPermissionsDiff>> GetCurrentData()
        {
            return await GetTransactionData( null );
        }

        /// <summary>
        /// Reads the whole table in one pass with no filter, so every domain's rows come back
        /// together.
        /// </summary>
        protected override async Task<List<TableData_TGroupPermissionsDiff>> GetTransactionData( string transaction )
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction activeTransacion = null;
            List<TableData_TGroupPermissionsDiff> rowList = new List<TableData_TGroupPermissionsDiff>();
            try
            {
                // Must precede GetConn so the finally block can tell whether the connection
                // belongs to a set transaction.
                isTransactionSet = m_StoreData.IsTransactionSet( transaction );
                Tuple<MySqlConnection, MySqlTransaction> connTran = m_StoreData.GetConn( transaction );
                conn = connTran.Item1;
                activeTransacion = connTran.Item2;

                // Ordinals 0 to 6 below follow this column order.
                using ( MySqlCommand cmd = new MySqlCommand( "select `GroupId`, `Group`, `PermissionId`, `Permission`, `DomainId`, `Domain`, `State` from t_group_permissions_diff", conn, activeTransacion ) )
                using ( MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait( false ) as MySqlDataReader )
                {
                    while ( await reader.ReadAsync() )
                    {
                        // State is read as an unsigned number and cast straight to the enum, so a
                        // stored 5 becomes (State)5 whether or not a member has that value.
                        rowList.Add( new TableData_TGroupPermissionsDiff
                        {
                            GroupId = reader.GetUInt32( 0 ),
                            Group = reader.GetGuid( 1 ),
                            PermissionId = reader.GetUInt32( 2 ),
                            Permission = reader.GetGuid( 3 ),
                            DomainId = reader.GetUInt32( 4 ),
                            Domain = reader.GetGuid( 5 ),
                            State = ( PermissionInfo.PermissionInfoKeys_State ) reader.GetUInt32( 6 ),
                        } );
                    }
                    // An empty table gives an empty list.
                    return rowList;
                }
            } 
            catch ( DomainException ) 
            {
                throw;
            }
            catch ( MySqlException excep )
            {
                // The driver error is kept as the cause of the STORE_ERROR.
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
