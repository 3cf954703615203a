using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using RALROVO.StructuredStorage.Shared;
using System.Collections.ObjectModel;

namespace RALROVO.StructuredStorage.Engine.Sqlite
{
    public class SqliteDynamicSchema
    {
        /// <summary>
        /// Real name of the extra column added to each created table. The reader skips columns and
        /// index columns with this name, so it never appears in logical definitions.
        /// </summary>
        public const string ColumnName_Project = "_project";

        public class RealTableIndexes
        {
            public string IndexName;
            public bool Unique;
        }

        private ILoggerFactory m_LoggerFactory;
        private ILogger m_Logger;
        private SqliteAccess m_DbAccess;
        private SqliteControlSchema m_ControlSchema;

        public SqliteDynamicSchema(SqliteAccess dbAccess, ILoggerFactory loggerFactory)
        {
            this.m_DbAccess = dbAccess;
            this.m_LoggerFactory = loggerFactory;
            this.m_Logger = loggerFactory != null ? loggerFactory.CreateLogger<SqliteDynamicSchema>() : null;
            this.m_ControlSchema = new SqliteControlSchema(dbAccess, loggerFactory);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL string literal; null stays
        /// null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Doubles backticks so the value can sit inside a `...` quoted identifier; null stays
        /// null.
        /// </summary>
        private static string EscapeSqlIdentifier(string value)
        {
            return value?.Replace("`", "``");
        }

        public async Task<SSSchemaDef> ReadRealSchemaDefAsync(SchemaRecord schemaRecord, CancellationToken cancellationToken)
        {
            // Case-insensitive, so Add throws if two real tables convert to logical names that
            // differ only in case.
            Dictionary<string, SSTableDef> tableDefs = new Dictionary<string, SSTableDef>(StringComparer.OrdinalIgnoreCase);

            // Selects tables whose names start with the schema's real name followed by a literal
            // underscore. The backslash ESCAPE keeps that underscore from acting as LIKE's
            // single-character wildcard.
            DbDataReader tablesReader = await m_DbAccess.CreateCommandText(string.Format("SELECT name FROM {0}.sqlite_master where type = 'table' and name LIKE '{1}\\_%' ESCAPE '\\';", m_DbAccess.DatabaseName, EscapeSqlLiteral(schemaRecord.RealName))).ExecuteReaderAsync(cancellationToken);
            using (tablesReader)
            {
                while (await tablesReader.ReadAsync(cancellationToken))
                {
                    string tableName = SqliteSchemaConv.ConvertTableNameFromRealName(m_DbAccess.DBValueAsString(tablesReader.GetValue(0)));
                    tableDefs.Add(tableName, new SSTableDef(tableName));
                }
            }

            // Each table is read in three passes: columns and primary key from table_info, index
            // names from index_list, then each index's columns from index_info.
            foreach (var tableDef in tableDefs.Values)
            {
                string realTableName = SqliteSchemaConv.ConvertTableNameToRealName(schemaRecord.RealName, tableDef.Name);

                List<string> primaryKeyColumns = new List<string>();

                var tableInfoCommand = m_DbAccess.CreateCommandText(string.Format("PRAGMA {0}.table_info('{1}');", m_DbAccess.DatabaseName, EscapeSqlLiteral(realTableName)));
                DbDataReader reader = await tableInfoCommand.ExecuteReaderAsync(cancellationToken);
                using (reader)
                {
                    if (reader.HasRows)
                    {
                        int ordRealColumnName = reader.GetOrdinal("name");
                        int ordDefault = reader.GetOrdinal("dflt_value");
                        int ordPk = reader.GetOrdinal("pk");

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            string realColumnName = m_DbAccess.DBValueAsString(reader.GetValue(ordRealColumnName));
                            if (ColumnName_Project.Equals(realColumnName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }
                            bool pk = m_DbAccess.DBValueAsBool(reader.GetValue(ordPk));

                            // The stored default is unescaped, then converted once the column's
                            // logical type has been decoded from its real name, since the
                            // conversion depends on that type.
                            string defaultValueReal = SqliteSchemaConv.UnescapeRealString(m_DbAccess.DBValueAsString(reader.GetValue(ordDefault)));

                            SSColumnType type;
                            string columnName;
                            int? maxLengthForShortString;
                            // The real column name encodes the logical name, the type and, for
                            // short strings, the maximum length; all three are decoded from it.
                            SqliteSchemaConv.ConvertColumnNameFromRealName(realColumnName, out type, out columnName, out maxLengthForShortString);

                            object defaultValue = SqliteSchemaConv.ConvertDefaultValueFromReal(type, defaultValueReal);

                            tableDef.AddColumn(columnName, type, defaultValue, maxLengthForShortString);

                            // Primary key columns are collected in the order table_info lists the
                            // columns.
                            if (pk)
                            {
                                primaryKeyColumns.Add(columnName);
                            }
                        }
                    }
                }

                // A table without a primary key leaves the key unset instead of setting an empty
                // one.
                if (primaryKeyColumns.Count > 0)
                {
                    tableDef.SetPrimaryKey(primaryKeyColumns.ToArray());
                }

                List<RealTableIndexes> realIndexes = new List<RealTableIndexes>();
                var indexListCommand = m_DbAccess.CreateCommandText(string.Format("PRAGMA {0}.index_list('{1}')", m_DbAccess.DatabaseName, EscapeSqlLiteral(realTableName)));
                reader = await indexListCommand.ExecuteReaderAsync(cancellationToken);
                using (reader)
                {
                    if (reader.HasRows)
                    {
                        int ordName = reader.GetOrdinal("name");
                        int ordUnique = reader.GetOrdinal("unique");

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            string realIndexName = m_DbAccess.DBValueAsString(reader.GetValue(ordName));
                            // Only an index whose whole name equals `_project` is skipped here.
                            // The _ik_<table>__project index is still listed, but its only column
                            // is `_project`, which is skipped below. It therefore ends with no
                            // columns and is dropped at the Count check.
                            if (ColumnName_Project.Equals(realIndexName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }

                            realIndexes.Add(new RealTableIndexes()
                            {
                                IndexName = m_DbAccess.DBValueAsString(reader.GetValue(ordName)),
                                Unique = m_DbAccess.DBValueAsBool(reader.GetValue(ordUnique))
                            });
                        }
                    }
                }

                foreach (var realIndex in realIndexes)
                {
                    List<string> columns = new List<string>();
                    var command = m_DbAccess.CreateCommandText(string.Format("PRAGMA {0}.index_info('{1}')", m_DbAccess.DatabaseName, EscapeSqlLiteral(realIndex.IndexName)));
                    reader = await command.ExecuteReaderAsync(cancellationToken);
                    using (reader)
                    {
                        if (reader.HasRows)
                        {
                            int ordSeqno = reader.GetOrdinal("seqno");
                            int ordName = reader.GetOrdinal("name");

                            while (await reader.ReadAsync(cancellationToken))
                            {
                                uint seqno = m_DbAccess.DBValueAsUint(reader.GetValue(ordSeqno));
                                string realColumnName = m_DbAccess.DBValueAsString(reader.GetValue(ordName));
                                if (ColumnName_Project.Equals(realColumnName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    continue;
                                }

                                SSColumnType type;
                                string columnName;
                                int? maxLengthForShortString;
                                SqliteSchemaConv.ConvertColumnNameFromRealName(realColumnName, out type, out columnName, out maxLengthForShortString);

                                columns.Add(columnName);
                            }
                        }
                    }

                    if (columns.Count > 0)
                    {
                        tableDef.AddIndex(realIndex.Unique, columns.ToArray());
                    }
                }
            }

            // The reported version is the highest main version in the schema record, not a value
            // read from the database.
            uint version = schemaRecord.GetMaxMainVersion();

            // A schema with no matching tables yields a null table array rather than an empty one.
            return new SSSchemaDef(schemaRecord.Name, schemaRecord.Token, version, tableDefs.Count == 0 ? null : tableDefs.Values.ToArray());
        }

        /// <summary>
        /// Sums sizes over every column in the given dictionary, splitting them into fixed-length
        /// and variable-length totals. The caller passes only the index's columns.
        /// </summary>
        private void ComputeIndexSize(IDictionary<string, SSColumn> columns, SSIndex index, out int fixedColumnsTotalSize, out int variableColumnsTotalSize, out int variableColumnCount)
        {
            fixedColumnsTotalSize = 0;
            variableColumnsTotalSize = 0;
            variableColumnCount = 0;

            foreach (var pair in columns)
            {
                SSColumn col = pair.Value;

                int size = SqliteSchemaConv.GetSqlDataTypeSize(col);

                if (SqliteSchemaConv.HasSqlDataTypeVariableLength(col.Type))
                {
                    variableColumnCount++;
                    variableColumnsTotalSize += size;
                }
                else
                {
                    fixedColumnsTotalSize += size;
                }
            }
        }

        /// <summary>
        /// Checks an index against a 3064-byte limit and returns the bytes each variable-length
        /// column may use, or null when all of its columns are fixed. Example: fixed columns
        /// totalling 64 B and two variable columns give (3064 - 64) / 2 = 1500.
        /// </summary>
        private int? ComputeSizeForVariableColumnInIndex(string tableName, IDictionary<string, SSColumn> columns, SSIndex index)
        {
            const int maxIndexSize = 3064;

            int fixedColumnsTotalSize;
            int variableColumnsTotalSize;
            int variableColumnCount;

            Dictionary<string, SSColumn> colsInIndex = columns.Where(o => index.Columns.Contains(o.Key)).ToDictionary(o => o.Key, o => o.Value);

            ComputeIndexSize(colsInIndex, index, out fixedColumnsTotalSize, out variableColumnsTotalSize, out variableColumnCount);

            if (fixedColumnsTotalSize + variableColumnsTotalSize > maxIndexSize)
            {
                throw new StructuredStorageServerException(StructuredStorageResultCode.DefinitionError, string.Format("Table definition '{0}' contains index which total size is too large (index size ({1} B) is greater than max index size ({2} B)).", tableName, fixedColumnsTotalSize + variableColumnsTotalSize, maxIndexSize));
            }

            // This is reached only after the total passed, so it throws only when the variable
            // columns together count for less than 4 bytes each. Unlike the check above, this
            // exception carries no DefinitionError code.
            if (fixedColumnsTotalSize + 4 * variableColumnCount > maxIndexSize)
            {
                throw new StructuredStorageServerException(string.Format("Table definition '{0}' contains index which total size is too large.", tableName));
            }

            if (variableColumnCount == 0)
            {
                return null;
            }

            // Integer division, so any remainder is dropped.
            return (maxIndexSize - fixedColumnsTotalSize) / variableColumnCount;
        }

        private string GenerateIndexName(string tableName, SSIndex index)
        {
            // Example: a unique index on columns a and b of real table s_t gives "uk_s_t_a_b".
            // Names longer than 64 characters are cut to their first 64.
            string name = string.Format("{0}_{1}_{2}", index.Unique ? "uk" : "ik", tableName, string.Join("_", index.Columns));
            if (name.Length > 64)
            {
                name = name.Substring(0, 64);
            }
            return name;
        }

        /// <summary>
        /// Maps each logical column name to its encoded real name, case-insensitively; Add throws
        /// on two columns whose names differ only in case.
        /// </summary>
        private Dictionary<string, string> CreateColumnNameToRealNameDictionary(IDictionary<string, SSColumn> columns)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            if (columns != null)
            {
                foreach (var pair in columns)
                {
                    dict.Add(pair.Value.Name, SqliteSchemaConv.ConvertColumnNameToRealName(pair.Value.Type, pair.Value.Name, pair.Value.MaxLengthForShortString));
                }
            }

            return dict;
        }

        /// <summary>
        /// Returns an empty string whatever the arguments, so the size computed for variable
        /// columns has no effect on the index SQL.
        /// </summary>
        private string GeneratePrefixLimitation(SSColumnType type, int? sizeForVariableColumn)
        {
            return string.Empty;
        }

        /// <summary>
        /// Merges two column dictionaries case-insensitively. Every entry of the first is added,
        /// and a duplicate key there throws. Entries of the second are added only when their key is
        /// not already present, so the first dictionary wins on clashes.
        /// </summary>
        private Dictionary<string, SSColumn> JoinColumnsDictionaries(IDictionary<string, SSColumn> dict1ToAdd, IDictionary<string, SSColumn> dict2ToTryAdd)
        {
            Dictionary<string, SSColumn> dict = new Dictionary<string, SSColumn>(StringComparer.InvariantCultureIgnoreCase);

            if (dict1ToAdd != null)
            {
                foreach (var pair in dict1ToAdd)
                {
                    dict.Add(pair.Key, pair.Value);
                }
            }
            if (dict2ToTryAdd != null)
            {
                foreach (var pair in dict2ToTryAdd)
                {
                    if (!dict.ContainsKey(pair.Key))
                    {
                        dict.Add(pair.Key, pair.Value);
                    }
                }
            }

            return dict;
        }

        public async Task CreateOrUpdateTableAsync(string schemaRealName, SSTableDef realTableDef, SSTableDef diffTableDef, CancellationToken cancellationToken)
        {
            string realTableName = SqliteSchemaConv.ConvertTableNameToRealName(schemaRealName, diffTableDef.Name);

            // Whether the real table exists decides between one CREATE TABLE and a set of ALTER
            // TABLE ADD COLUMN statements.
            bool isNewTable = !(await m_DbAccess.FindTableAsync(m_DbAccess.DatabaseName, realTableName, cancellationToken));

            List<string> realColumnsDefs = new List<string>();

            ReadOnlyDictionary<string, SSColumn> diffColumns = diffTableDef.GetColumnsDict();
            ReadOnlyCollection<string> diffPrimaryKey = diffTableDef.GetPrimaryKey();

            // Diff columns take precedence over existing ones. The merged set is needed because
            // indexes in the diff may name columns that already exist in the table.
            Dictionary<string, SSColumn> oldAndNewColumns = JoinColumnsDictionaries(diffColumns, realTableDef?.GetColumnsDict());
            Dictionary<string, string> realColumnNameDict = CreateColumnNameToRealNameDictionary(oldAndNewColumns);

            foreach (var diffColumnPairRef in diffColumns)
            {
                SSColumn diffColumn = diffColumnPairRef.Value;

                string sqlType = SqliteSchemaConv.GetColumnTypeDefSql(diffColumn);
                string defaultValue = SqliteSchemaConv.ConvertDefaultValueToReal(diffColumn.Type, diffColumn.DefaultValue);
                // An empty notStr yields "NULL" and "NOT" yields "NOT NULL". Auto-incremented
                // primary keys always get NOT NULL, whatever their nullability.
                string notStr = diffColumn.Type.IsAutoIncrementedPrimaryKey() || !diffColumn.Type.IsNullable() ? "NOT" : string.Empty;
                // The primary key is set only when the table is being created. SQLite cannot add a
                // primary key through ALTER TABLE. A key of several columns is a table constraint.
                bool pk = isNewTable && diffPrimaryKey != null && diffPrimaryKey.Count == 1 && diffPrimaryKey.Contains(diffColumn.Name);

                // Each entry reads as `real` TYPE [PRIMARY KEY] [AUTOINCREMENT] [NOT] NULL
                // default, prefixed with ADD COLUMN when altering. Empty parts only leave extra
                // spaces.
                realColumnsDefs.Add(string.Format("{0}`{1}` {2} {3} {4} {5} NULL {6}", isNewTable ? string.Empty : "ADD COLUMN ", EscapeSqlIdentifier(realColumnNameDict[diffColumn.Name]), sqlType, pk ? "PRIMARY KEY" : string.Empty, diffColumn.Type.IsAutoIncrementedPrimaryKey() ? "AUTOINCREMENT" : string.Empty, notStr, defaultValue));
            }

            // When the diff has no columns, no SQL is sent, but the index step below still runs.
            if (realColumnsDefs.Count > 0)
            {
                string tableColumnsStr = string.Join(",\r\n", realColumnsDefs);

                string sqlString;

                if (isNewTable)
                {
                    string schemaProjectColumnStr = string.Format("`{0}` INTEGER NULL,", ColumnName_Project);
                    string schemaProjectFKStr = string.Format("FOREIGN KEY(`{0}`) REFERENCES {1}(`id`) ", ColumnName_Project, ColumnName_Project);
                    string primaryKeyStr = diffPrimaryKey != null && diffPrimaryKey.Count > 1 ? string.Format("PRIMARY KEY({0}),\r\n", string.Join(", ", diffPrimaryKey.Select(o => "`" + EscapeSqlIdentifier(realColumnNameDict[o]) + "`"))) : string.Empty;

                    // The new table starts with the nullable `_project` INTEGER column, then the
                    // diff columns, an optional composite PRIMARY KEY constraint, and a foreign
                    // key to the id column of the `_project` table. The comma before the foreign
                    // key comes from the primary key string or from the column list.
                    sqlString = string.Format("CREATE TABLE `{0}` (\r\n{1}\r\n{2},\r\n{3}{4}\r\n);", EscapeSqlIdentifier(realTableName), schemaProjectColumnStr, tableColumnsStr, primaryKeyStr, schemaProjectFKStr);
                }
                else
                {
                    // SQLite's ALTER TABLE takes only one ADD COLUMN per statement, so each added
                    // column gets its own statement.
                    sqlString = string.Join(";\r\n", realColumnsDefs.Select(o => string.Format("ALTER TABLE `{0}` {1}", EscapeSqlIdentifier(realTableName), o)));
                }

                // Sent as a single command text. For an existing table, it holds one ALTER
                // statement per added column, separated by semicolons.
                await m_DbAccess.CreateCommandText(sqlString).ExecuteNonQueryAsync(cancellationToken);
            }

            ReadOnlyCollection<SSIndex> diffIndexes = diffTableDef.GetIndexes();
            // Indexes are handled only when the diff carries an index list. The `_project` index
            // is requested each time, before the diff's own indexes.
            if (diffIndexes != null)
            {
                await m_DbAccess.CreateIndexAsync(realTableName, string.Format("_ik_{0}__project", realTableName), false, ColumnName_Project, cancellationToken);

                foreach (var diffIndex in diffIndexes)
                {
                    string realIndexName = GenerateIndexName(realTableName, diffIndex);

                    // Throws StructuredStorageServerException for an oversized index before that
                    // index is created. Indexes earlier in this loop have already been created by
                    // then.
                    int? sizeForVariableColumn = ComputeSizeForVariableColumnInIndex(diffTableDef.Name, oldAndNewColumns, diffIndex);

                    StringBuilder realIndexedColumnsSb = new StringBuilder();
                    // The real index always starts with the `_project` column, followed by the
                    // listed columns in their given order.
                    realIndexedColumnsSb.AppendFormat("`{0}`, ", ColumnName_Project);
                    foreach (var diffIndexColumnName in diffIndex.Columns)
                    {
                        SSColumn diffColumn;
                        // Each index column must exist in the diff or in the existing table;
                        // otherwise the whole call fails here.
                        if (!oldAndNewColumns.TryGetValue(diffIndexColumnName, out diffColumn))
                        {
                            throw new StructuredStorageServerException(string.Format("Column '{0}' not found in dictionary.", diffIndexColumnName));
                        }

                        string prefixLimitation = GeneratePrefixLimitation(diffColumn.Type, sizeForVariableColumn);

                        realIndexedColumnsSb.AppendFormat("`{0}`, ", EscapeSqlIdentifier(realColumnNameDict[diffIndexColumnName]));
                    }
                    // Always true because the `_project` prefix is present. It strips the trailing
                    // ", " after the last column.
                    if (realIndexedColumnsSb.Length > 2)
                    {
                        realIndexedColumnsSb = realIndexedColumnsSb.Remove(realIndexedColumnsSb.Length - 2, 2);
                    }
                    string realIndexedColumnString = realIndexedColumnsSb.ToString();

                    await m_DbAccess.CreateIndexAsync(realTableName, realIndexName, diffIndex.Unique, realIndexedColumnString, cancellationToken);
                }
            }
        }
    }
}
