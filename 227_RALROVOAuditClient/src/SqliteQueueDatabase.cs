/*
 * Keeps audit records in a local SQLite file as a queue ordered by auto-increment id. The
 * constructor creates the file's directory if needed, then the table, its index and any missing
 * columns. Writers go through SaveRecords, which is serialized by a lock and batched in a
 * transaction. A consumer reads the oldest rows with GetFirstRecordsAsync, then passes the
 * returned last id to DeleteFirstRecordsAsync to drop those same rows. Every method opens its own
 * connection from the stored connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.Audit.Shared;


namespace RALROVO.Audit.Client
{
	public class SqliteQueueDatabase : IQueueDatabase
	{
		private const string RecordsTableName = "records";
		private const string RecordsDetailsColumnName = "serializeddetails";
		private const string RecordsDomainColumnName = "domain";

		private const string CreateEventsTableQuery = "CREATE TABLE [records] ([id] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT, [timestamp] DATETIME NOT NULL, [projid] TEXT NULL, [user] TEXT NOT NULL, [category] TEXT NOT NULL, [formattingstr] TEXT NOT NULL, [serializedparameters] TEXT, [serializeddetails] TEXT, [domain] TEXT)";
		private const string CreateEventsTableIndexQuery = "CREATE INDEX [idx_records] ON [records]([id] ASC, [timestamp] ASC)";
		private const string AddTextColumnQuery = "ALTER TABLE '{0}' ADD COLUMN '{1}' TEXT";
		private const string InsertEventQueryTemplate = "INSERT INTO [records] ([timestamp], [user], [projid], [category], [formattingstr], [serializedparameters], [serializeddetails], [domain]) VALUES (@timestamp, @user, @projid, @category, @formattingstr, @serializedparameters, @serializeddetails, @domain)";
		private const string InsertMultipleEventsPart1Template = "INSERT INTO [records] ([timestamp], [user], [projid], [category], [formattingstr], [serializedparameters], [serializeddetails], [domain]) VALUES ";
		private const string InsertMultipleEventsPart2Template = " (@t,@u,@p,@c,@f,@s,@d,@o)";
		private const string SelectCountRecordsQuery = "SELECT COUNT(*) FROM [records]";
		private const string SelectFirstRecordsQuery = "SELECT [id], [timestamp], [user], [projid], [category], [formattingstr], [serializedparameters], [serializeddetails], [domain] FROM [records] ORDER BY [id] LIMIT {0}";
		private const string DeleteFirstRecordsQuery = "DELETE FROM [records] WHERE [id] <= {0}";

		private readonly ILogger m_Logger;
		private readonly string m_ConnectionString;
		private readonly object m_DbLock = new object();


		#region Constructor

		public SqliteQueueDatabase(string connectionString, ILoggerFactory loggerFactory)
		{
			if (String.IsNullOrEmpty(connectionString))
				throw new ArgumentNullException("ConnectionString to SQLite Audit database cannot be empty.");

			// Leading and trailing semicolons are trimmed so the split below yields no empty
			// segment.
			m_ConnectionString = connectionString.Trim(new char[] { ';' });
			m_Logger = loggerFactory?.CreateLogger<SqliteQueueDatabase>();

			// Splits "key=value" pairs at the first '=' only, so values may themselves contain
			// '='. Keys are matched case-insensitively. A segment without '=' throws, and so does
			// a key repeated in the string.
			var paramList = m_ConnectionString.Split(';').Select(t => t.Split(new char[] { '=' }, 2)).ToDictionary(t => t[0].Trim(), t => t[1].Trim(), StringComparer.InvariantCultureIgnoreCase);
			string dataSourcePath;

			if (paramList.TryGetValue("Data Source", out dataSourcePath))
			{
				string dir = Path.GetDirectoryName(dataSourcePath);
				// For "Data Source=data\audit.db" dir is "data" and is created if absent. A bare
				// file name gives an empty dir, and nothing is created.
				if (!String.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
				{
					try
					{
						Directory.CreateDirectory(dir);
					}
					catch (Exception ex)
					{
						throw new Exception($"Cannot create directory for SQLite audit database: '{dir}'.", ex);
					}
				}
			}

			InitializeDb();
		}

		#endregion


		#region DB creation

		/// <summary>
		/// The index script runs only when the table is created here, so an existing table keeps
		/// whatever indexes it already has.
		/// </summary>
		private void CreateTableIfDoesNotExist(SQLiteConnection connection, string tableName, string createTableScript, string createIndexScript)
		{
			bool createTable;
			using (var cmdGetTableInfo = new SQLiteCommand($"SELECT name FROM sqlite_master WHERE type='table' AND name='{tableName}'", connection))
			{
				object result = cmdGetTableInfo.ExecuteScalar();
				createTable = result == null || !tableName.Equals(result);
			}

			if (createTable)
			{
				using (var cmdCreateTable = new SQLiteCommand(createTableScript, connection))
				{
					cmdCreateTable.ExecuteNonQuery();
				}

				if (!String.IsNullOrWhiteSpace(createIndexScript))
				{
					using (var cmdCreateEventsTableIndex = new SQLiteCommand(createIndexScript, connection))
					{
						cmdCreateEventsTableIndex.ExecuteNonQuery();
					}
				}
			}
		}

		private void CreateColumnIfDoesNotExist(SQLiteConnection connection, string tableName, string columnName)
		{
			using (var cmdGetTableInfo = new SQLiteCommand($"SELECT name FROM sqlite_master WHERE type='table' AND name='{tableName}'", connection))
			{
				cmdGetTableInfo.CommandText = $"PRAGMA table_info({tableName})";

				using (SQLiteDataReader reader = cmdGetTableInfo.ExecuteReader())
				{
					int nameOrdinal = reader.GetOrdinal("Name");

					while (reader.Read())
					{
						if (reader.GetString(nameOrdinal).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
						{
							return;
						}
					}
				}
			}


			using (var cmdCreateColumn = new SQLiteCommand(string.Format(AddTextColumnQuery, tableName, columnName), connection))
			{
				cmdCreateColumn.ExecuteNonQuery();
			}
		}

		private void InitializeDb()
		{
			using (SQLiteConnection conn = new SQLiteConnection(m_ConnectionString))
			{
				conn.Open();

				// The table has to exist before its columns are checked.
				CreateTableIfDoesNotExist(conn, RecordsTableName, CreateEventsTableQuery, CreateEventsTableIndexQuery);

				CreateColumnIfDoesNotExist(conn, RecordsTableName, RecordsDetailsColumnName);
				CreateColumnIfDoesNotExist(conn, RecordsTableName, RecordsDomainColumnName);
			}
		}

		#endregion


		public void SaveRecords(List<AuditRecord> records)
		{
			// The lock only serializes saves made through this instance; reads and deletes do not
			// take it.
			lock (m_DbLock)
			{
				using (SQLiteConnection connection = new SQLiteConnection(m_ConnectionString))
				{
					connection.Open();
					SaveRecordsToDatabase(connection, RecordsTableName, records);
				}
			}
		}

		private void SaveRecordsToDatabase(SQLiteConnection connection, string tableName, List<AuditRecord> records)
		{
			SQLiteTransaction transaction = null;

			// A single record is saved without a transaction; two or more are inserted atomically.
			// An empty list inserts nothing.
			if (records.Count > 1)
				transaction = connection.BeginTransaction();

			try
			{
				// One command is reused for every row. Parameters are set by index, so their order
				// must match @t..@o in the VALUES clause.
				using (var cmdInsertRow = new SQLiteCommand(InsertMultipleEventsPart1Template + InsertMultipleEventsPart2Template, connection, transaction))
				{
					cmdInsertRow.Parameters.Add("@t", DbType.DateTime);
					cmdInsertRow.Parameters.Add("@u", DbType.String);
					cmdInsertRow.Parameters.Add("@p", DbType.String);
					cmdInsertRow.Parameters.Add("@c", DbType.String);
					cmdInsertRow.Parameters.Add("@f", DbType.String);
					cmdInsertRow.Parameters.Add("@s", DbType.String);
					cmdInsertRow.Parameters.Add("@d", DbType.String);
					cmdInsertRow.Parameters.Add("@o", DbType.String);

					for (int i = 0; i < records.Count; i++)
					{
						AuditRecord record = records[i];

						cmdInsertRow.Parameters[0].Value = record.Timestamp;
						// user, category and formattingstr are NOT NULL columns, so null values
						// are stored as empty strings.
						cmdInsertRow.Parameters[1].Value = record.User == null ? string.Empty : record.User;
						// Stored in the 36-character hyphenated "D" form that GetFirstRecordsAsync
						// reads back with ParseExact.
						cmdInsertRow.Parameters[2].Value = record.ProjectId.HasValue ? record.ProjectId.Value.ToString("D") : (object)null;
						cmdInsertRow.Parameters[3].Value = record.Category == null ? string.Empty : record.Category;
						cmdInsertRow.Parameters[4].Value = record.FormattingStr == null ? string.Empty : record.FormattingStr;
						cmdInsertRow.Parameters[5].Value = record.Parameters.SerializedPersistentParameters;
						cmdInsertRow.Parameters[6].Value = record.Details?.Serialize();
						cmdInsertRow.Parameters[7].Value = record.Domain;

						int rowCount = cmdInsertRow.ExecuteNonQuery();

						// Any count other than one aborts the loop, and the catch rolls back the
						// whole batch.
						if (rowCount != 1)
						{
							throw new Exception($"Saving single audit record to queue database failed (unexpected saved count: {rowCount}).");
						}
					}
				}

				transaction?.Commit();
			}
			catch (Exception ex)
			{
				transaction?.Rollback();
				throw new Exception("Failed to save audit records. Operation rollbacked.", ex);
			}
			finally
			{
				transaction?.Dispose();
			}
		}

		public async Task<long> GetTotalRecordCount()
		{
			using (SQLiteConnection conn = new SQLiteConnection(m_ConnectionString))
			{
				await conn.OpenAsync();

				using (var cmd = new SQLiteCommand(SelectCountRecordsQuery, conn))
				{
					return Convert.ToInt64(await cmd.ExecuteScalarAsync());
				}
			}
		}

		/// <summary>
		/// Returns up to count oldest rows by id, plus the id of the last one returned, or -1 when
		/// the table is empty. For example, with ids 5, 6 and 7 and a count of 2, it returns
		/// records 5 and 6 and the id 6.
		/// </summary>
		public async Task<Tuple<List<AuditRecord>, long>> GetFirstRecordsAsync(int count)
		{
			long lastReturnedRecordId = -1;
			List<AuditRecord> records = new List<AuditRecord>();

			using (SQLiteConnection conn = new SQLiteConnection(m_ConnectionString))
			{
				await conn.OpenAsync();

				string query = string.Format(SelectFirstRecordsQuery, count);

				using (var cmd = new SQLiteCommand(query, conn))
				{
					var reader = await cmd.ExecuteReaderAsync();

					while (await reader.ReadAsync())
					{
						// Reader ordinals follow the SELECT list: 0 id, 1 timestamp, 2 user, 3
						// projid, 4 category, 5 formattingstr, 6 serializedparameters, 7
						// serializeddetails, 8 domain.
						Guid? projectId = reader.IsDBNull(3) ? (Guid?) null : Guid.ParseExact(reader.GetString(3), "D");
						// A stored all-zero Guid is returned as no project.
						if (projectId == Guid.Empty)
							projectId = null;

						// Stored rows carry no source type or id, so records are rebuilt with null
						// for both.
						records.Add(AuditRecord.Create_FromSerializedPersistentParameters(
							sourceType: null,
							sourceId: null,
							projectId: projectId,
							time: reader.GetDateTime(1),
							domain: reader.IsDBNull(8) ? (string)null : reader.GetString(8),
							user: reader.IsDBNull(2) ? (string) null : reader.GetString(2),
							category: reader.IsDBNull(4) ? (string)null : reader.GetString(4),
							details: reader.IsDBNull(7) ? (string)null : reader.GetString(7),
							formattingStr: reader.IsDBNull(5) ? (string)null : reader.GetString(5),
							parameters: reader.IsDBNull(6) ? (string)null : reader.GetString(6)
							));

						lastReturnedRecordId = reader.GetInt64(0);
					}
				}

				return Tuple.Create(records, lastReturnedRecordId);
			}
		}

		/// <summary>
		/// Called with -1 it removes nothing, because AUTOINCREMENT ids start at 1.
		/// </summary>
		public async Task DeleteFirstRecordsAsync(long uptoId)
		{
			using (SQLiteConnection conn = new SQLiteConnection(m_ConnectionString))
			{
				await conn.OpenAsync();

				string query = string.Format(DeleteFirstRecordsQuery, uptoId);

				using (var cmd = new SQLiteCommand(query, conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
		}
	}
}
