/*
 * Creates and reads the SQLite control tables that record dynamic schemas, their versions and
 * projects, all through the SqliteAccess object passed to the constructor.
 * CreateOrUpdateSchemaAsync adds whichever of the three tables is missing. The other methods
 * insert, update and load rows in those tables, so they fail on a database where it has not run.
 * LoadSchemasAsync builds a Schemas collection from the schema rows, rebuilds and stores any
 * missing real definition, and then attaches version rows to their schemas. LoadProjectsAsync
 * loads the project rows and makes sure exactly one Guid.Empty project exists with id 1.
 */
using RALROVO.StructuredStorage.Shared;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Common;
using System.Threading;
using System.Collections.Generic;


namespace RALROVO.StructuredStorage.Engine.Sqlite
{
	public class SqliteControlSchema
	{
		/// <summary>
		/// These names are put into SQL text by interpolation inside backticks, not passed as
		/// parameters.
		/// </summary>
		public const string TableName_Schema = "_schema";
		public const string TableName_SchemaVersion = "_schema_version";
		public const string TableName_Project = "_project";


		/// <summary>
		/// Kept so that the Schemas and SqliteDynamicSchema objects built later get the same
		/// factory.
		/// </summary>
		private ILoggerFactory m_LoggerFactory;
		private ILogger m_Logger;
		private SqliteAccess m_DbAccess;


		public SqliteControlSchema(SqliteAccess dbAccess, ILoggerFactory loggerFactory)
		{
			m_DbAccess = dbAccess;
			m_LoggerFactory = loggerFactory;
			// A null factory leaves m_Logger null, and every log call uses ?. so logging is then
			// skipped.
			m_Logger = loggerFactory?.CreateLogger<SqliteControlSchema>();
		}

		/// <summary>
		/// Each table is checked on its own, so a database holding only some of them gets the rest;
		/// an existing table is left as it is and its columns are not compared.
		/// </summary>
		public async Task CreateOrUpdateSchemaAsync(CancellationToken cancellationToken)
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
			// json_real_def is nullable because CreateSchemaRecord inserts the row without it and
			// UpdateSchemaRecord fills it in afterwards.
			await m_DbAccess.CreateTableAsync(TableName_Schema,
					"`id` INTEGER PRIMARY KEY AUTOINCREMENT, "
					+ "`token` TEXT NOT NULL, "
					+ "`name` TEXT NOT NULL, "
					+ "`real_name` TEXT NOT NULL, "
					+ "`json_real_def` TEXT NULL ",
					cancellationToken);

			// Uniqueness is on the token and name pair, so the same name may appear under
			// different tokens.
			await m_DbAccess.CreateIndexAsync(TableName_Schema, "uk_schema__token_name", true,
				"`token`, `name`", cancellationToken);
		}

		private async Task CreateTable_SchemaVersionAsync(CancellationToken cancellationToken)
		{
			await m_DbAccess.CreateTableAsync(TableName_SchemaVersion,
					"`id` INTEGER PRIMARY KEY AUTOINCREMENT, "
					+ "`schema_id` INTEGER, "
					+ "`main_version` INTEGER NOT NULL, "
					+ "`auto_version` TEXT NOT NULL, "
					+ "`timestamp` INTEGER NOT NULL, "
					+ "`json_diff_def` TEXT NOT NULL, "
					+ "`json_full_def` TEXT NOT NULL, "
					+ $"FOREIGN KEY(`schema_id`) REFERENCES {TableName_Schema}(`id`) ",
					cancellationToken);

			// This unique key covers schema_id and the two version values, so a version pair cannot
			// repeat within one schema.
			await m_DbAccess.CreateIndexAsync(TableName_SchemaVersion, "uk_schema_version__versions", true,
				"`schema_id`, `main_version`, `auto_version`", cancellationToken);
		}

		private async Task CreateTable_ProjectAsync(CancellationToken cancellationToken)
		{
			// The unique index on project_id is what LoadProjectsAsync relies on to find one row
			// per project Guid.
			await m_DbAccess.CreateTableAsync(TableName_Project,
					"`id` INTEGER PRIMARY KEY AUTOINCREMENT, "
					+ "`project_id` TEXT ",
					cancellationToken);

			await m_DbAccess.CreateIndexAsync(TableName_Project, "uk_project__project_id", true,
				"`project_id`", cancellationToken);
		}

