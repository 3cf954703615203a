/*
 * Loads every row of t_domain_user_role into row objects for DbTableBase; each row links a user to
 * a role inside a domain by numeric id and Guid. GetCurrentData reuses GetTransactionData with a
 * null name. The connection and transaction come from StoreData, and the connection is closed
 * afterwards only if no transaction is set for that name.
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
    /// Each user and domain is carried twice, as numeric id and as Guid, matching the paired
    /// columns read below.
    /// </summary>
    class TableData_TDomainUserRole : DbTableRowBase
    {
        public uint DomainId;
        public Guid Domain;
        public uint UserId;
        public Guid User;
        public DomainInfoRole.DomainInfoRoleKeys_Role Role;
        // Read only by StoreData.ApiReads's readers that nothing calls; no column fills it
        public Guid Group;
    }

    class Table_TDomainUserRole : DbTableBase<TableData_TDomainUserRole>
    {
        public Table_TDomainUserRole( StoreData storeData, ILogger logger, StoreModulesConfig storeConfig ) : base( storeData, logger, storeConfig )
        {
        }

        protected override async Task<List<TableData_TDomainUserRole>> GetCurrentData()
        {
            return await GetTransactionData( null );
        }

        /// <summary>
        /// Returns one object per table row, and driver errors come out as DomainException
        /// STORE_ERROR.
        /// </summary>
        protected override async Task<List<TableData_TDomainUserRole>> GetTransactionData( string transaction )
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction activeTransacion = null;
            List<TableData_TDomainUserRole> rowList = new List<TableData_TDomainUserRole>();
            try
            {
                // Checked before GetConn so the finally block can tell a transaction's connection,
                // which must stay open, from one opened just for this read.
                isTransactionSet = m_StoreData.IsTransactionSet( transaction );
                Tuple<MySqlConnection, MySqlTransaction> connTran = m_StoreData.GetConn( transaction );
                conn = connTran.Item1;
                activeTransacion = connTran.Item2;

                // Ordinals 0 to 4 below follow this column order.
                using ( MySqlCommand cmd = new MySqlCommand( "select `DomainId`, `Domain`, `UserId`, `User`, `Role` from t_domain_user_role", conn, activeTransacion ) )
                using ( MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait( false ) as MySqlDataReader )
                {
                    while ( await reader.ReadAsync() )
                    {
                        // Role takes the unsigned column value cast straight to the enum, so a
                        // value of 4 stays 4 whether or not a member defines it.
                        rowList.Add( new TableData_TDomainUserRole
                        {
                            DomainId = reader.GetUInt32( 0 ),
                            Domain = reader.GetGuid( 1 ),
                            UserId = reader.GetUInt32( 2 ),
                            User = reader.GetGuid( 3 ),
                            Role = ( DomainInfoRole.DomainInfoRoleKeys_Role ) reader.GetUInt32( 4 ),
                        } );
                    }
                    // Returning inside the using disposes the reader and command before the
                    // finally block closes the connection.
                    return rowList;
                }
            } 
            catch ( DomainException ) 
            {
                throw;
            }
            catch ( MySqlException excep )
            {
                // MySqlException is wrapped as STORE_ERROR. DomainException was rethrown as is,
                // and other exception types pass through.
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
