/*
 * Creates and reads the SQLite control tables that record schemas, schema versions and projects,
 * and rebuilds the in-memory Schemas and Projects catalogs from them. CreateOrUpdateSchemaAsync
 * creates any missing control table together with its unique index. CreateSchemaRecord picks a
 * real name not yet in use, inserts the row and returns a record carrying the new rowid;
 * CreateSchemaVersionRecord does the same for versions. LoadSchemasAsync reads schema rows first,
 * fills in missing real definitions through SqliteDynamicSchema and writes them back, then
 * attaches version rows. Version rows can only be matched once their schema is loaded.
 */
using RALROVO.StructuredStorage.Shared;
using RALROVO.SCADA.Backend;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;

namespace RALROVO.StructuredStorage.Engine.Sqlite
{
	/// <summary>
	/// Sqlite control schema, contains definition for control tables.
	/// </summary>
	internal class SqliteControlSchema
	{
		#region Constants, shared
		internal const string TableName_Schema = "_schema";
		internal const string TableName_SchemaVersion = "_schema_version";
		internal const string TableName_Project = "_project";
		#endregion

		#region Field
		private ILoggerFactory m_LoggerFactory;
		private ILogger m_Logger;
		/// <summary>
		/// Every command and table operation in this class goes through this access object and its
		/// connection.
		/// </summary>
		private SqliteAccess m_DbAccess;
		#endregion

		#region Constructor
		public SqliteControlSchema(SqliteAccess dbAccess, ILoggerFactory loggerFactory)
		{
			m_DbAccess = dbAccess;
			m_LoggerFactory = loggerFactory;
			m_Logger = loggerFactory?.CreateLogger<SqliteControlSchema>();
		}
		#endregion

		#region Operations

		/// <summary>
		/// Only existence is checked; a table that already exists is left as it is, whatever its
		/// columns.
		/// </summary>
		internal async Task CreateOrUpdateSchemaAsync(CancellationToken cancellationToken)
		{
			if (!await m_DbAccess.FindTableAsync(m_DbAccess.DatabaseName, TableName_Schema, cancellationToken))
			{
				await CreateTable_SchemaAsync(cancellationToken);
			}
			if (!await m_DbAccess.FindTableAsync(m_DbAccess.DatabaseName, TableName_SchemaVersion, cancellationToken))
			{
				await CreateTable_SchemaVersionAsync(cancellationToken);
			}
			if (!await m_DbAccess.FindTableAsync(m_DbAccess.DatabaseName, TableName_Project, cancellationToken))
			{
				await CreateTable_ProjectAsync(cancellationToken);
			}
		}

		private async Task CreateTable_SchemaAsync(CancellationToken cancellationToken)
		{
			// json_real_def is nullable; NULL means the real definition has not been read yet,
			// which LoadSchemasAsync detects and fills in.
			await m_DbAccess.CreateTableAsync(TableName_Schema, "`id` INTEGER PRIMARY KEY AUTOINCREMENT, " +
				"`token` TEXT NOT NULL, " +
				"`name` TEXT NOT NULL, " +
				"`real_name` TEXT NOT NULL, " +
				"`json_real_def` TEXT NULL ",
				cancellationToken);
			// Unique over token and name, the same pair that forms SchemaIdentityKey in memory, so
			// inserting that pair twice fails in the database.
			await m_DbAccess.CreateIndexAsync(TableName_Schema, "uk_schema__token_name", true, "`token`, `name`", cancellationToken);
		}

		private async Task CreateTable_SchemaVersionAsync(CancellationToken cancellationToken)
		{
			await m_DbAccess.CreateTableAsync(TableName_SchemaVersion, "`id` INTEGER PRIMARY KEY AUTOINCREMENT, " +
				"`schema_id` INTEGER, " +
				"`main_version` INTEGER NOT NULL, " +
				"`auto_version` TEXT NOT NULL, " +
				"`timestamp` INTEGER NOT NULL, " +
				"`json_diff_def` TEXT NOT NULL, " +
				"`json_full_def` TEXT NOT NULL, " +
				$"FOREIGN KEY(`schema_id`) REFERENCES {TableName_Schema}(`id`) ",
				cancellationToken);
			// This unique index covers schema_id, main_version and auto_version, so the same
			// version pair cannot repeat within one schema.
			await m_DbAccess.CreateIndexAsync(TableName_SchemaVersion, "uk_schema_version__versions", true, "`schema_id`, `main_version`, `auto_version`", cancellationToken);
		}