		private async Task<HashSet<String>> ListDynSchemaRealNamesAsync(CancellationToken cancellationToken)
		{
			try
			{
				// The set ignores case, so FindFreeRealNameForSchemaAsync treats "Orders" as taken
				// when "orders" already exists.
				var realNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
				using (var reader = await m_DbAccess.CreateCommandText($"SELECT real_name FROM `{TableName_Schema}`")
					.ExecuteReaderAsync(cancellationToken))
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
				// Any failure, including a failed read, is wrapped with UnknownFailure and the
				// original exception kept as the inner one.
				throw new StructuredStorageServerException(ex, StructuredStorageResultCode.UnknownFailure,
					$"List real names of dynamics schemas failed.");
			}
		}

		/// <summary>
		/// Returns the name itself when free, or else appends 2, 3, … until free; e.g. with
		/// "Orders" and "Orders2" taken, it tries Orders2 and then returns "Orders3".
		/// </summary>
		private async Task<String> FindFreeRealNameForSchemaAsync(String schemaName, CancellationToken cancellationToken)
		{
			var realNames = await ListDynSchemaRealNamesAsync(cancellationToken);
			if (!realNames.Contains(schemaName))
				return schemaName;

			var n = 2;
			String realName;
			do
			{
				realName = String.Format("{0}{1}", schemaName, n++);
			}
			while (realNames.Contains(realName));

			return realName;
		}

		public async Task<SchemaRecord> CreateSchemaRecord(Guid token, String name, CancellationToken cancellationToken)
		{
			String sqlCommandText = null;
			String realName = null;
			try
			{
				// The real name is chosen before the insert so that it can be stored in real_name.
				realName = await FindFreeRealNameForSchemaAsync(name, cancellationToken);

				// The second statement returns the rowid of the new row, which in SQLite is the
				// INTEGER PRIMARY KEY id.
				sqlCommandText = $"INSERT INTO `{TableName_Schema}`(token,name,real_name) VALUES(@token,@name,@real_name); SELECT LAST_INSERT_ROWID();";
				var command = m_DbAccess.CreateCommandText(sqlCommandText);
				// The Guid is stored as text; LoadSchemasAsync turns it back with
				// ConvertStringToGuid.
				command.Parameters.AddWithValue("@token", SqliteSchemaConv.ConvertGuidToString(token));
				command.Parameters.AddWithValue("@name", name);
				command.Parameters.AddWithValue("@real_name", realName);
				// Execute and get last inserted id
				var idValue = await command.ExecuteScalarAsync(cancellationToken);
				var schemaRec = new SchemaRecord()
				{
					Id = m_DbAccess.DBValueAsUlong(idValue),
					Token = token,
					Name = name,
					RealName = realName
				};
				m_Logger?.LogInformation("New schema created (Name: {0}, Token: {1:D})", name, token);
				return schemaRec;
			}
			catch (Exception ex)
			{
				throw new StructuredStorageServerException(ex, StructuredStorageResultCode.UnknownFailure,
					$"Failed creating schema record (RealName={realName}). SQL:\r\n{sqlCommandText}");
			}
		}

		public async Task UpdateSchemaRecord(ulong schemaId, SSSchemaDef realSchemaDef, CancellationToken cancellationToken)
		{
			String jsonRealDef = null;
			String sqlCommandText = null;
			try
			{
				// A null definition is stored as SQL NULL, which makes LoadSchemasAsync rebuild it
				// on the next load.
				jsonRealDef = realSchemaDef == null ? null : JsonConvert.SerializeObject(realSchemaDef, Formatting.Indented);
				sqlCommandText = $"UPDATE `{TableName_Schema}` SET json_real_def = @json_real_def WHERE id = @id";
				var command = m_DbAccess.CreateCommandText(sqlCommandText);
				// DBNull.Value is the ADO.NET value for SQL NULL in a parameter.
				if (jsonRealDef == null)
					command.Parameters.AddWithValue("@json_real_def", DBNull.Value);
				else
					command.Parameters.AddWithValue("@json_real_def", jsonRealDef);
				command.Parameters.AddWithValue("@id", schemaId);
				await command.ExecuteNonQueryAsync(cancellationToken);
				// Logs the SQL text and the JSON, not the id parameter.
				m_Logger?.LogInformation("Executed SQL: {0}\r\nRealJsonDef=\r\n{1}", sqlCommandText, jsonRealDef);
			}
			catch (Exception tex)
			{
				throw new StructuredStorageServerException(tex, StructuredStorageResultCode.UnknownFailure,
					$"Failed updating real schema definition. SQL:\r\n{sqlCommandText}");
			}
		}

