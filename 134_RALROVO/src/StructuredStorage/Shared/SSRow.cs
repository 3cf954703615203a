/*
 * Holds one row's values in an array indexed by column position, tied to an SSColumns set and
 * optionally to a parent SSRows. The Set overloads check that the value matches the overload's
 * type, then store it as FixValue adapts it to the column's own type. The typed Get methods
 * require the requested type to equal the column's mapped CLR type and the stored value's runtime
 * type. They return null or the column default when nothing is stored. JSON goes through
 * SSRowJsonConverter.
 */
using Newtonsoft.Json;
using System;

namespace RALROVO.StructuredStorage.Shared
{
    [JsonConverter(typeof(SSRowJsonConverter))]
    public class SSRow 
    {
        public readonly SSColumns Columns;
        public readonly object[] Values;
        public readonly SSRows ParentRows;

        /// <summary>
        /// Only the values are set here; Columns and ParentRows stay null.
        /// </summary>
        private SSRow(object[] values)
        {
            Values = values;
        }

        /// <summary>
        /// The value array gets one slot per column, all null until set.
        /// </summary>
        public SSRow(SSColumns columns)
        {
            if (columns == null)
                throw new StructuredStorageException("Argument columns cannot be null.");
            Columns = columns;
            Values = new object[columns.Count];
        }

        /// <summary>
        /// The row shares its parent's column set, so both index values the same way.
        /// </summary>
        public SSRow(SSRows parentRows)
        {
            if (parentRows == null)
                throw new StructuredStorageException("Argument parentRows cannot be null.");
            ParentRows = parentRows;
            Columns = parentRows.Columns;
            Values = new object[Columns.Count];
        }

        /// <summary>
        /// The indexer reads and writes raw slots, skipping the type checks and FixValue.
        /// </summary>
        public object this[int index]
        {
            get => Values[index];
            set => Values[index] = value;
        }

        internal T CheckAndGetValue<T>(string columnName)
        {
            return CheckAndGetValue<T>(Columns[columnName]);
        }

        internal T CheckAndGetValue<T>(int columnIndex)
        {
            return CheckAndGetValue<T>(Columns[columnIndex]);
        }

        /// <summary>
        /// Works in three steps: the requested type must equal the column's mapped type, a stored
        /// value must have exactly that runtime type, and a missing value falls back to null or the
        /// column default. Example: GetInt32 on an Int64 column throws even if the number fits.
        /// Requesting object skips both type checks.
        /// </summary>
        private T CheckAndGetValue<T>(SSColumn column)
        {
            Type valueType = typeof(T);
            if (valueType != typeof(object))
            {
                Type colType = SSColumn.ConvertType(column.Type);
                if (valueType != colType)
                    throw new StructuredStorageException("Given value type '{0}' must match with column type '{1}'. Column: {2}.", 
                        valueType.Name, colType, column.GetFullName());
            }

            // GetIndex gives the column's slot in Values.
            object value = Values[column.GetIndex()];
            if (value != null)
            {
                if (valueType == typeof(object)) // caller wants to have whatever type is stored in column
                    return (T)value; // value can be of any type

                // Specific column type requested:
                Type storedType = value.GetType();
                if (storedType != valueType)
                    throw new StructuredStorageException("Stored value is type of '{0}' (not '{1}'). Column: {2}.",
                        storedType.Name, valueType.Name, column.GetFullName());

                return (T)value;
            }
            
            // null:
            if (column.Type.IsNullable())
                return (T)(object)null;

            return (T)SSColumn.ConvertStringToDefaultValue(column.Type, column.DefaultValue);
        }

        internal void SetColumnValue(string columnName, SSColumnType columnType, object value)
        {
            SetColumnValue(Columns[columnName], columnType, value);
        }

        internal void SetColumnValue(int columnIndex, SSColumnType columnType, object value)
        {
            SetColumnValue(Columns[columnIndex], columnType, value);
        }

        /// <summary>
        /// The overload's type is checked first, then FixValue adapts the value to the column's
        /// type, and these two types may differ.
        /// </summary>
        private void SetColumnValue(SSColumn column, SSColumnType columnType, object value)
        {
            SSColumn.CheckType(columnType, value);
            // Stored as the column's type (FixValue, as AddRowAllValues does), so a typed Get reads it.
            Values[column.GetIndex()] = SSColumn.FixValue("Set", column.GetFullName(), column.Type, value);
        }

        #region Set