		private async Task CreateTable_ProjectAsync(CancellationToken cancellationToken)
		{
			// The project Guid is stored as text; the unique index allows each text value only
			// once.
			await m_DbAccess.CreateTableAsync(TableName_Project, "`id` INTEGER PRIMARY KEY AUTOINCREMENT, " +
				"`project_id` TEXT ",
				cancellationToken);
			await m_DbAccess.CreateIndexAsync(TableName_Project, "uk_project__project_id", true, "`project_id`", cancellationToken);
		}

		/// <summary>
		/// Lists real names of all dynamic schemas.
		/// </summary>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		private async Task<HashSet<string>> ListDynSchemaRealNamesAsync(CancellationToken cancellationToken)
		{
			try
			{
				// Case-insensitive, so "Pump" and "pump" count as the same real name when
				// FindFreeRealNameForSchemaAsync looks for a free one.
				var realNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

				var sql = $"SELECT real_name FROM `{TableName_Schema}`";
				using (var reader = await m_DbAccess.CreateCommandText(sql).ExecuteReaderAsync(cancellationToken))
				{
					while (await reader.ReadAsync(cancellationToken))
					{
						realNames.Add(reader.GetString(0));
					}
				}
				return realNames;
			}
			catch (Exception ex)
			{
				// Any failure, including cancellation, surfaces as a DbAccessError that wraps the
				// original exception.
				throw new StructuredStorageServerException(ex, StructuredStorageResultCode.DbAccessError, $"List real names of dynamics schemas failed.");
			}
		}

		/// <summary>
		/// Returns the name unchanged if it is unused; otherwise appends 2, 3 and so on until the
		/// result is free. For example, with "pump" and "Pump2" taken, "Pump" yields "Pump3",
		/// because the set ignores case.
		/// </summary>
		private async Task<string> FindFreeRealNameForSchemaAsync(string schemaName, CancellationToken cancellationToken)
		{
			var usedRealNames = await ListDynSchemaRealNamesAsync(cancellationToken);
			if (!usedRealNames.Contains(schemaName))
			{
				return schemaName;
			}
			var sn = 2;
			string newSchemaName;
			do
			{
				newSchemaName = $"{schemaName}{sn}";
				sn++;
			}
			while (usedRealNames.Contains(newSchemaName));
			return newSchemaName;
		}

		/// <summary>
		/// The returned record has no real definition and no versions, and it is not added to any
		/// Schemas instance here; the Schemas summary asks callers to add it.
		/// </summary>
		internal async Task<SchemaRecord> CreateSchemaRecord(Guid token, string name, CancellationToken cancellationToken)
		{
			string sql = null;
			string realName = null;
			try
			{
				realName = await FindFreeRealNameForSchemaAsync(name, cancellationToken);
				// Two statements in one command; ExecuteScalar returns the first column of the
				// first row produced, which is the new rowid from the SELECT.
				sql = $"INSERT INTO `{TableName_Schema}`(token,name,real_name) VALUES(@token,@name,@real_name); SELECT LAST_INSERT_ROWID();";
				var cmd = m_DbAccess.CreateCommandText(sql);

				// Stored through ConvertGuidToString, the counterpart of the ConvertStringToGuid
				// call in LoadSchemasAsync.
				cmd.Parameters.AddWithValue("@token", SqliteSchemaConv.ConvertGuidToString(token));
				cmd.Parameters.AddWithValue("@name", name);
				cmd.Parameters.AddWithValue("@real_name", realName);

				var res = await cmd.ExecuteScalarAsync(cancellationToken);

				var schemaRecord = new SchemaRecord { Id = m_DbAccess.DBValueAsUlong(res), Token = token, Name = name, RealName = realName };
				m_Logger?.LogInformation("New schema created (Name: {0}, Token: {1:D})", name, token);
				return schemaRecord;
			}
			catch (Exception ex)
			{
				// sql and realName stay null if the failure happened before they were assigned, so
				// the message may show them empty.
				throw new StructuredStorageServerException(ex, StructuredStorageResultCode.DbAccessError, $"Failed creating schema record (RealName={realName}). SQL:\r\n{sql}");
			}
		}

