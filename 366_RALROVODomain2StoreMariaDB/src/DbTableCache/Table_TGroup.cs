/*
 * Loads every row of t_group into TableData_TGroup objects, one per group with its domain, name,
 * description, state, validity and audit stamps. GetCurrentData hands off to GetTransactionData
 * with a null transaction name. Required columns use the plain reader getters, while nullable ones
 * go through the awaited IsNullDetect extension helpers into nullable fields. The connection from
 * StoreData is closed at the end only when no transaction is set.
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
    /// The nullable fields mirror the columns the loader reads through IsNullDetect helpers. Id,
    /// Guid, DomainId, Domain, Name and State are read without a null check.
    /// </summary>
    class TableData_TGroup : DbTableRowBase
    {
        public uint Id;
        public Guid Guid;
        public uint DomainId;
        public Guid Domain;
        public string Name;
        public string Description;
        public GroupDetail.GroupDetailKeys_State State;
        public DateTime? ValidTo;
        public Guid? Creator;
        public uint? CreatorId;
        public DateTime? Created;
        public Guid? LastUpdater;
        public uint? LastUpdaterId;
        public DateTime? LastUpdate;
        public DateTime? DeleteAfter;
    }

    class Table_TGroup : DbTableBase<TableData_TGroup>
    {
        public Table_TGroup( StoreData storeData, ILogger logger, StoreModulesConfig storeConfig ) : base( storeData, logger, storeConfig )
        {
        }

        protected override async Task<List<TableData_TGroup>> GetCurrentData()
        {
            return await GetTransactionData( null );
        }

        /// <summary>
        /// Each row costs one awaited ReadAsync plus nine awaited null-detecting reads, and an
        /// empty table yields an empty list.
        /// </summary>
        protected override async Task<List<TableData_TGroup>> GetTransactionData( string transaction )
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction activeTransacion = null;
            List<TableData_TGroup> rowList = new List<TableData_TGroup>();
            try
            {
                // Must be read before the connection so the finally block knows whether the
                // connection belongs to a set transaction.
                isTransactionSet = m_StoreData.IsTransactionSet( transaction );
                Tuple<MySqlConnection, MySqlTransaction> connTran = m_StoreData.GetConn( transaction );
                conn = connTran.Item1;
                activeTransacion = connTran.Item2;

                // Ordinals 0 to 14 below follow this column order, so inserting a column in the
                // middle shifts every later index.
                using ( MySqlCommand cmd = new MySqlCommand( "select Id, `Guid`, `DomainId`, `Domain`, `Name`, `Description`, `State`, `ValidTo`, `Creator`, `CreatorId`, `Created`, `LastUpdater`, `LastUpdaterId`, `LastUpdate`, `DeleteAfter` from t_group", conn, activeTransacion ) )
                using ( MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait( false ) as MySqlDataReader )
                {
                    while ( await reader.ReadAsync() )
                    {
                        // Name and State use plain getters, so a NULL there throws instead of
                        // becoming null. State is read as signed GetInt32 before the enum cast,
                        // with no range check.
                        rowList.Add( new TableData_TGroup
                        {
                            Id = reader.GetUInt32( 0 ),
                            Guid = reader.GetGuid( 1 ),
                            DomainId = reader.GetUInt32( 2 ),
                            Domain = reader.GetGuid( 3 ),
                            Name = reader.GetString( 4 ),
                            Description = await reader.GetStringIsNullDetect( 5 ),
                            State = ( GroupDetail.GroupDetailKeys_State ) reader.GetInt32( 6 ),
                            ValidTo = await reader.GetDateTimeIsNullDetect( 7 ),
                            Creator = await reader.GetGuidIsNullDetect( 8 ),
                            CreatorId = await reader.GetUintIsNullDetect( 9 ),
                            Created = await reader.GetDateTimeIsNullDetect( 10 ),
                            LastUpdater = await reader.GetGuidIsNullDetect( 11 ),
                            LastUpdaterId = await reader.GetUintIsNullDetect( 12 ),
                            LastUpdate = await reader.GetDateTimeIsNullDetect( 13 ),
                            DeleteAfter = await reader.GetDateTimeIsNullDetect( 14 ),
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
                // Wrapping keeps the MySqlException as the cause under STORE_ERROR.
                throw new DomainException( DomainExceptionType.STORE_ERROR, excep );
            }
            finally
            {
                // A transaction's connection is left open here so later statements in the same
                // transaction can still use it.
                if ( !isTransactionSet && conn != null )
                {
                    conn.Close();
                    conn.Dispose();
                }
            }           
        }
    }
}
