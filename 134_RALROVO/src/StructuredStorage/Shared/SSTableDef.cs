using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RALROVO.Core.Persistence.Fingerprint;
using Newtonsoft.Json;

namespace RALROVO.StructuredStorage.Shared
{
    // Usual terminology:
    //      Create table
    //      Drop table
    //      Write into
    //      Select from
    // Here we use different terminology, since we want to reflect expectation to use such table also for configuration data or settings.
    // In your application you may still talk about "Table Product", but using API here would be like "Assembling product onto manufctory line"
    // or "presenting product in shop". For manufuring it is also proper to state "Store product to stock"
    //      Define table
    //      Delete table
    // Create new product                  -- Insert(Table "Product", SSColumns with new product N)
    // Update properties of the product    -- Update(Table "Product", SSRow with column name updated_column_value, SSFilter Product_ID = N)
    // Get info about product              -- Select(Table "Product", SSFilter Product_ID = N)
    // Delete product form stock/marketing --  Delete(Table "Product", SSFilter Product_ID = N)
    // Or you may have table holding static/global/general settings or configuration.
    // There may be table holding application application language preferences:
    // Insert(Table "Lang", SSColumns any new language preference profile)
    // Update(Table "Lang", SSRow with update language values, SSFilter Lang_ID = N)
    // Select(Table "Lang", SSFilter Lang_ID = N)
    // Delete(Table "Lang", SSFilter Lang_ID = N)
    // or operations over table "SSBranches" holding hierarchy of SS structure in table "SSTables" and "SSColumns":
    // Insert(Table "SSBranches", SSColumns for Object 1, 2, 3, 4, 5...)
    // Update(Table "SSBranches", SSRow with update tree node values, SSFilter SSBranches_ID = N)
    // Select(Table "SSBranches", SSFilter Some_Column_Value = M)
    // Delete() don't delete single tree nodes, but whole complete tree definition. We can make another API for removing single (sub)tree nodes.
    // But also keep in mind, that you use this engine mostly for data referenced from business logic, not as general database.

    /// <summary>
    /// Represents table definition.
    /// </summary>
    public class SSTableDef
    {
        /// <summary>
        /// Validated by SSVerification in the constructor and readonly afterwards, so a table never
        /// changes its name.
        /// </summary>
        public readonly String Name;
        
        /// <summary>
        /// Null until a key is set, either by SetPrimaryKey or automatically when an
        /// auto-incremented column is added; it may also stay null after deserialization.
        /// </summary>
        [JsonProperty("primaryKey")]
        String[] m_PrimaryKey;

        [JsonProperty("columns")]
        
        /// <summary>
        /// Columns ordering.
        /// </summary>
        Dictionary<String, SSColumn> m_Columns;

        [JsonProperty("indexes")]
        SSIndexes m_Indexes;
        
        /// <summary>
        /// Cached list of columns an Insert may carry; it is built only by InitInsertableColumns
        /// and stays null until then, so GetInsertableColumns without arguments returns null on a
        /// table that was never cloned.
        /// </summary>
        SSColumns m_InsertableColumns;
        
        SSSchemaDef m_Schema;
        [JsonIgnore]
        /// <summary>
        /// Reference to parent SS Schema.
        /// </summary>
        public SSSchemaDef Schema
        {
            get
            {
                return m_Schema;
            }
        }

        /// <summary>
        /// Constructs new instance of SSTableDef with specific name.
        /// </summary>
        /// <param name="name">Name of the table.</param>
        public SSTableDef(String name)
        {
            Name = SSVerification.ValidateTableName(name);
            m_Columns = new Dictionary<String, SSColumn>(StringComparer.OrdinalIgnoreCase);
            // This will be updated in AddColumn function on create. Also need by serialization.
            // can be nil due to serialization.
            m_PrimaryKey = null;
            m_InsertableColumns = null;
        }
        /// <summary>
        /// Returns Full Name consists of Schema Name and Table Name.
        /// </summary>
        public String GetFullName()
        {
            if (m_Schema == null)
                return Name;
            return String.Format("{0}.{1}", m_Schema.Name, Name);
        }