		/// <summary>
		/// A null definition writes SQL NULL, marking the row as not yet read. An unknown id
		/// changes no row and raises no error.
		/// </summary>
		internal async Task UpdateSchemaRecord(ulong schemaId, SSSchemaDef realSchemaDef, CancellationToken cancellationToken)
		{
			string sql = null;
			try
			{
				// Indented JSON, later read back by LoadSchemasAsync through
				// JsonConvert.DeserializeObject.
				var jsonRealDef = realSchemaDef == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(realSchemaDef, Newtonsoft.Json.Formatting.Indented);
				sql = $"UPDATE `{TableName_Schema}` SET json_real_def = @json_real_def WHERE id = @id";
				var cmd = m_DbAccess.CreateCommandText(sql);

				if(jsonRealDef == null)
				{
					cmd.Parameters.AddWithValue("@json_real_def", System.DBNull.Value);
				}
				else
				{
					cmd.Parameters.AddWithValue("@json_real_def", jsonRealDef);
				}
				cmd.Parameters.AddWithValue("@id", schemaId);

				var rowsAffected = await cmd.ExecuteNonQueryAsync(cancellationToken);

				m_Logger?.LogInformation("Executed SQL: {0}\r\nRealJsonDef=\r\n{1}", sql, jsonRealDef);
			}
			catch (Exception ex)
			{
				throw new StructuredStorageServerException(ex, StructuredStorageResultCode.DbAccessError, $"Failed updating real schema definition. SQL:\r\n{sql}");
			}
		}

		/// <summary>
		/// There is no try/catch here, so database errors, such as a repeat of the same schema_id,
		/// main_version and auto_version pair, propagate unwrapped to the caller.
		/// </summary>
		internal async Task<SchemaVersionRecord> CreateSchemaVersionRecord(ulong schemaId, uint mainVersion, string autoVersion, string jsonDiffDef, string jsonFullDef, CancellationToken cancellationToken)
		{
			var sql = $"INSERT INTO `{TableName_SchemaVersion}`(schema_id,main_version,auto_version,timestamp,json_diff_def,json_full_def) VALUES(@schema_id,@main_version,@auto_version,@now,@json_diff_def,@json_full_def); SELECT LAST_INSERT_ROWID(); ";
			var cmd = m_DbAccess.CreateCommandText(sql);

			cmd.Parameters.AddWithValue("@schema_id", schemaId);
			cmd.Parameters.AddWithValue("@main_version", mainVersion);
			cmd.Parameters.AddWithValue("@auto_version", autoVersion);
			// The timestamp is the current UTC time, converted the same way as values of
			// SSColumnType.DateTime.
			cmd.Parameters.AddWithValue("@now", SqliteSchemaConv.ConvertValueToRealValue(SSColumnType.DateTime, DateTime.UtcNow));
			cmd.Parameters.AddWithValue("@json_diff_def", jsonDiffDef);
			cmd.Parameters.AddWithValue("@json_full_def", jsonFullDef);
			var res = await cmd.ExecuteScalarAsync(cancellationToken);
			return new SchemaVersionRecord { Id = m_DbAccess.DBValueAsUlong(res), VersionKey = new SchemaVersionKey(mainVersion, autoVersion) };
		}

		internal async Task DropSchemaTables(string realSchemaName, CancellationToken cancellationToken)
		{
			// Example: real name "Pump" gives the prefix "Pump_", which matches "Pump_data" but
			// not "Pump2_data". The comparison is case-sensitive.
			var schemaTablesPrefix = SSVerification.ValidateDatabaseName(realSchemaName) + "_";
			var tables = await m_DbAccess.ListTablesAsync(m_DbAccess.DatabaseName, cancellationToken);
			foreach (var tbl in tables)
			{
				if (tbl.StartsWith(schemaTablesPrefix))
				{
					await m_DbAccess.DropTableAsync(tbl, cancellationToken);
				}
			}
		}


