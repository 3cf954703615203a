/*
 * In-memory definition of one table: its name, case-insensitive columns, optional primary key and
 * indexes, plus the owning schema once it is cloned into one. AddColumn, SetPrimaryKey and
 * AddIndex build the definition, enforce uniqueness and type rules, and return it for chaining.
 * CloneForParent copies it into a schema and precomputes the insertable columns.
 * GetDiffForUpdateFrom compares a new version with an old one and returns only the additions.
 * AddDataToFingeprint writes a description that does not depend on the order columns were added.
 */
using RALROVO.Core.Persistence.Fingerprint;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSTableDef
    {
        public readonly string Name;
        /// <summary>
        /// Private fields marked with JsonProperty are serialized under these names.
        /// m_InsertableColumns and m_Schema carry no attribute, so Newtonsoft.Json leaves them out.
        /// </summary>
        [JsonProperty("primaryKey")]
        private string[] m_PrimaryKey;
        [JsonProperty("columns")]
        private Dictionary<string, SSColumn> m_Columns;
        [JsonProperty("indexes")]
        private SSIndexes m_Indexes;
        /// <summary>
        /// Filled only by InitInsertableColumns, which runs from CloneForParent.
        /// </summary>
        private SSColumns m_InsertableColumns;
        private SSSchemaDef m_Schema;
        [JsonIgnore]
        public SSSchemaDef Schema { get { return m_Schema; } }

        public SSTableDef(string name)
        {
            // The name is stored only after SSVerification.ValidateTableName has processed it.
            Name = SSVerification.ValidateTableName(name);
            // Keys ignore case, so 'Id' and 'ID' name the same column; adding both makes
            // AddColumnInternal throw.
            m_Columns = new Dictionary<string, SSColumn>(StringComparer.OrdinalIgnoreCase);
            m_PrimaryKey = null;
            m_InsertableColumns = null;
        }

        /// <summary>
        /// Returns "schema.table" once the definition belongs to a schema, e.g. "Main.Users", and
        /// otherwise just the table name. Error messages use this form.
        /// </summary>
        public string GetFullName()
        {
            if (m_Schema == null)
                return Name;

            return $"{m_Schema.Name}.{Name}";
        }

        /// <summary>
        /// Builds a copy owned by parentSchema. Each column is cloned with the new table as its
        /// parent, and the key goes through SSUtils.CloneStringArray. Indexes go through the
        /// SSIndexes copy constructor, and the insertable-column cache is built for the clone.
        /// Columns are written straight into the dictionary, so the AddColumnInternal checks are
        /// not rerun.
        /// </summary>
        internal SSTableDef CloneForParent(SSSchemaDef parentSchema)
        {
            var clone = new SSTableDef(this.Name);
            clone.m_Schema = parentSchema;

            foreach (var item in m_Columns)
                clone.m_Columns.Add(item.Key, item.Value.CloneForParent(clone));

            clone.m_PrimaryKey = SSUtils.CloneStringArray(m_PrimaryKey);

            if (m_Indexes != null)
                clone.m_Indexes = new SSIndexes(m_Indexes);

            clone.InitInsertableColumns();
            return clone;
        }

        /// <summary>
        /// Returns null rather than an empty collection when no key is set.
        /// </summary>
        public ReadOnlyCollection<string> GetPrimaryKey()
        {
            if (m_PrimaryKey != null)
                return new ReadOnlyCollection<string>(m_PrimaryKey);

            return null;
        }

        public ReadOnlyDictionary<string, SSColumn> GetColumnsDict()
        {
            // A new read-only wrapper is made on each call, over the live dictionary.
            return new ReadOnlyDictionary<string, SSColumn>(m_Columns);
        }

        public SSColumns GetColumns()
        {
            return new SSColumns(m_Columns.Values);
        }

        public ReadOnlyCollection<SSIndex> GetIndexes()
        {
            if (m_Indexes != null)
                return m_Indexes.GetReadOnlyIndexes();

            return null;
        }

        /// <summary>
        /// With throwIfNotExists false, a missing column yields null instead of an exception.
        /// </summary>
        public SSColumn GetColumn(string columnName, bool throwIfNotExists = true)
        {
            SSColumn res = null;
            if (!m_Columns.TryGetValue(columnName, out res))
            {
                if (throwIfNotExists == true) throw new StructuredStorageException("Requested definition of column '{0}' does not exist in table '{1}'.", columnName, GetFullName());
            }

            return res;
        }

        /// <summary>
        /// Rules for a new column: a table may hold at most one auto-incremented key column.
        /// Auto-increment, LongString and Binary columns may not have a default. A ShortString
        /// column may keep a null default. Any other type takes SSColumn.GetDefaultValue when no
        /// default is given, and throws if that is still null. A duplicate name (ignoring case)
        /// throws.
        /// </summary>
        private SSColumn AddColumnInternal(string columnName, SSColumnType columnType, object defaultValue, int maxLengthForShortString)
        {
            SSColumn sSColumn;
            if (!m_Columns.TryGetValue(columnName, out sSColumn))
            {
                // Check primary key - can only be one in one table
                if (columnType.IsAutoIncrementedPrimaryKey())
                {
                    if (m_Columns.Any(o => o.Value.Type.IsAutoIncrementedPrimaryKey()))
                        throw new StructuredStorageException("AutoIncrement column is already defined in table '{0}'.", GetFullName());
                }

                // Check default value
                if (columnType.IsAutoIncrementedPrimaryKey() || columnType == SSColumnType.LongString || columnType == SSColumnType.Binary)
                {
                    if (defaultValue != null)
                        throw new StructuredStorageException("Default value for column of type '{0}' cannot be defined in table '{1}'.", columnType, GetFullName());
                }
                else if (defaultValue == null && columnType == SSColumnType.ShortString)
                {
                    // No problem.
                }
                else
                {
                    if (defaultValue == null)
                        defaultValue = SSColumn.GetDefaultValue(columnType);

                    if (defaultValue == null)
                        throw new StructuredStorageException("Default value for column of type '{0}' must be defined in table '{1}'.", columnType, GetFullName());
                }

                sSColumn = new SSColumn(columnName, columnType, defaultValue, maxLengthForShortString);
                m_Columns.Add(columnName, sSColumn);

                // An auto-increment column also becomes the single-column primary key, and
                // SetPrimaryKey throws if a different key was already set.
                if (columnType.IsAutoIncrementedPrimaryKey())
                    SetPrimaryKey(new string[] { columnName });
            }
            else
            {
                throw new StructuredStorageException("Column '{0}' is already defined in table '{1}'.", columnName, GetFullName());
            }

            return sSColumn;
        }

        public SSTableDef AddColumnAutoIncrementedPK(string autoIncrementedPrimaryKeycolumnName, SSColumnType type = SSColumnType.AutoIncrementedPrimaryKeyInt64)
        {
            // Passes a null default, as the auto-increment rule in AddColumnInternal requires.
            return this.AddColumn(autoIncrementedPrimaryKeycolumnName, type, null);
        }

        public SSTableDef AddColumn(string columnName, SSColumnType columnType, object defaultValue = null, int? maxLengthForShortString = null)
        {
            // The short-string length defaults to 2000 when omitted and is passed for every column
            // type.
            AddColumnInternal(columnName, columnType, defaultValue, maxLengthForShortString != null ? maxLengthForShortString.Value : 2000);

            return this;
        }

        /// <summary>
        /// Rejects a null array, duplicate names compared ignoring case (e.g. "a" and "A"), and
        /// names the table does not have. An empty array passes.
        /// </summary>
        private void CheckColumnNamesSubset(string[] columnNames)
        {
            if (columnNames == null)
                throw new StructuredStorageException("Agrument columnName cannot be null.");

            HashSet<string> allreadySeenColumnNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < columnNames.Length; i++)
            {
                if (allreadySeenColumnNames.Add(columnNames[i]) == false)
                    throw new StructuredStorageException("Duplicite column '{0}' in input.", columnNames[i]);
            }

            for (int i = 0; i < columnNames.Length; i++)
            {
                if (m_Columns.ContainsKey(columnNames[i]) == false)
                    throw new StructuredStorageException("Column '{0}' is unknown for table '{1}'.", columnNames[i], this.GetFullName());
            }
        }

        /// <summary>
        /// The result keeps the caller's order, not the table's, e.g. ("b", "a") yields column b
        /// and then column a.
        /// </summary>
        public SSColumns GetColumnsSubset(params string[] columnNames)
        {
            CheckColumnNamesSubset(columnNames);

            SSColumn[] resCols = new SSColumn[columnNames.Length];
            for (int i = 0; i < columnNames.Length; i++)
            {
                if (m_Columns.TryGetValue(columnNames[i], out resCols[i]) == false)
                    throw new StructuredStorageException("Table '{0}' does not contain column '{1}'.", this.GetFullName(), columnNames[i]);
            }

            return new SSColumns(resCols);
        }

        /// <summary>
        /// A second call is accepted only when it names the same columns in the same order
        /// (ignoring case), and then it changes nothing. Any other second call throws.
        /// </summary>
        public SSTableDef SetPrimaryKey(params string[] columnNames)
        {
            if (m_PrimaryKey != null)
            {
                // PK already set our defined, ignore this call if new ColumnNames are same as previously defined PK
                if (m_PrimaryKey.SequenceEqual(columnNames, StringComparer.OrdinalIgnoreCase) == true)
                    return this;

                throw new StructuredStorageException("Primary key of table '{0}' is already defined.", this.GetFullName());
            }

            CheckColumnNamesSubset(columnNames);

            m_PrimaryKey = SSUtils.CloneStringArray(columnNames);
            return this;
        }

        /// <summary>
        /// Validates the names, creates the index collection on first use, and then refuses a
        /// second index on the same column set (as found by FindByColumnNames). It also refuses any
        /// LongString or Binary column.
        /// </summary>
        public SSTableDef AddIndex(bool unique, params string[] columnNames)
        {
            CheckColumnNamesSubset(columnNames);

            if(m_Indexes == null)
                m_Indexes = new SSIndexes();

            var existingIndex = m_Indexes.FindByColumnNames(columnNames);
            if(existingIndex != null)
                throw new StructuredStorageException("Table '{0}' definition already contains index ({1}) for the same set of columns ({2}).", this.GetFullName(), existingIndex.Unique ? "Unique" : "Non-unique", string.Join(", ", columnNames));
       
            // Check columns
            foreach (var columnName in columnNames)
            {
                // The indexer cannot miss here because CheckColumnNamesSubset has already
                // confirmed every name.
                var columnType = m_Columns[columnName].Type;
                if (columnType == SSColumnType.LongString || columnType == SSColumnType.Binary)
                    throw new StructuredStorageException("Creating index for columns of types LongString or Binary is not allowed (Table '{0}', column '{1}').", this.Name, columnName);
            }

            // Add index
            m_Indexes.Add(new SSIndex(unique, SSUtils.CloneStringArray(columnNames)));

            return this;
        }

        /// <summary>
        /// Uses two passes: the first counts the non-auto-increment columns to size the array, and
        /// the second fills it in dictionary order. E.g. Id (auto-increment), Name and Age give a
        /// two-column set. Once the cache is set, later calls keep it.
        /// </summary>
        private void InitInsertableColumns()
        {
            if (m_InsertableColumns == null)
            {
                // Count of columns without PK
                int count = 0;
                foreach (var item in m_Columns)
                {
                    if (item.Value.Type.IsAutoIncrementedPrimaryKey() == false)
                        count++;
                }

                var insertableCols = new SSColumn[count];
                count = 0;
                foreach (var item in m_Columns)
                {
                    if (item.Value.Type.IsAutoIncrementedPrimaryKey() == false)
                    {
                        insertableCols[count] = item.Value;
                        count++;
                    }
                }

                m_InsertableColumns = new SSColumns(insertableCols);
            }
        }

        /// <summary>
        /// Writes in a fixed order: the name, then columns sorted by name, then key columns in key
        /// order, then indexes in stored order. Each empty section writes a single zero byte
        /// instead, so it still contributes data.
        /// </summary>
        public void AddDataToFingeprint(FingerprintGenerator fingerprint)
        {
            fingerprint.AddData(this.Name);
            
            // Columns              - sorted ASC by name

            if (m_Columns.Count == 0)
                fingerprint.AddData((byte?)0);
            else
            { 
                // Sorting with SortedDictionary's default comparer makes column data independent
                // of the order AddColumn was called.
                var orderedColumns = new SortedDictionary<string, SSColumn>(m_Columns);
                foreach (var column in orderedColumns)
                    column.Value.AddDataToFingeprint(fingerprint);
            }

            // PrimaryKey           - in defined order
            if (m_PrimaryKey == null || m_PrimaryKey.Length == 0)
                fingerprint.AddData((byte?)0);
            else
            {
                foreach (var keyColumn in m_PrimaryKey)
                    fingerprint.AddData(keyColumn);
            }

            // Indexes
            if (m_Indexes == null || m_Indexes.Count == 0)
                fingerprint.AddData((byte?)0);
            else
            {
                foreach (var index in m_Indexes)
                    index.AddDataToFingeprint(fingerprint);
            }
        }

        /// <summary>
        /// "this" is the new definition and prevTable the old one. The names must match ignoring
        /// case, and adding or changing a primary key throws. A new definition with no key passes
        /// this check.
        /// </summary>
        public SSTableDef GetDiffForUpdateFrom(SSTableDef prevTable)
        {
            if (prevTable == null)
                throw new StructuredStorageException("Previous table cannot be null.");

            if (this.Name.Equals(prevTable.Name, StringComparison.OrdinalIgnoreCase) == false)
                throw new StructuredStorageException("Mismatch table name.");

            if ((m_PrimaryKey != null && prevTable.m_PrimaryKey == null) ||
                (m_PrimaryKey != null && prevTable.m_PrimaryKey != null && m_PrimaryKey.SequenceEqual(prevTable.m_PrimaryKey, StringComparer.OrdinalIgnoreCase) == false))
                throw new StructuredStorageException("Mismatch primary key.");

            // The result receives only additions: columns missing from prevTable and new
            // non-unique indexes. It never receives a primary key or a schema.
            SSTableDef rs = new SSTableDef(this.Name);

            // Columns
            foreach (var column in m_Columns)
            {
                SSColumn prevColumn;
                prevTable.m_Columns.TryGetValue(column.Key, out prevColumn);
                // New columns are stored as the same SSColumn instances, not clones. Columns on
                // both sides must pass CheckEqualityTo, and columns found only in prevTable are
                // ignored.
                if (prevColumn == null)
                    rs.m_Columns.Add(column.Key, column.Value);
                else
                    column.Value.CheckEqualityTo(prevColumn);
            }

            // Indexes
            if (m_Indexes != null)
            {
                foreach (var index in m_Indexes)
                {
                    // An index is new when prevTable has no index over the same column set. A new
                    // unique index makes the whole diff throw.
                    if (prevTable.m_Indexes == null || prevTable.m_Indexes.FindByColumnNames(index.Columns) == null)
                    {
                        // new index
                        if (index.Unique == true)
                            throw new StructuredStorageException("Unique index cannot be added.");
                        
                        if (rs.m_Indexes == null)
                            rs.m_Indexes = new SSIndexes();
                        rs.m_Indexes.Add(index);
                    }
                }
            }

            // check if result def contains no changes
            if (rs.m_Columns.Count == 0)
            {
                if (rs.m_PrimaryKey == null || rs.m_PrimaryKey.Length == 0)
                {
                    if (rs.m_Indexes == null || rs.m_Indexes.Count == 0)
                        rs = null;
                }
            }

            // ok
            return rs;
        }

        /// <summary>
        /// With no names, returns the cached set from InitInsertableColumns, which is null until
        /// CloneForParent has run. With names, returns that subset, which may include the
        /// auto-increment column.
        /// </summary>
        public SSColumns GetInsertableColumns(params string[] subsetOfColumnNamesOrNoneForAllColumns)
        {
            if (subsetOfColumnNamesOrNoneForAllColumns == null || subsetOfColumnNamesOrNoneForAllColumns.Length == 0)
                return this.m_InsertableColumns;
            else
                return this.GetColumnsSubset(subsetOfColumnNamesOrNoneForAllColumns);
        }
    }
}
