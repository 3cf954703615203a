/*
 * Holds one row's values as an object array aligned with a column set, with typed setters and
 * getters by column name or column index. Setters pass each value and the type implied by the
 * overload to SSColumn.CheckType before storing it. Getters require the requested .NET type to
 * equal both the column's mapped type and the stored value's runtime type. An unset value yields
 * null or the column default. Rows created from an SSRows also keep that collection as ParentRows.
 */
using System;

namespace RALROVO.StructuredStorage.Shared
{
    [Newtonsoft.Json.JsonConverter(typeof(SSRowJsonConverter))]
    public class SSRow
    {
        public readonly SSColumns Columns;

        public readonly object[] Values;

        public readonly SSRows ParentRows;

        /// <summary>
        /// Only Values is set; Columns and ParentRows stay null.
        /// </summary>
        private SSRow(object[] values)
        {
            this.Values = values;
        }

        public SSRow(SSColumns columns)
        {
            if (columns == null)
            {
                throw new StructuredStorageException("Argument columns cannot be null.");
            }
            this.Columns = columns;
            // One slot per column, all starting as null, which the getters treat as an unset
            // value.
            this.Values = new object[columns.Count];
        }

        public SSRow(SSRows parentRows)
        {
            if (parentRows == null)
            {
                throw new StructuredStorageException("Argument parentRows cannot be null.");
            }
            this.ParentRows = parentRows;
            this.Columns = parentRows.Columns;
            this.Values = new object[this.Columns.Count];
        }

        /// <summary>
        /// The indexer reads and writes the slot directly, with no type check.
        /// </summary>
        public object this[int index]
        {
            get { return this.Values[index]; }
            set { this.Values[index] = value; }
        }

        internal T CheckAndGetValue<T>(string columnName)
        {
            var column = this.Columns[columnName];
            return CheckAndGetValue<T>(column);
        }

        internal T CheckAndGetValue<T>(int columnIndex)
        {
            var column = this.Columns[columnIndex];
            return CheckAndGetValue<T>(column);
        }

        /// <summary>
        /// Checks in order: the requested type against the column's mapped type (skipped for
        /// object), then the stored value, then the null or default fallback. For example, GetInt32
        /// on an Int64 column throws before any value is read.
        /// </summary>
        T CheckAndGetValue<T>(SSColumn column)
        {
            var givenType = typeof(T);
            if (givenType != typeof(object))
            {
                var columnType = SSColumn.ConvertType(column.Type);
                if (givenType != columnType)
                {
                    throw new StructuredStorageException(
                        "Given value type '{0}' must match with column type '{1}'. Column: {2}.",
                        givenType.Name, columnType, column.GetFullName());
                }
            }

            // The slot comes from column.GetIndex(), not from the index or name used for the
            // lookup.
            var value = this.Values[column.GetIndex()];
            if (value != null)
            {
                if(givenType == typeof(object))
                {
                    return (T)value;
                }

                var actualType = value.GetType();
                // The match must be exact, with no conversion. A boxed int stored through the
                // indexer in an Int64 column makes GetInt64 throw.
                if(actualType != givenType)
                {
                    throw new StructuredStorageException(
                        "Stored value is type of '{0}' (not '{1}'). Column: {2}.",
                        actualType.Name, givenType.Name, column.GetFullName());
                }

                return (T)value;
            }

            // A nullable column with no stored value returns null. Unboxing that null into a
            // non-nullable value type such as int throws NullReferenceException.
            if (column.Type.IsNullable())
            {
                return (T)(object)null;
            }

            // A non-nullable column with no stored value returns its DefaultValue, converted from
            // its string form for the column type.
            return (T)SSColumn.ConvertStringToDefaultValue(column.Type, column.DefaultValue);
        }

        internal void SetColumnValue(string columnName, SSColumnType columnType, object value)
        {
            var column = this.Columns[columnName];
            SetColumnValue(column, columnType, value);
        }

        internal void SetColumnValue(int columnIndex, SSColumnType columnType, object value)
        {
            var column = this.Columns[columnIndex];
            SetColumnValue(column, columnType, value);
        }

        void SetColumnValue(SSColumn column, SSColumnType columnType, object value)
        {
            // The type checked is the one picked by the Set overload, for example ShortString for
            // any string. It goes to SSColumn.CheckType together with the value, and
            // column.GetFullName is passed as a delegate.
            SSColumn.CheckType(columnType, value, column.GetFullName);
            this.Values[column.GetIndex()] = value;
        }