		/// <summary>
		/// Runs three passes in order: read schema rows, fill in missing real definitions, then
		/// attach version rows to the schemas already loaded.
		/// </summary>
		internal async Task<Schemas> LoadSchemasAsync(CancellationToken cancellationToken)
		{
			var schemas = new Schemas(m_LoggerFactory);

			var schemaIdsWithoutRealDef = new List<ulong>();

			using (var reader = await m_DbAccess.CreateCommandText(string.Format("SELECT id, token, name, real_name, json_real_def FROM `{0}`", TableName_Schema)).ExecuteReaderAsync(cancellationToken))
			{
				while (await reader.ReadAsync(cancellationToken))
				{
					var schemaRecord = new SchemaRecord();
					schemaRecord.Id = m_DbAccess.DBValueAsUint(reader.GetValue(0));
					schemaRecord.Token = SqliteSchemaConv.ConvertStringToGuid(m_DbAccess.DBValueAsString(reader.GetValue(1)));
					schemaRecord.Name = m_DbAccess.DBValueAsString(reader.GetValue(2));
					schemaRecord.RealName = m_DbAccess.DBValueAsString(reader.GetValue(3));

					// A NULL column becomes an empty string before deserializing; whenever the
					// result is null, the schema id is queued for the second pass.
					var jsonRealDef = m_DbAccess.DBValueAsString(reader.GetValue(4)) ?? string.Empty;
					schemaRecord.RealSchemaDef = Newtonsoft.Json.JsonConvert.DeserializeObject<SSSchemaDef>(jsonRealDef);
					if (schemaRecord.RealSchemaDef == null)
					{
						schemaIdsWithoutRealDef.Add(schemaRecord.Id);
					}

					schemas.Add(schemaRecord);
				}
			}

			// This pass starts only after the first reader is disposed, so its UPDATE statements
			// do not run while that SELECT is still open.
			if (schemaIdsWithoutRealDef.Count > 0)
			{
				var dynSchema = new SqliteDynamicSchema(m_DbAccess, m_LoggerFactory);
				foreach (var schemaId in schemaIdsWithoutRealDef)
				{
					var schemaRecord = schemas.Get(schemaId);
					if (schemaRecord != null)
					{
						// Reads the definition from the database's actual tables, stores it in
						// memory, and persists it so later loads find it in json_real_def.
						var realSchemaDef = await dynSchema.ReadRealSchemaDefAsync(schemaRecord, cancellationToken);
						schemas.SetRealDef(schemaId, realSchemaDef);
						await UpdateSchemaRecord(schemaId, realSchemaDef, cancellationToken);
					}
				}
			}

			// Each version row must belong to a schema loaded above; an orphan row throws
			// "Inconsistent data" and aborts the whole load.
			using (var reader = await m_DbAccess.CreateCommandText(string.Format("SELECT schema_id, id, main_version, auto_version FROM `{0}`", TableName_SchemaVersion)).ExecuteReaderAsync(cancellationToken))
			{
				while (await reader.ReadAsync(cancellationToken))
				{
					var schemaId = m_DbAccess.DBValueAsUint(reader.GetValue(0));
					if (schemas.Get(schemaId) is SchemaRecord schemaRecord)
					{
						var schemaVersionRecord = new SchemaVersionRecord();
						schemaVersionRecord.Id = m_DbAccess.DBValueAsUlong(reader.GetValue(1));
						schemaVersionRecord.VersionKey = new SchemaVersionKey(m_DbAccess.DBValueAsUint(reader.GetValue(2)), m_DbAccess.DBValueAsString(reader.GetValue(3)));
						// The identity key is rebuilt from the record's token and name to reach
						// its dictionary entry.
						schemas.AddVersion(new SchemaIdentityKey(schemaRecord.Token, schemaRecord.Name), schemaVersionRecord);
					}
					else
					{
						throw new StructuredStorageServerException("Inconsistent data");
					}
				}
			}

			return schemas;
		}
		internal async Task<Projects> LoadProjectsAsync(CancellationToken cancellationToken)
		{
			var projectList = new List<Tuple<ulong, Guid>>();
			// All rows are collected first, so the Projects semaphore is taken only once, in
			// AddMultiple.
			using (var reader = await m_DbAccess.CreateCommandText(string.Format("SELECT id, project_id FROM `{0}`", TableName_Project)).ExecuteReaderAsync(cancellationToken))
			{
				while (await reader.ReadAsync(cancellationToken))
				{
					var id = m_DbAccess.DBValueAsUlong(reader.GetValue(0));
					var projectId = SqliteSchemaConv.ConvertStringToGuid(m_DbAccess.DBValueAsString(reader.GetValue(1)));
					projectList.Add(new Tuple<ulong, Guid>(id, projectId));
				}
			}

			var projects = new Projects();
			await projects.AddMultiple(projectList, cancellationToken);
			return projects;
		}

		#endregion
	}
}
