/*
 * Loads every row of t_domain_contact_data into TableData_TDomainContactData objects. Each row is
 * one typed value attached to a contact. Connection ownership, the single unfiltered select and
 * the error wrapping follow the same pattern as the contact table.
 */
using RALROVO.Domain2.Shared.Config;
using static RALROVO.Domain2.Shared.DataModel.ContactInfoData;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	/// <summary>
	/// One typed value of a contact, with the contact given as both ContactId and the Contact Guid.
	/// </summary>
	internal class TableData_TDomainContactData : DbTableRowBase
	{
		public uint Id;
		public Guid Guid;
		public uint ContactId;
		public Guid Contact;
		public ContactInfoDataKeys_Type Type;
		public string Value;

		public TableData_TDomainContactData()
		{
		}
	}

	internal class Table_TDomainContactData : DbTableBase<TableData_TDomainContactData>
	{
		public Table_TDomainContactData(StoreData storeData, ILogger logger, StoreModulesConfig storeConfig) : base(storeData, logger, storeConfig)
		{
		}

		protected override async Task<List<TableData_TDomainContactData>> GetCurrentData()
		{
			return await GetTransactionData(null);
		}

		protected override async Task<List<TableData_TDomainContactData>> GetTransactionData(string transaction)
		{
			bool isTransactionSet = false;
			MySqlConnection conn = null;
			MySqlTransaction dbTransaction = null;
			List<TableData_TDomainContactData> result = new List<TableData_TDomainContactData>();
			try
			{
				isTransactionSet = m_StoreData.IsTransactionSet(transaction);
				var connResult = m_StoreData.GetConn(transaction);
				conn = connResult.Item1;
				dbTransaction = connResult.Item2;
				// The select names its columns in the order that the ordinal reads below expect:
				// Id 0, Guid 1, ContactId 2, Contact 3, Type 4, Value 5.
				using (MySqlCommand cmd = new MySqlCommand("select Id, `Guid`, `ContactId`, `Contact`, `Type`, `Value` from t_domain_contact_data", conn, dbTransaction))
				{
					using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
					{
						while (await reader.ReadAsync())
						{
							// Type is cast straight from its int, with no check against the enum
							// members; Value goes through the awaited GetStringIsNullDetect
							// helper.
							result.Add(new TableData_TDomainContactData()
							{
								Id = reader.GetUInt32(0)
								, Guid = reader.GetGuid(1)
								, ContactId = reader.GetUInt32(2)
								, Contact = reader.GetGuid(3)
								, Type = (ContactInfoDataKeys_Type)reader.GetInt32(4)
								, Value = await reader.GetStringIsNullDetect(5)
							});
						}
					}
				}

				return result;
			}
			catch (DomainException ex) { throw ex; }
			catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
			finally
			{
				if (!isTransactionSet)
				{
					if (conn != null)
					{
						conn.Close();
						conn.Dispose();
					}
				}
			}
		}
	}
}