        /// <summary>
        /// Creates clone of single table definition copy created for relative schema.
        /// </summary>
        /// <param name="parentSchema">
        /// Clone copy relative schema.
        /// </param>
        /// <returns>
        /// New copy refering to new schema.
        /// </returns>
        internal SSTableDef CloneForParent(SSSchemaDef parentSchema)
        {
            // The clone goes through the public constructor, so the name is validated again.
            SSTableDef newInstance = new SSTableDef(Name);

            newInstance.m_Schema = parentSchema;

            // Enumerator for dictionary will ensure that definitions of columns nicely ordered in copy.
            foreach (var pair in m_Columns)
            {
                // The column clones are created with the new instance as parent.
                newInstance.m_Columns.Add(pair.Key, pair.Value.CloneForParent(newInstance));
            }
            // can be nil if there is no primary key descriped.
            newInstance.m_PrimaryKey = SSUtils.CloneStringArray(m_PrimaryKey);
            // Indexes stay null in the copy when the source has none, which keeps GetIndexes
            // returning null rather than an empty collection.
            if (m_Indexes != null)
                newInstance.m_Indexes = new SSIndexes(m_Indexes);
            // Must run after the columns are copied, because the insertable list is built from
            // them.
            newInstance.InitInsertableColumns();
            return newInstance;
        }
        /// <summary>
        /// Returns read-only circumvented array of column names participaiting on primary key in order they participate.
        /// </summary>
        public ReadOnlyCollection<String> GetPrimaryKey()
        {
            // Null here means no key was ever set; callers must handle null as well as a populated
            // collection.
            if (m_PrimaryKey != null)
                return new ReadOnlyCollection<String>(m_PrimaryKey);
            return null;
        }
        /// <summary>
        /// Returns read-only dictionary of column definitions by column name.
        /// </summary>
        public ReadOnlyDictionary<String, SSColumn> GetColumnsDict()
        {
            // The wrapper reads through to the live dictionary, so columns added later show up in
            // it.
            return new ReadOnlyDictionary<String, SSColumn>(m_Columns);
        }
        /// <summary>
        /// Returns definitions of all columns of the table.
        /// </summary>
        public SSColumns GetColumns()
        {
            return new SSColumns(m_Columns.Values);
        }
        /// <summary>
        /// Returns read-only collection of indexes or null when no index is defined.
        /// </summary>
        public ReadOnlyCollection<SSIndex> GetIndexes()
        {
            if (m_Indexes != null)
                return m_Indexes.GetReadOnlyIndexes();
            return null;
        }
        /// <summary>
        /// Returns definition of single column. If specified argument throwIfNotExists is true and column not exists exception would be thrown imediately.
        /// </summary>
        /// <param name="columnName">Name of the column to return definition of.</param>
        /// <param name="throwIfNotExists">If specified and specified column does not exists exception will be thrown.</param>
        public SSColumn GetColumn(String columnName, bool throwIfNotExists = true)
        {
            SSColumn column = null;
            // With throwIfNotExists false, an unknown column returns null instead of throwing.
            if (!m_Columns.TryGetValue(columnName, out column))
            {
                if (throwIfNotExists)
                    throw new StructuredStorageException("Requested definition of column '{0}' not exists in table '{1}'.", columnName, GetFullName());
            }
            return column;
        }
        /// <summary>
        /// Validates and defines new column.
        /// </summary>
        /// <param name="columnName">Name of new column.</param>
        /// <param name="columnType">Type of new column.</param>
        /// <param name="defaultValue">Default/placeholder value to fill when column is autogenerated.</param>
        /// <param name="maxLengthForShortString">Maximum length for the column when its type is SSColumnType.ShortString. Ignored when column type is different.</param>
        /// <seealso cref="String"/>.
        private SSColumn AddColumnInternal(String columnName, SSColumnType columnType, Object defaultValue, int maxLengthForShortString)
        {
            SSColumn column;
            if (!m_Columns.TryGetValue(columnName, out column))
            {
                // AutoIncrement column can be only one.
                if (columnType.IsAutoIncrementedPrimaryKey())
                {
                    if (m_Columns.Any(o => o.Value.Type.IsAutoIncrementedPrimaryKey()))
                    {
                        throw new StructuredStorageException("AutoIncrement column is already defined in table '{0}'.", GetFullName());
                    }
                }
                // AutoIncrement columns don't have default value. Longstring cannot have default value.
                if (columnType.IsAutoIncrementedPrimaryKey() || columnType == SSColumnType.LongString || columnType == SSColumnType.Binary)
                {
                    if (defaultValue != null)
                        throw new StructuredStorageException("Default value for column of type '{0}' cannot be defined in table '{1}'.", columnType, GetFullName());
                }
                else
                {
                    // When no default is given for a column other than ShortString, the default value of its type is used.
                    if (defaultValue == null && columnType != SSColumnType.ShortString)
                    {
                        defaultValue = SSColumn.GetDefaultValue(columnType);
                        if (defaultValue == null)
                            throw new StructuredStorageException("Default value for column of type '{0}' must be defined in table '{1}'.", columnType, GetFullName());
                    }
                }
                column = new SSColumn(columnName, columnType, defaultValue, maxLengthForShortString);
                m_Columns.Add(columnName, column);
                
                // Adding an auto-incremented column sets it as the sole primary key; this throws
                // if a different key was already set.
                if (columnType.IsAutoIncrementedPrimaryKey())
                {
                    SetPrimaryKey(new String[] { columnName });
                }
            }
            else
            {
                throw new StructuredStorageException("Column '{0}' is already defined in table '{1}'.", columnName, GetFullName());
            }
            return column;
        }
        /// <summary>
        /// Adds auto-incremental primary key field.
        /// </summary>
        /// <param name="autoIncrementedPrimaryKeycolumnName">Column name to add auto-incremented primary key to.</param>
        /// <param name="type">Type of column to set as column with auto-incremented primary key.</param>
        /// <seealso cref="String"/>.
        public SSTableDef AddColumnAutoIncrementedPK(String autoIncrementedPrimaryKeycolumnName, SSColumnType type = SSColumnType.AutoIncrementedPrimaryKeyInt64)
        {
            AddColumn(autoIncrementedPrimaryKeycolumnName, type);
            return this;
        }
        /// <summary>
        /// Validates and defines new column.
        /// </summary>
        /// <param name="columnName">Name of new column.</param>
        /// <param name="columnType">Type of new column.</param>
        /// <param name="defaultValue">Default/placeholder value to fill when column is autogenerated.</param>
        /// <seealso cref="String"/>.
        public SSTableDef AddColumn(String columnName, SSColumnType columnType, Object defaultValue = default(Object), int? maxLengthForShortString = default(int?))
        {
            // If no length is given, ShortString columns get a maximum length of 2000.
            AddColumnInternal(columnName, columnType, defaultValue, maxLengthForShortString.HasValue ? maxLengthForShortString.Value : 2000);
            return this;
        }
        /// <summary>
        /// Validates collection of column names.
        /// </summary>
        /// <param name="columnNames">Column names to check.</param>
        /// <seealso cref="String"/>.
        private void CheckColumnNamesSubset(String[] columnNames)
        {
            if (columnNames == null)
            {
                throw new StructuredStorageException("Agrument columnName cannot be null.");
            }

            // Duplicates are detected case-insensitively, so { "a", "A" } is rejected as a
            // duplicate pair.
            HashSet<String> verify = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < columnNames.Length; i++)
            {
                if (!verify.Add(columnNames[i]))
                {
                    throw new StructuredStorageException("Duplicite column '{0}' in input.", columnNames[i]);
                }
            }

