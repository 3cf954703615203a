namespace RALROVO.StructuredStorage.Engine.Sqlite
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Text;

    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.Extensions.Logging;


    using RALROVO.StructuredStorage.Shared;

    internal class SqliteDynamicSchema
    {
        public class RealTableIndexes
        {
            public string IndexName;
            public bool Unique;
        }

        /// <summary>
        /// Name of the extra INTEGER column put into every created table. It carries a foreign key
        /// to the _project table's id and leads every index, and ReadRealSchemaDefAsync skips it
        /// when reading columns and index columns.
        /// </summary>
        internal const string ColumnName_Project = "_project";

        private Microsoft.Extensions.Logging.ILoggerFactory m_LoggerFactory;
        private Microsoft.Extensions.Logging.ILogger m_Logger;

        private SqliteAccess m_DbAccess;
        private SqliteControlSchema m_ControlSchema;


        public SqliteDynamicSchema(SqliteAccess dbAccess, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            m_DbAccess = dbAccess;
            m_LoggerFactory = loggerFactory;
            // The logger stays null when no factory is passed.
            m_Logger = loggerFactory?.CreateLogger<SqliteDynamicSchema>();

            m_ControlSchema = new SqliteControlSchema(dbAccess, loggerFactory);
        }


        // -------------------------------------------------------------------
        // Read
        // -------------------------------------------------------------------
        internal async Task<SSSchemaDef> ReadRealSchemaDefAsync(SchemaRecord schemaRecord, CancellationToken cancellationToken)
        {
            // Rebuilds the logical schema from the real SQLite catalog; keys are logical table
            // names compared case-insensitively, and Add throws if two real tables map to the same
            // name ignoring case.
            var tableDefs = new Dictionary<string, SSTableDef>(StringComparer.OrdinalIgnoreCase);

            var cmdFindTables = m_DbAccess.CreateCommandText($"SELECT name FROM {m_DbAccess.DatabaseName}.sqlite_master where type = 'table' and name LIKE @namePattern ESCAPE '\\';");
            // The pattern matches tables whose names start with the schema's real name followed by
            // the "_" separator. LIKE wildcards are escaped, so both are matched literally.
            cmdFindTables.Parameters.AddWithValue("@namePattern", schemaRecord.RealName.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "\\_%");
            using (var rdrFindTables = await cmdFindTables.ExecuteReaderAsync(cancellationToken))
            {
                while (await rdrFindTables.ReadAsync(cancellationToken))
                {
                    // The real table name is turned back into the logical table name, which
                    // becomes both the dictionary key and the SSTableDef name.
                    string tableName = SqliteSchemaConv.ConvertTableNameFromRealName(m_DbAccess.DBValueAsString(rdrFindTables.GetValue(0)));
                    tableDefs.Add(tableName, new SSTableDef(tableName));
                }
            }

            var tableNames = tableDefs.Values.ToList();
            foreach (var tableDef in tableNames)
            {
                var realTableName = SqliteSchemaConv.ConvertTableNameToRealName(schemaRecord.RealName, tableDef.Name);

                // Informace o sloupcích
                var cmdSelect = m_DbAccess.CreateCommandText($"PRAGMA {m_DbAccess.DatabaseName}.table_info('{realTableName?.Replace("'", "''")}');");
                // Primary key columns are gathered in the order table_info returns the columns,
                // and a composite key is set once after the loop.
                var primaryKeyColumns = new List<string>();
                using (var rdrTableInfo = await cmdSelect.ExecuteReaderAsync(cancellationToken))
                {
                    if (rdrTableInfo.HasRows)
                    {
                        int ordRealColumnName = rdrTableInfo.GetOrdinal("name");
                        int ordDefault = rdrTableInfo.GetOrdinal("dflt_value");
                        int ordPk = rdrTableInfo.GetOrdinal("pk");
                        while (await rdrTableInfo.ReadAsync(cancellationToken))
                        {
                            string realColumnName = m_DbAccess.DBValueAsString(rdrTableInfo.GetValue(ordRealColumnName));
                            if (ColumnName_Project.Equals(realColumnName, StringComparison.InvariantCultureIgnoreCase))
                                continue;

                            bool pk = m_DbAccess.DBValueAsBool(rdrTableInfo.GetValue(ordPk));
                            // The default is read as stored in the table's DDL and unescaped
                            // before it is converted by column type.
                            string defaultValueReal = SqliteSchemaConv.UnescapeRealString(m_DbAccess.DBValueAsString(rdrTableInfo.GetValue(ordDefault)));

                            SSColumnType type;
                            string columnName;
                            int? maxLengthForShortString;
                            // The real column name encodes the logical name, the column type and
                            // an optional short-string length, which are all recovered here.
                            SqliteSchemaConv.ConvertColumnNameFromRealName(realColumnName, out type, out columnName, out maxLengthForShortString);

                            var defaultValue = SqliteSchemaConv.ConvertDefaultValueFromReal(type, defaultValueReal);
                            tableDef.AddColumn(columnName, type, defaultValue, maxLengthForShortString);

                            if (pk)
                                primaryKeyColumns.Add(columnName);
                        }
                    }

                    // A table with no pk flags keeps no primary key in its definition.
                    if (primaryKeyColumns.Count > 0)
                        tableDef.SetPrimaryKey(primaryKeyColumns.ToArray());
                }




                // Informace o indexech
                var realIndexes = new List<RealTableIndexes>();
                // The table name sits inside a quoted literal, so single quotes are doubled.
                var cmdSelectIndex = m_DbAccess.CreateCommandText($"PRAGMA {m_DbAccess.DatabaseName}.index_list('{realTableName?.Replace("'", "''")}')");
                using (var rdrIndexInfo = await cmdSelectIndex.ExecuteReaderAsync(cancellationToken))
                {
                    if (rdrIndexInfo.HasRows)
                    {
                        int ordIndexName = rdrIndexInfo.GetOrdinal("name");
                        int ordUnique = rdrIndexInfo.GetOrdinal("unique");
                        while (await rdrIndexInfo.ReadAsync(cancellationToken))
                        {
                            string indexName = m_DbAccess.DBValueAsString(rdrIndexInfo.GetValue(ordIndexName));
                            // Only an index whose name equals the _project constant is skipped
                            // here; the _project column inside other indexes is dropped further
                            // down.
                            if (ColumnName_Project.Equals(indexName, StringComparison.InvariantCultureIgnoreCase))
                                continue;

                            realIndexes.Add(new RealTableIndexes
                            {
                                IndexName = m_DbAccess.DBValueAsString(rdrIndexInfo.GetValue(ordIndexName)),
                                Unique = m_DbAccess.DBValueAsBool(rdrIndexInfo.GetValue(ordUnique))
                            });
                        }
                    }
                }

                // Zjištění sloupců indexu
                foreach (var realIndex in realIndexes)
                {
                    // Columns are gathered in the order index_info returns them, which keeps the
                    // index's column order.
                    var columns = new List<string>();
                    var cmdIndexInfo = m_DbAccess.CreateCommandText($"PRAGMA {m_DbAccess.DatabaseName}.index_info('{realIndex.IndexName?.Replace("'", "''")}')");
                    using (var rdr = await cmdIndexInfo.ExecuteReaderAsync(cancellationToken))
                    {
                        if (rdr.HasRows)
                        {
                            int ordColumnIndex = rdr.GetOrdinal("seqno");
                            int ordColumnName = rdr.GetOrdinal("name");
                            while (await rdr.ReadAsync(cancellationToken))
                            {
                                uint columnIndex = m_DbAccess.DBValueAsUint(rdr.GetValue(ordColumnIndex));
                                string realColumnName = m_DbAccess.DBValueAsString(rdr.GetValue(ordColumnName));
                                // The _project column leads every index built by
                                // CreateOrUpdateTableAsync, so dropping it turns an index on
                                // (_project, A) back into an index on A.
                                if (ColumnName_Project.Equals(realColumnName, StringComparison.InvariantCultureIgnoreCase))
                                    continue;

                                SqliteSchemaConv.ConvertColumnNameFromRealName(realColumnName, out SSColumnType type, out string columnName, out int? maxLengthForShortString);

                                columns.Add(columnName);
                            }
                        }                        
                    }

                    // An index that held only _project ends with no columns and is left out, which
                    // hides the per-table _project index.
                    if (columns.Count > 0)
                        tableDef.AddIndex(realIndex.Unique, columns.ToArray());
                }
            }


            uint maxMainVersion = schemaRecord.GetMaxMainVersion();
            // With no matching tables the schema gets null instead of an empty table array; its
            // version is the record's highest main version.
            var schema = new SSSchemaDef(schemaRecord.Name, schemaRecord.Token, maxMainVersion, tableDefs.Count == 0 ? null : tableDefs.Values.ToArray());

            return schema;
        }


        // -------------------------------------------------------------------
        // Alter
        // -------------------------------------------------------------------

        internal async Task CreateOrUpdateTableAsync(string schemaRealName, SSTableDef realTableDef, SSTableDef diffTableDef, CancellationToken cancellationToken)
        {
            // realTableDef is the current definition (may be null) and diffTableDef holds the
            // columns and indexes to apply; every diff column is emitted, so on an existing table
            // each must be new, since ADD COLUMN fails for a column already present.
            var realTableName = SqliteSchemaConv.ConvertTableNameToRealName(schemaRealName, diffTableDef.Name);
            bool tableExists = await m_DbAccess.FindTableAsync(m_DbAccess.DatabaseName, realTableName, cancellationToken);

            var columnDefParts = new List<string>();

            var diffColumns = diffTableDef.GetColumnsDict();
            var primaryKeyColumns = diffTableDef.GetPrimaryKey();
            // Union of diff and current columns, with the diff entry kept on a name clash, so real
            // names and index columns resolve for both new and existing columns.
            var oldAndNewColumns = JoinColumnsDictionaries(diffColumns, realTableDef?.GetColumnsDict());
            var realColumnNameDict = CreateColumnNameToRealNameDictionary(oldAndNewColumns);

            foreach (var kvp in diffColumns)
            {
                var col = kvp.Value;

                string columnDef = SqliteSchemaConv.GetColumnTypeDefSql(col);
                var defaultValue = SqliteSchemaConv.ConvertDefaultValueToReal(col.Type, col.DefaultValue);
                // notNull only fills the slot before the literal NULL in the format below, giving
                // either "NOT NULL" or plain "NULL".
                string notNull = col.Type.IsAutoIncrementedPrimaryKey() || !col.Type.IsNullable() ? "NOT" : string.Empty;


                // Protože v tabulce nemusí existovat všechny sloupce z nového definičního schematu,
                // nevytvářím na ně constraint - ten je tvořen následně v indexech.
                bool isPrimaryKeyColumn = !tableExists && primaryKeyColumns != null && primaryKeyColumns.Count() == 1 && primaryKeyColumns.Contains(col.Name);

                // For a new table with a single auto-increment key column this yields "`real`
                // {type} PRIMARY KEY AUTOINCREMENT NOT NULL {default}"; on an existing table a
                // nullable column yields "ADD COLUMN `real` {type}    NULL {default}".
                columnDefParts.Add(string.Format("{0}`{1}` {2} {3} {4} {5} NULL {6}", 
                    tableExists ? "ADD COLUMN " : string.Empty,
                    realColumnNameDict[col.Name], 
                    columnDef,
                    isPrimaryKeyColumn ? "PRIMARY KEY" : string.Empty,
                    col.Type.IsAutoIncrementedPrimaryKey() ? "AUTOINCREMENT" : string.Empty,
                    notNull,
                    defaultValue));
            }


            if (columnDefParts.Count > 0)
            {
                // The parts are joined with commas for CREATE TABLE; an ALTER TABLE gets one
                // statement per ADD COLUMN part.
                var tableColumnDefs = string.Join(",\r\n", columnDefParts);
                string sqlCommand;
                if (!tableExists)
                {
                    // The _project column is always declared first in a new table.
                    string columnDefs = $"`{ ColumnName_Project }` INTEGER NULL,";
                    string columnProject = $"FOREIGN KEY(`{ ColumnName_Project }`) REFERENCES { ColumnName_Project }(`id`) ";
                    string columnPrimaryKey = string.Empty;
                    // A key of two or more columns becomes a table-level PRIMARY KEY clause over
                    // real column names; a single key column was marked inline above.
                    if (primaryKeyColumns != null && primaryKeyColumns.Count() > 1)
                        columnPrimaryKey = "PRIMARY KEY(" + string.Join(", ", primaryKeyColumns.Select(o => "`" + realColumnNameDict[o] + "`")) + "),\r\n";
                    // Layout: _project column, the joined column parts, the optional composite key
                    // clause, then the foreign key on _project.
                    sqlCommand = $"CREATE TABLE `{realTableName}` (\r\n{ columnDefs }\r\n{ tableColumnDefs },\r\n{ columnPrimaryKey }{ columnProject }\r\n);";
                }
                else
                {
                    // Each column becomes its own ALTER TABLE statement, and all of them are
                    // joined with semicolons and sent as one command text.
                    sqlCommand = string.Join(";\r\n", columnDefParts.Select(o => $"ALTER TABLE `{realTableName}` {o}"));
                }


                var cmdCreateTable = m_DbAccess.CreateCommandText(sqlCommand);
                await cmdCreateTable.ExecuteNonQueryAsync(cancellationToken);
            }

            var indexes = diffTableDef.GetIndexes();
            // A null index list skips all index creation, including the _project index; a non-null
            // but empty list still creates the _project index.
            if (indexes != null)
            {

                // Index pro project
                await m_DbAccess.CreateIndexAsync(realTableName,
                    $"_ik_{ realTableName }__project",
                    false,
                    ColumnName_Project,
                    cancellationToken);

                foreach (var index in indexes)
                {
                    // The name is built from the real table name and the logical column names.
                    string indexName = GenerateIndexName(realTableName, index);
                    // Pokud je sloupec je číslo, tak nám prefixLimitation v indexu nepomůže, není tam díky sloučení:
                    // Ref: https://www.sqlite.org/optoverview.html#uniqueidx
                    int? sizeForVariableColumn = ComputeSizeForVariableColumnInIndex(diffTableDef.Name, oldAndNewColumns, index);

                    // The column list always begins with _project, so every index is keyed by
                    // project first.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat($"`{  ColumnName_Project }`, "); // Index pro project
                    foreach (string columnName in index.Columns)
                    {
                        // An index column must exist either in the diff or in the current table,
                        // otherwise the index cannot be built.
                        if (!oldAndNewColumns.TryGetValue(columnName, out SSColumn column))
                            throw new StructuredStorageServerException($"Column '{ columnName }' not found in dictionary.");

                        var prefixLimitation = GeneratePrefixLimitation(column.Type, sizeForVariableColumn);

                        // Columns are emitted by their real names; for an index on A and B the
                        // text becomes "`_project`, `realA`, `realB`".
                        sb.AppendFormat("`{0}`, ", realColumnNameDict[columnName]);
                    }

                    // The list always has the leading "`_project`, " entry, so the trailing comma
                    // and space are always removed.
                    if (sb.Length > 2)
                        sb = sb.Remove(sb.Length - 2, 2); // odmazání posledního přebytečného čárku

                    string columns = sb.ToString();

                    await m_DbAccess.CreateIndexAsync(realTableName, indexName, index.Unique, columns, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Sums the sizes of every column passed in, split into fixed-length and variable-length
        /// totals; the caller passes only the index's columns.
        /// </summary>
        private void ComputeIndexSize(IDictionary<string, SSColumn> columns, SSIndex index, out int fixedColumnsTotalSize, out int variableColumnsTotalSize, out int variableColumnCount)
        {
            fixedColumnsTotalSize = 0;
            variableColumnsTotalSize = 0;
            variableColumnCount = 0;

            foreach (var kv in columns)
            {
                SSColumn col = kv.Value;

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
        /// Rejects indexes whose column sizes exceed the limit and otherwise spreads the bytes left
        /// after the fixed columns evenly over the variable-length ones.
        /// </summary>
        private int? ComputeSizeForVariableColumnInIndex(string tableName, IDictionary<string, SSColumn> columns, SSIndex index)
        {
            // Upper bound in bytes for the summed sizes of one index's columns.
            const int MaxSummarySizeBytes = 3064;

            var colsOfIndex = columns.Where(o => index.Columns.Contains(o.Key)).ToDictionary(o => o.Key, o => o.Value);
            ComputeIndexSize(colsOfIndex, index, out int fixedColumnsTotalSize, out int variableColumnsTotalSize, out int variableColumnCount);
            // First check: the full declared size of all index columns must fit within the limit.
            if (fixedColumnsTotalSize + variableColumnsTotalSize > MaxSummarySizeBytes)
                throw new StructuredStorageServerException(StructuredStorageResultCode.SchemaDefTableIndexTooLarge_Single, $"Table definition '{tableName}' contains index which total size is too large (index size ({fixedColumnsTotalSize + variableColumnsTotalSize} B) is greater than max index size ({MaxSummarySizeBytes} B)).");
            // Second check: the fixed columns plus four bytes per variable-length column must also
            // fit.
            if (fixedColumnsTotalSize + 4 * variableColumnCount > MaxSummarySizeBytes)
                throw new StructuredStorageServerException($"Table definition '{tableName}' contains index which total size is too large.");

            // With only fixed-length columns there is nothing to share, so null is returned.
            if (variableColumnCount == 0)
                return null;

            // Example: fixed columns of 64 B and two variable columns give (3064 - 64) / 2 = 1500
            // B each, with integer division rounding down.
            int size = (MaxSummarySizeBytes - fixedColumnsTotalSize) / variableColumnCount;
            return size;

        }

        /// <summary>
        /// Example: a unique index on columns a and b of table t gives "uk_t_a_b", and a non-unique
        /// one gives "ik_t_a_b".
        /// </summary>
        private string GenerateIndexName(string tableName, SSIndex index)
        {
            string indexName = string.Format("{0}_{1}_{2}", index.Unique ? "uk" : "ik", tableName, string.Join("_", index.Columns));
            // Names longer than 64 characters keep only their first 64.
            if (indexName.Length > 64) // max. délka názvu je 64 znaků
                indexName = indexName.Substring(0, 64);
            return indexName;
        }

        /// <summary>
        /// Maps each column's logical name, taken from the column itself rather than the key, to
        /// its real encoded name; lookups ignore case and Add throws on names equal ignoring case.
        /// </summary>
        private Dictionary<string, string> CreateColumnNameToRealNameDictionary(IDictionary<string, SSColumn> columns)
        {
            var dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (columns != null)
                foreach (var kv in columns)
                    dict.Add(kv.Value.Name, SqliteSchemaConv.ConvertColumnNameToRealName(kv.Value.Type, kv.Value.Name, kv.Value.MaxLengthForShortString));
            return dict;
        }

        private string GeneratePrefixLimitation(SSColumnType type, int? sizeForVariableColumn)
        {
            return string.Empty;
        }

        /// <summary>
        /// Copies every entry of the first dictionary, then adds entries of the second only for
        /// keys not yet present, so the first dictionary wins on a clash; either argument may be
        /// null and keys compare ignoring case.
        /// </summary>
        private Dictionary<string, SSColumn> JoinColumnsDictionaries(IDictionary<string, SSColumn> dict1ToAdd, IDictionary<string, SSColumn> dict2ToTryAdd)
        {
            var newDict = new Dictionary<string, SSColumn>(StringComparer.InvariantCultureIgnoreCase);
            if (dict1ToAdd != null)
            {
                foreach (var kv in dict1ToAdd)
                {
                    newDict.Add(kv.Key, kv.Value);
                }
            }
            if (dict2ToTryAdd != null)
            {
                foreach (var kv in dict2ToTryAdd)
                {
                    if (!newDict.ContainsKey(kv.Key))
                        newDict.Add(kv.Key, kv.Value);
                }
            }

            return newDict;
        }
    }
}