		public async Task<SchemaVersionRecord> CreateSchemaVersionRecord(ulong schemaId, uint mainVersion, string autoVersion, String jsonDiffDef, String jsonFullDef, CancellationToken cancellationToken)
		{
			// This method has no try/catch, so database errors reach the caller unwrapped.
			var command = m_DbAccess.CreateCommandText($"INSERT INTO `{TableName_SchemaVersion}`(schema_id,main_version,auto_version,timestamp,json_diff_def,json_full_def) VALUES(@schema_id,@main_version,@auto_version,@now,@json_diff_def,@json_full_def); SELECT LAST_INSERT_ROWID(); ");
			command.Parameters.AddWithValue("@schema_id", schemaId);
			command.Parameters.AddWithValue("@main_version", mainVersion);
			command.Parameters.AddWithValue("@auto_version", autoVersion);
			// The timestamp is the current UTC time, converted the same way as a DateTime column
			// value.
			command.Parameters.AddWithValue("@now", SqliteSchemaConv.ConvertValueToRealValue(SSColumnType.DateTime, DateTime.UtcNow));
			command.Parameters.AddWithValue("@json_diff_def", jsonDiffDef);
			command.Parameters.AddWithValue("@json_full_def", jsonFullDef);
			// Execute and get last inserted id
			var idValue = await command.ExecuteScalarAsync(cancellationToken);
			// The returned record holds only the new id and the version key; the timestamp and the
			// JSON are not part of it.
			return new SchemaVersionRecord() { Id = m_DbAccess.DBValueAsUlong(idValue), VersionKey = new SchemaVersionKey(mainVersion, autoVersion), };
		}

		/// <summary>
		/// Drops every table whose name starts with the real name plus "_"; e.g. real name "Orders"
		/// gives the prefix "Orders_", which matches "Orders_items" but not "Orders2_items".
		/// StartsWith here is case-sensitive.
		/// </summary>
		public async Task DropSchemaTables(String realSchemaName, CancellationToken cancellationToken)
		{
			var schemaTablesPrefix = SSVerification.ValidateDatabaseName(realSchemaName) + "_";
			var tableNames = await m_DbAccess.ListTablesAsync(m_DbAccess.DatabaseName, cancellationToken);
			foreach (var tn in tableNames)
			{
				if (tn.StartsWith(schemaTablesPrefix))
				{
					await m_DbAccess.DropTableAsync(tn, cancellationToken);
				}
			}
		}

		public async Task<Schemas> LoadSchemasAsync(CancellationToken cancellationToken)
		{
			var schemas = new Schemas(m_LoggerFactory);

			// Ids of schema rows with no usable real definition, collected so they can be repaired
			// once all rows are loaded.
			var schemaIdsWithoutRealDef = new List<ulong>();
			// Load definitions of dynamic schemas
			using (var reader = await m_DbAccess.CreateCommandText($"SELECT id, token, name, real_name, json_real_def FROM `{TableName_Schema}`").ExecuteReaderAsync(cancellationToken))
			{
				while (await reader.ReadAsync(cancellationToken))
				{

					SchemaRecord schemaRecord = new SchemaRecord();
					schemaRecord.Id = m_DbAccess.DBValueAsUint(reader.GetValue(0));
					schemaRecord.Token = SqliteSchemaConv.ConvertStringToGuid(m_DbAccess.DBValueAsString(reader.GetValue(1)));
					schemaRecord.Name = m_DbAccess.DBValueAsString(reader.GetValue(2));
					schemaRecord.RealName = m_DbAccess.DBValueAsString(reader.GetValue(3));
					String jsonRealDef = m_DbAccess.DBValueAsString(reader.GetValue(4));
					// A NULL column becomes an empty string because Newtonsoft returns null for
					// empty input but throws on a null string; either way RealSchemaDef ends up
					// null.
					jsonRealDef = jsonRealDef == null ? String.Empty : jsonRealDef;
					schemaRecord.RealSchemaDef = JsonConvert.DeserializeObject<SSSchemaDef>(jsonRealDef);
					if (schemaRecord.RealSchemaDef == null)
					{
						schemaIdsWithoutRealDef.Add(schemaRecord.Id);
					}

					schemas.Add(schemaRecord);
				}
			}

			// Modernisation from previously used version
			if (schemaIdsWithoutRealDef.Count > 0)
			{
				// Load definitions of dynamic schemas                
				var dynamicSchema = new SqliteDynamicSchema(m_DbAccess, m_LoggerFactory);
				// Each missing definition is read from the dynamic schema, set in memory and
				// written back, so later loads find it in json_real_def.
				foreach (var schemaId in schemaIdsWithoutRealDef)
				{
					// Get schema record
					var schemaRecord = schemas.Get(schemaId);
					// An id that Get cannot resolve is skipped without error.
					if (schemaRecord != null)
					{
						var realDef = await dynamicSchema.ReadRealSchemaDefAsync(schemaRecord, cancellationToken);
						schemas.SetRealDef(schemaId, realDef);
						// Update schema record
						await UpdateSchemaRecord(schemaId, realDef, cancellationToken);
					}
				}
			}

			// Load versions of dynamic schemas
			using (var reader = await m_DbAccess.CreateCommandText($"SELECT schema_id, id, main_version, auto_version FROM `{TableName_SchemaVersion}`").ExecuteReaderAsync(cancellationToken))
			{
				while (await reader.ReadAsync(cancellationToken))
				{
					// Version rows are attached by looking up their schema id in the schemas
					// loaded above, which is why schemas are loaded first.
					UInt32 schemaId = m_DbAccess.DBValueAsUint(reader.GetValue(0));
					var schema = schemas.Get(schemaId);
					if (schema != null)
					{
						SchemaVersionRecord schemaVersion = default(SchemaVersionRecord);
						schemaVersion.Id = m_DbAccess.DBValueAsUlong(reader.GetValue(1));
						schemaVersion.VersionKey = new SchemaVersionKey(m_DbAccess.DBValueAsUint(reader.GetValue(2)), m_DbAccess.DBValueAsString(reader.GetValue(3)));

						// Versions are keyed by the schema's token and name, not by its numeric
						// id.
						schemas.AddVersion(new SchemaIdentityKey(schema.Token, schema.Name), schemaVersion);
					}
					else
					{
						// A version row whose schema_id matches no loaded schema stops the whole
						// load.
						throw new StructuredStorageServerException($"Inconsistent data");
					}
				}
			}

			return schemas;
		}