        /// <summary>
        /// String values are checked as ShortString and binary values as Binary, whatever the
        /// column declares; the column's own type is applied by FixValue.
        /// </summary>
        public SSRow Set(string columnName, int  value) { SetColumnValue(columnName, SSColumnType.Int32      , value); return this; }
        public SSRow Set(string columnName, long value) { SetColumnValue(columnName, SSColumnType.Int64      , value); return this; }
        public SSRow Set(string columnName, string value) { SetColumnValue(columnName, SSColumnType.ShortString, value); return this; }
        public SSRow Set(string columnName, bool value) { SetColumnValue(columnName, SSColumnType.Boolean    , value); return this; }
        public SSRow Set(string columnName, double value) { SetColumnValue(columnName, SSColumnType.Double     , value); return this; }
        public SSRow Set(string columnName, Guid value) { SetColumnValue(columnName, SSColumnType.Guid       , value); return this; }
        public SSRow Set(string columnName, DateTime value) { SetColumnValue(columnName, SSColumnType.DateTime   , value); return this; }
        public SSRow Set(string columnName, TimeSpan value) { SetColumnValue(columnName, SSColumnType.TimeSpan   , value); return this; }
        public SSRow Set(string columnName, byte[] value) { SetColumnValue(columnName, SSColumnType.Binary, value); return this; }

        public SSRow Set(int columnIndex, int  value) { SetColumnValue(columnIndex, SSColumnType.Int32      , value); return this; }
        public SSRow Set(int columnIndex, long value) { SetColumnValue(columnIndex, SSColumnType.Int64      , value); return this; }
        public SSRow Set(int columnIndex, string value) { SetColumnValue(columnIndex, SSColumnType.ShortString, value); return this; }
        public SSRow Set(int columnIndex, bool value) { SetColumnValue(columnIndex, SSColumnType.Boolean    , value); return this; }
        public SSRow Set(int columnIndex, double value) { SetColumnValue(columnIndex, SSColumnType.Double     , value); return this; }
        public SSRow Set(int columnIndex, Guid value) { SetColumnValue(columnIndex, SSColumnType.Guid       , value); return this; }
        public SSRow Set(int columnIndex, DateTime value) { SetColumnValue(columnIndex, SSColumnType.DateTime   , value); return this; }
        public SSRow Set(int columnIndex, TimeSpan value) { SetColumnValue(columnIndex, SSColumnType.TimeSpan   , value); return this; }
        public SSRow Set(int columnIndex, byte[] value) { SetColumnValue(columnIndex, SSColumnType.Binary, value); return this; }

        #endregion

        #region Get

        /// <summary>
        /// The object versions return whatever is stored without type checks, falling back to null
        /// or the default only when the slot is empty.
        /// </summary>
        public object Get(string columnName) => CheckAndGetValue<object>(columnName);
        public T Get<T>(string columnName)   => CheckAndGetValue<T>(columnName);
        public int GetInt32(string columnName)   => CheckAndGetValue<int>(columnName);
        public long GetInt64(string columnName)  => CheckAndGetValue<long>(columnName);
        public string GetString(string columnName) => CheckAndGetValue<string>(columnName);
        public bool GetBool(string columnName)   => CheckAndGetValue<bool>(columnName);
        public double GetDouble(string columnName) => CheckAndGetValue<double>(columnName);
        public Guid GetGuid(string columnName)   => CheckAndGetValue<Guid>(columnName);
        public DateTime GetDateTime(string columnName) => CheckAndGetValue<DateTime>(columnName);
        public TimeSpan GetTimeSpan(string columnName) => CheckAndGetValue<TimeSpan>(columnName);
        public byte[] GetBinary(string columnName) => CheckAndGetValue<byte[]>(columnName);

        public object Get(int columnIndex) => CheckAndGetValue<object>(columnIndex);
        public T Get<T>(int columnIndex) => CheckAndGetValue<T>(columnIndex);
        public int GetInt32(int columnIndex) => CheckAndGetValue<int>(columnIndex);
        public long GetInt64(int columnIndex) => CheckAndGetValue<long>(columnIndex);
        public string GetString(int columnIndex) => CheckAndGetValue<string>(columnIndex);
        public bool GetBool(int columnIndex) => CheckAndGetValue<bool>(columnIndex);
        public double GetDouble(int columnIndex) => CheckAndGetValue<double>(columnIndex);
        public Guid GetGuid(int columnIndex) => CheckAndGetValue<Guid>(columnIndex);
        public DateTime GetDateTime(int columnIndex) => CheckAndGetValue<DateTime>(columnIndex);
        public TimeSpan GetTimeSpan(int columnIndex) => CheckAndGetValue<TimeSpan>(columnIndex);
        public byte[] GetBinary(int columnIndex) => CheckAndGetValue<byte[]>(columnIndex);

        #endregion
    }
}