            // Runs after the duplicate pass, so a repeated unknown name is reported as a duplicate
            // first.
            for (int i = 0; i < columnNames.Length; i++)
            {
                if (!m_Columns.ContainsKey(columnNames[i]))
                {
                    throw new StructuredStorageException("Column '{0}' is unknown for table '{1}'.", columnNames[i], GetFullName());
                }
            }
        }
        /// <summary>
        /// Returns subset of existings columns which represents actual array of definitions of passed colum names.
        /// </summary>
        /// <param name="columnNames">Subset of columns names to return array of definitions for.</param>
        public SSColumns GetColumnsSubset(params String[] columnNames)
        {
            CheckColumnNamesSubset(columnNames);
            
            SSColumn[] columns = new SSColumn[columnNames.Length];
            for (int i = 0; i < columnNames.Length; i++)
            {
                // CheckColumnNamesSubset has already proved every name exists, so this branch does
                // not throw on valid input.
                if (!m_Columns.TryGetValue(columnNames[i], out columns[i]))
                {
                    throw new StructuredStorageException("Table '{0}' does not contain column '{1}'.", GetFullName(), columnNames[i]);
                }
            }
            return new SSColumns(columns);
        }
        /// <summary>
        /// Sets subset of defined columns to participate on primary key.
        /// Column names for table after setting this definition will be readonly and cannot be modified.
        /// </summary>
        /// <param name="columnNames">String array defining columns order to participate on key.</param>
        public SSTableDef SetPrimaryKey(params String[] columnNames)
        {
            // Setting the same key again, ignoring case, is a no-op; any different key throws, so
            // the key can be set only once.
            if (m_PrimaryKey != null)
            {
                if (m_PrimaryKey.SequenceEqual(columnNames, StringComparer.OrdinalIgnoreCase))
                {
                    return this;
                }
                throw new StructuredStorageException("Primary key of table '{0}' is already defined.", GetFullName());
            }
            
            CheckColumnNamesSubset(columnNames);
            // Stored as a copy, so later changes to the caller's array do not change the key.
            m_PrimaryKey = SSUtils.CloneStringArray(columnNames);
            return this;
        }
        /// <summary>
        /// Adds new index to table.
        /// </summary>
        /// <param name="unique">Flag indicating whether to define index as unique.</param>
        /// <param name="columnNames">Subset of columns names participating the index.</param>
        public SSTableDef AddIndex(bool unique, params String[] columnNames)
        {
            CheckColumnNamesSubset(columnNames);
            
            if (m_Indexes == null)
                m_Indexes = new SSIndexes();
            
            // An index on a column set that is already indexed is rejected whether the existing
            // one is unique or not.
            SSIndex index = m_Indexes.FindByColumnNames(columnNames);
            if (index != null)
                throw new StructuredStorageException("Table '{0}' definition already contains index ({1}) for the same set of columns ({2}).", GetFullName(), index.Unique ? "Unique" : "Non-unique", String.Join(", ", columnNames));

            foreach (String columnName in columnNames)
            {
                SSColumnType type = m_Columns[columnName].Type;
                // LongString and Binary columns cannot be indexed; the message uses the plain
                // table name, not the full name.
                if (type == SSColumnType.LongString || type == SSColumnType.Binary)
                {
                    throw new StructuredStorageException("Creating index for columns of types LongString or Binary is not allowed (Table '{0}', column '{1}').", Name, columnName);
                }
            }
            
            m_Indexes.Add(new SSIndex(unique, SSUtils.CloneStringArray(columnNames)));

            return this;
        }
        /// <summary>
        /// Builds the cached insertable list once, leaving out the auto-incremented column, which
        /// the server generates. The first pass counts the columns to size the array and the second
        /// fills it in dictionary order.
        /// </summary>
        private void InitInsertableColumns()
        {
            if (m_InsertableColumns == null)
            {
                int count = 0;
                foreach (var kvp in m_Columns)
                {
                    SSColumn column = kvp.Value;
                    if (column.Type.IsAutoIncrementedPrimaryKey())
                        continue;
                    count++;
                }
                SSColumn[] columns = new SSColumn[count];
                count = 0;
                foreach (var kvp in m_Columns)
                {
                    SSColumn column = kvp.Value;
                    if (column.Type.IsAutoIncrementedPrimaryKey())
                        continue;
                    columns[count] = column;
                    count++;
                }
                m_InsertableColumns = new SSColumns(columns);
            }
        }
        /// <summary>
        /// Adds data to fingerprint.
        /// </summary>
        /// <param name="fingerprint">Fingerprint.</param>
        public void AddDataToFingeprint(FingerprintGenerator fingerprint)
        {
            // A zero byte marks an empty section, so a table with no columns does not hash the
            // same as one whose next section simply starts earlier.
            fingerprint.AddData(Name);
            if (m_Columns.Count == 0)
                fingerprint.AddData((byte)0);
            else
                foreach (var pair in m_Columns)
                {
                    // Dictionary order feeds the hash, so the same columns added in a different
                    // order can give a different fingerprint.
                    pair.Value.AddDataToFingeprint(fingerprint);
                }
            // Primary key names are hashed in key order; a missing key and an empty key both write
            // the same zero marker.
            if (m_PrimaryKey != null && m_PrimaryKey.Length > 0)
                foreach (var columnName in m_PrimaryKey)
                    fingerprint.AddData(columnName);
            else
                fingerprint.AddData((byte)0);
            if (m_Indexes == null || m_Indexes.Count == 0)
                fingerprint.AddData((byte)0);
            else
                foreach (var index in m_Indexes)
                    index.AddDataToFingeprint(fingerprint);
        }
        /// <summary>
        /// Returns copy of table diff object to for table update. When table says only new columns it is used as optimization to 
        /// handle schema update faster.
        /// </summary>
        public SSTableDef GetDiffForUpdateFrom(SSTableDef prevTable)
        {
            if (prevTable == null)
                throw new StructuredStorageException("Previous table cannot be null.");
            if (!Name.Equals(prevTable.Name, StringComparison.OrdinalIgnoreCase))
                throw new StructuredStorageException("Mismatch table name.");
            // Adding a key that the previous definition lacked, or changing the key, is rejected.
            // Dropping a key (this side null) is allowed.
            if ((m_PrimaryKey != null) && (prevTable.m_PrimaryKey == null) ||
                (m_PrimaryKey != null) && (prevTable.m_PrimaryKey != null) && !m_PrimaryKey.SequenceEqual(prevTable.m_PrimaryKey, StringComparer.OrdinalIgnoreCase))
                throw new StructuredStorageException("Mismatch primary key.");

            SSTableDef diff = new SSTableDef(Name);
            // The diff carries no primary key; this table keeps its own key.
            diff.m_PrimaryKey = null;
            foreach (var numberedDefinition in m_Columns)
            {
                SSColumn prevTableColumnDefinition;
                prevTable.m_Columns.TryGetValue(numberedDefinition.Key, out prevTableColumnDefinition);
                if (prevTableColumnDefinition == null)
                {
                    // Each new column object is shared with the diff, not cloned.
                    diff.m_Columns.Add(numberedDefinition.Key, numberedDefinition.Value);
                }
                else
                {
                    // Columns present in both definitions must be identical, otherwise
                    // CheckEqualityTo throws.
                    numberedDefinition.Value.CheckEqualityTo(prevTableColumnDefinition);
                }
            }
            if (m_Indexes != null)
            {
                foreach (var index in m_Indexes)
                {
                    if (prevTable.m_Indexes == null || prevTable.m_Indexes.FindByColumnNames(index.Columns) == null)
                    {
                        // A unique index cannot be added to an existing table because rows already
                        // stored might violate it.
                        if (index.Unique)
                            throw new StructuredStorageException("Unique index cannot be added.");
                        if (diff.m_Indexes == null)
                            diff.m_Indexes = new SSIndexes();
                        diff.m_Indexes.Add(index);
                    }
                }
            }
            // The diff never gets a key, so in practice it is null exactly when there are no new
            // columns and no new indexes.
            if (diff.m_Columns.Count == 0 && (diff.m_PrimaryKey == null || diff.m_PrimaryKey.Length == 0) && (diff.m_Indexes == null || diff.m_Indexes.Count == 0))
                diff = null;
            return diff;
        }
        /// <summary>
        /// Returns column object describing columns for Insert method. If argument subsetOfColumnNamesOrNoneForAllColumns is used, it returns
        /// not the whole column names but only given subset. 
        /// </summary>
        /// <param name="subsetOfColumnNamesOrNoneForAllColumns">Subset of column names. Can be empty.</param>
        public SSColumns GetInsertableColumns(params String[] subsetOfColumnNamesOrNoneForAllColumns)
        {
            // A null or empty argument returns the cached list, which skips the auto-incremented
            // column. A named subset goes through GetColumnsSubset, which does not exclude it.
            if (subsetOfColumnNamesOrNoneForAllColumns == null || subsetOfColumnNamesOrNoneForAllColumns.Length == 0)
                return m_InsertableColumns;
            return GetColumnsSubset(subsetOfColumnNamesOrNoneForAllColumns);
        }
    }

    /// <summary>
    /// Represents join of another table by column.
    /// </summary>
    public class SSTableJoin
    {
        public readonly String JoinedTableAlias;
        public readonly String JoinedTableName;
        public readonly String JoinedColumn;
        public readonly String Column;

        /// <summary>
        /// Constructs new table join description.
        /// </summary>
        /// <param name="joinedTableAlias">Alias of the joined table.</param>
        /// <param name="joinedTableName">Name of the joined table.</param>
        /// <param name="joinedColumn">Column of the joined table.</param>
        /// <param name="column">Column of the source table.</param>
        public SSTableJoin(String joinedTableAlias, String joinedTableName, String joinedColumn, String column)
        {
            JoinedTableAlias = joinedTableAlias;
            JoinedTableName = joinedTableName;
            JoinedColumn = joinedColumn;
            Column = column;
        }
    }

    /// <summary>
    /// Represents rows bound to table definition.
    /// </summary>
    public class SSTableRows : SSRows
    {
        public readonly SSTableDef TableDef;

        /// <summary>
        /// Constructs rows of given table definition and columns.
        /// </summary>
        /// <param name="tableDef">Table definition.</param>
        /// <param name="columns">Columns of rows.</param>
        public SSTableRows(SSTableDef tableDef, SSColumns columns)
            : base(columns)
        {
            TableDef = tableDef;
        }
    }
}
