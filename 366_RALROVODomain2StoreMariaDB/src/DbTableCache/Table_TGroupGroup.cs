/*
 * Loads every link of t_group_group into row objects for DbTableBase; each link names a child and
 * a parent group by numeric id and Guid, plus an optional creation time. GetCurrentData calls
 * GetTransactionData with a null name. StoreData supplies the connection and transaction, and the
 * connection is closed afterwards only when no transaction is set.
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
    /// Each side of the link is carried as both numeric id and Guid, read from adjacent columns.
    /// </summary>
    class TableData_TGroupGroup : DbTableRowBase
    {
        public uint GroupChildId;
        public Guid GroupChild;
        public uint GroupParentId;
        public Guid GroupParent;
        /// <summary>
        /// Null when the column is NULL, as GetDateTimeIsNullDetect maps it.
        /// </summary>
        public DateTime? RelationCreated;
    }

    class Table_TGroupGroup : DbTableBase<TableData_TGroupGroup>
    {
        public Table_TGroupGroup( StoreData storeData, ILogger logger, StoreModulesConfig storeConfig ) : base( storeData, logger, storeConfig )
        {
        }

        protected override async Task<List<TableData_TGroupGroup>> GetCurrentData()
        {
            return await GetTransactionData( null );
        }

        /// <summary>
        /// Any number of rows, including none, comes back as a list. Nothing here filters duplicate
        /// links or links from a group to itself.
        /// </summary>
        protected override async Task<List<TableData_TGroupGroup>> GetTransactionData( string transaction )
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction activeTransacion = null;
            List<TableData_TGroupGroup> rowList = new List<TableData_TGroupGroup>();
            try
            {
                // Decided before GetConn so the finally block can keep a transaction's connection
                // open.
                isTransactionSet = m_StoreData.IsTransactionSet( transaction );
                Tuple<MySqlConnection, MySqlTransaction> connTran = m_StoreData.GetConn( transaction );
                conn = connTran.Item1;
                activeTransacion = connTran.Item2;

                // Ordinals 0 to 4 below match this column order.
                using ( MySqlCommand cmd = new MySqlCommand( "select `GroupChildId`, `GroupChild`, `GroupParentId`, `GroupParent`, `RelationCreated` from t_group_group", conn, activeTransacion ) )
                using ( MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait( false ) as MySqlDataReader )
                {
                    while ( await reader.ReadAsync() )
                    {
                        // Ids and Guids use plain getters, so only RelationCreated tolerates NULL.
                        rowList.Add( new TableData_TGroupGroup
                        {
                            GroupChildId = reader.GetUInt32( 0 ),
                            GroupChild = reader.GetGuid( 1 ),
                            GroupParentId = reader.GetUInt32( 2 ),
                            GroupParent = reader.GetGuid( 3 ),
                            RelationCreated = await reader.GetDateTimeIsNullDetect( 4 ),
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
                // Only MySqlException is converted to STORE_ERROR; other exception types leave
                // unchanged.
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