        /// <summary>
        /// Each setter returns the row, so calls can be chained, as in row.Set("a", 1).Set("b",
        /// "x").
        /// </summary>
        public SSRow Set(string columnName, int value) { SetColumnValue(columnName, SSColumnType.Int32, value); return this; }
        public SSRow Set(string columnName, long value) { SetColumnValue(columnName, SSColumnType.Int64, value); return this; }
        public SSRow Set(string columnName, string value) { SetColumnValue(columnName, SSColumnType.ShortString, value); return this; }
        public SSRow Set(string columnName, bool value) { SetColumnValue(columnName, SSColumnType.Boolean, value); return this; }
        public SSRow Set(string columnName, double value) { SetColumnValue(columnName, SSColumnType.Double, value); return this; }
        public SSRow Set(string columnName, Guid value) { SetColumnValue(columnName, SSColumnType.Guid, value); return this; }
        public SSRow Set(string columnName, DateTime value) { SetColumnValue(columnName, SSColumnType.DateTime, value); return this; }
        public SSRow Set(string columnName, TimeSpan value) { SetColumnValue(columnName, SSColumnType.TimeSpan, value); return this; }
        public SSRow Set(string columnName, byte[] value) { SetColumnValue(columnName, SSColumnType.Binary, value); return this; }

        public SSRow Set(int columnIndex, int value) { SetColumnValue(columnIndex, SSColumnType.Int32, value); return this; }
        public SSRow Set(int columnIndex, long value) { SetColumnValue(columnIndex, SSColumnType.Int64, value); return this; }
        public SSRow Set(int columnIndex, string value) { SetColumnValue(columnIndex, SSColumnType.ShortString, value); return this; }
        public SSRow Set(int columnIndex, bool value) { SetColumnValue(columnIndex, SSColumnType.Boolean, value); return this; }
        public SSRow Set(int columnIndex, double value) { SetColumnValue(columnIndex, SSColumnType.Double, value); return this; }
        public SSRow Set(int columnIndex, Guid value) { SetColumnValue(columnIndex, SSColumnType.Guid, value); return this; }
        public SSRow Set(int columnIndex, DateTime value) { SetColumnValue(columnIndex, SSColumnType.DateTime, value); return this; }
        public SSRow Set(int columnIndex, TimeSpan value) { SetColumnValue(columnIndex, SSColumnType.TimeSpan, value); return this; }
        public SSRow Set(int columnIndex, byte[] value) { SetColumnValue(columnIndex, SSColumnType.Binary, value); return this; }

        /// <summary>
        /// The object overloads skip the column-type check but still fall back to null or the
        /// default when no value is stored.
        /// </summary>
        public object Get(string columnName) { return this.CheckAndGetValue<object>(columnName); }
        public T Get<T>(string columnName) { return this.CheckAndGetValue<T>(columnName); }
        public int GetInt32(string columnName) { return this.CheckAndGetValue<int>(columnName); }
        public long GetInt64(string columnName) { return this.CheckAndGetValue<long>(columnName); }
        public string GetString(string columnName) { return this.CheckAndGetValue<string>(columnName); }
        public bool GetBool(string columnName) { return this.CheckAndGetValue<bool>(columnName); }
        public double GetDouble(string columnName) { return this.CheckAndGetValue<double>(columnName); }
        public Guid GetGuid(string columnName) { return this.CheckAndGetValue<Guid>(columnName); }
        public DateTime GetDateTime(string columnName) { return this.CheckAndGetValue<DateTime>(columnName); }
        public TimeSpan GetTimeSpan(string columnName) { return this.CheckAndGetValue<TimeSpan>(columnName); }
        public byte[] GetBinary(string columnName) { return this.CheckAndGetValue<byte[]>(columnName); }

        public object Get(int columnIndex) { return this.CheckAndGetValue<object>(columnIndex); }
        public T Get<T>(int columnIndex) { return this.CheckAndGetValue<T>(columnIndex); }
        public int GetInt32(int columnIndex) { return this.CheckAndGetValue<int>(columnIndex); }
        public long GetInt64(int columnIndex) { return this.CheckAndGetValue<long>(columnIndex); }
        public string GetString(int columnIndex) { return this.CheckAndGetValue<string>(columnIndex); }
        public bool GetBool(int columnIndex) { return this.CheckAndGetValue<bool>(columnIndex); }
        public double GetDouble(int columnIndex) { return this.CheckAndGetValue<double>(columnIndex); }
        public Guid GetGuid(int columnIndex) { return this.CheckAndGetValue<Guid>(columnIndex); }
        public DateTime GetDateTime(int columnIndex) { return this.CheckAndGetValue<DateTime>(columnIndex); }
        public TimeSpan GetTimeSpan(int columnIndex) { return this.CheckAndGetValue<TimeSpan>(columnIndex); }
        public byte[] GetBinary(int columnIndex) { return this.CheckAndGetValue<byte[]>(columnIndex); }
    }
}
