/*
 * Reads the v_device view into TableData_VDevice rows for the DbTableBase cache. Unlike the
 * single-table classes, its constructor also hands the base an IDbTableBase array, partsOfDbView.
 * GetTransactionData gets a connection and transaction from StoreData, runs a single select and
 * maps columns by position, using the awaited null-detecting helpers for the nullable ones. It
 * wraps MySqlException as a STORE_ERROR DomainException and closes the connection only when
 * StoreData reports no set transaction for the name.
 */
using System;
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Extensions;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    // ReSharper disable once InconsistentNaming
    class TableData_VDevice : DbTableRowBase
    {
        public Guid Guid;
        public Guid User;
        public string DeviceIdentifier;
        public bool Enable;
        public string Description;
        /// <summary>
        /// Registered is read with plain GetDateTime, so unlike LastActivity and ValidTill, the
        /// view must supply a value for it.
        /// </summary>
        public DateTime Registered;
        public DateTime? LastActivity;
        public Guid Domain;
        public string Application;
        public string Platform;
        public DateTime? ValidTill;
    }

    // ReSharper disable once InconsistentNaming
    class Table_VDevice : DbTableBase<TableData_VDevice>
    {
        /// <summary>
        /// Takes the extra partsOfDbView array, which the single-table classes do not pass, and
        /// forwards it to the base constructor.
        /// </summary>
        public Table_VDevice(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig, IDbTableBase[] partsOfDbView) : base(storeData, logger, storeConfig, partsOfDbView)
        {
        }

        protected override async Task<List<TableData_VDevice>> GetCurrentData()
        {
            return await GetTransactionData(null);
        }

        protected override async Task<List<TableData_VDevice>> GetTransactionData(string transaction)
        {
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction p = null;
            var result = new List<TableData_VDevice>();
            try
            {
                isTransactionSet = m_StoreData.IsTransactionSet(transaction);
                var x = m_StoreData.GetConn(transaction);
                conn = x.Item1;
                p = x.Item2;

                using (var cmd = new MySqlCommand(
                    "select `Guid`, `User`, `DeviceIdentifier`, `Enable`, `Description`, `Registered`, `LastActivity`, `Domain`, `Application`, `Platform`, `ValidTill` from v_device", conn, p))
                {
                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                    {
                        while (await reader.ReadAsync())
                        {
                            // Columns 4, 6, 8, 9 and 10 go through the awaited IsNullDetect
                            // helpers; the others are read directly with no null check.
                            result.Add(new TableData_VDevice
                            {
                                Guid = reader.GetGuid(0),
                                User = reader.GetGuid(1),
                                DeviceIdentifier = reader.GetString(2),
                                Enable = reader.GetBoolean(3),
                                Description = await reader.GetStringIsNullDetect(4),
                                Registered = reader.GetDateTime(5),
                                LastActivity = await reader.GetDateTimeIsNullDetect(6),
                                Domain = reader.GetGuid(7),
                                Application = await reader.GetStringIsNullDetect(8),
                                Platform = await reader.GetStringIsNullDetect(9),
                                ValidTill =  await reader.GetDateTimeIsNullDetect(10),
                            });
                        }
                    }
                }

                return result;
            }
            catch (DomainException)
            {
                // A DomainException raised inside the read is passed on as is rather than wrapped
                // again as STORE_ERROR.
                throw;
            }
            catch (MySqlException exception)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, exception);
            }
            finally 
            {
                // https://dev.mysql.com/doc/connector-net/en/connector-net-programming-basic-connecting.html
                if(!isTransactionSet && conn != null)
                {
                    // Connections tied to a set transaction are left open here so later commands
                    // in that transaction can still use them.
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
    }
}