		public async Task<Projects> LoadProjectsAsync(CancellationToken cancellationToken)
		{
			// Pairs of row id and project Guid, handed to Projects.Init at the end.
			var valued = new List<Tuple<ulong, Guid>>();

			// Load project data
			using (var reader = await m_DbAccess.CreateCommandText($"SELECT id, project_id FROM `{TableName_Project}`").ExecuteReaderAsync(cancellationToken))
			{
				while (await reader.ReadAsync(cancellationToken))
				{
					var projectId = m_DbAccess.DBValueAsUlong(reader.GetValue(0));
					var projectGuid = SqliteSchemaConv.ConvertStringToGuid(m_DbAccess.DBValueAsString(reader.GetValue(1)));
					valued.Add(new Tuple<ulong, Guid>(projectId, projectGuid));
				}
			}

			// An empty table gets the special Guid.Empty project, which must receive id 1. With
			// AUTOINCREMENT a fresh table yields 1, but if rows were inserted and deleted earlier
			// the sequence continues, the id comes out larger and the check below throws.
			if (valued.Count == 0)
			{
				// Create empty project to already empty project table
				var command = m_DbAccess.CreateCommandText($"INSERT INTO `{TableName_Project}`(project_id) VALUES(@project_id); SELECT LAST_INSERT_ROWID(); ");
				command.Parameters.AddWithValue("@project_id", SqliteSchemaConv.ConvertGuidToString(Guid.Empty));
				// Execute and get last inserted id
				var idValue = await command.ExecuteScalarAsync();
				var id = m_DbAccess.DBValueAsUlong(idValue);
				if (id != 1ul)
				{
					throw new StructuredStorageServerException(StructuredStorageResultCode.UnknownFailure, $"First empty project obtained unexpected autoincremented id '{id}'.");
				}
				// Store just created id
				valued.Add(new Tuple<ulong, Guid>(id, Guid.Empty));
				// Logs the constant 1, which equals id once the check above has passed.
				m_Logger?.LogInformation("Special empty project with id:{0} was created.", 1ul);
			}
			else
			{
				// Collects the ids of rows whose Guid is Guid.Empty; e.g. rows (1, empty) and (2,
				// g) pass both checks, while (1, g) and (2, empty) fail the id check.
				var basedEmptyPorjectIds = valued.Where(o => o.Item2 == Guid.Empty).Select(o => o.Item1).ToArray();
				if (basedEmptyPorjectIds.Length > 1)
				{
					throw new StructuredStorageServerException(StructuredStorageResultCode.UnknownFailure, $"Table '{TableName_Project}' cannot contain more than one empty project.");
				}
				if (basedEmptyPorjectIds[0] != 1ul)
				{
					throw new StructuredStorageServerException(StructuredStorageResultCode.UnknownFailure,
						$"Empty project in table '{TableName_Project}' must has id equal to '{1ul}' and not '{basedEmptyPorjectIds[0]}'.");
				}
			}

			// The list given to Init always includes the Guid.Empty project with id 1, either just
			// created or already checked.
			var projects = new Projects();
			await projects.Init(valued, cancellationToken);
			return projects;
		}
	}
}
