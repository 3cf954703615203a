/*
 * Describes table columns and converts their values between CLR objects and invariant strings. A
 * column's default is normalized on construction: null becomes the type's zero value for
 * non-nullable types, FixValue widens or corrects the object, CheckType demands the exact CLR
 * type, and the result is stored as a string so definitions serialize and fingerprint the same way
 * each time. Table and Index are not serialized and are set only on clones, by CloneForParent and
 * by SSColumns. SSColumns keeps its clones both in a case-insensitive name dictionary and in a
 * list ordered by index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using RALROVO.Core.Persistence.Fingerprint;

namespace RALROVO.StructuredStorage.Shared
{
    // ----------------------------------------------------------------------
    // SSColumn

    public class SSColumn
    {
        public readonly string Name;
        public readonly SSColumnType Type;
        public readonly string DefaultValue;
        public readonly int MaxLengthForShortString;

        /// <summary>
        /// Owning table, set only through CloneForParent; when present it prefixes the name that
        /// GetFullName returns.
        /// </summary>
        [JsonIgnore]
        public SSTableDef Table => m_Table; SSTableDef m_Table;
        /// <summary>
        /// Position inside an SSColumns collection, set only by CloneAndSetIndex; it is null for
        /// columns outside a collection.
        /// </summary>
        [JsonIgnore]
        public int? Index => m_Index; int? m_Index;


        /// <summary>
        /// Deserialization and cloning path: the default is taken as an already formatted string,
        /// with no null replacement, fixing or type checking.
        /// </summary>
        [JsonConstructor]
        private SSColumn(string name, SSColumnType type, string defaultValue, int maxLengthForShortString)
        {
            Name = SSVerification.ValidateColumnName(name);
            Type = SSVerification.ValidateColumnType(type);
            DefaultValue = defaultValue;
            MaxLengthForShortString = maxLengthForShortString;
        }

        // defaultValue: vyplnit default hodnotu.  V případě sloupce typu:
        //  Boolean: false/true
        //  všechny numerické typy: 0
        //  DateTime: DateTime.MinValue (null pokud je type nullable)
        //  Guid: Guid.Empty (null pokud je type nullable)
        //  ShortString, LongString: null nebo empty string
        //  Binary: null

        // maxLengthForShortString: vyplnit požadovanou maximální délku hodnot typu ShortString

        public SSColumn(string name, SSColumnType type, object defaultValue, int maxLengthForShortString)
        {
            Name = SSVerification.ValidateColumnName(name);
            Type = SSVerification.ValidateColumnType(type);
            MaxLengthForShortString = maxLengthForShortString;

            // Trace for Int32 with a null default: GetValueOrDefault gives 0, FixValue and
            // CheckType accept it, and the stored string is "0". For DateTime, null becomes
            // DateTime.MinValue with Unspecified kind, which FixValue relabels as Utc before
            // formatting.
            defaultValue = GetValueOrDefault(type, defaultValue);
            // GetFullName is passed as a delegate, so the name is built only when an error message
            // needs it; no table is set yet, so it is just Name.
            defaultValue = FixValue("Default", GetFullName, type, defaultValue);
            CheckType(type, defaultValue, GetFullName);
            // For auto-increment types this conversion returns null, so any supplied default is
            // dropped.
            DefaultValue = ConvertDefaultValueToString(type, defaultValue);
        }

        /// <summary>
        /// Activator gives the zero value of a value type, such as 0, 0.0, false, Guid.Empty,
        /// DateTime.MinValue or TimeSpan.Zero; string and byte[] columns get null.
        /// </summary>
        internal static object GetDefaultValue(SSColumnType columnType)
        {
            var type = ConvertType(columnType);
            if (type.IsValueType)
                return Activator.CreateInstance(type);//Zero value only work for value types
            else
                return null; // string, byte[]
        }

        internal static object GetValueOrDefault(SSColumnType type, object value)
        {
            // Only non-nullable types get a replacement; a null for a nullable type stays null.
            if (value == null && !type.IsNullable())
            {
                return GetDefaultValue(type);
            }
            return value;
        }

        // ConvertToString
        public static string ConvertDefaultValueToString(SSColumnType type, object defaultValue)
        {
            // Formats are invariant and can be parsed back by ConvertStringToDefaultValue: Guid as
            // "D", DateTime as round-trip "o", TimeSpan as constant "c", Binary as Base64. The
            // casts expect a value already fixed to the exact type; any other boxed type throws
            // InvalidCastException.
            switch (type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32: return null;
                case SSColumnType.Int32: return ((int)defaultValue).ToString(CultureInfo.InvariantCulture);
                case SSColumnType.AutoIncrementedPrimaryKeyInt64: return null;
                case SSColumnType.Int64: return ((long)defaultValue).ToString(CultureInfo.InvariantCulture);
                case SSColumnType.ShortString: return (string)defaultValue;
                case SSColumnType.Boolean: return ((bool)defaultValue) ? "true" : "false";
                case SSColumnType.Double: return ((double)defaultValue).ToString(CultureInfo.InvariantCulture);
                case SSColumnType.Guid: return ((Guid)defaultValue).ToString("D");
                case SSColumnType.DateTime: return ((DateTime)defaultValue).ToString("o", CultureInfo.InvariantCulture);
                case SSColumnType.TimeSpan: return ((TimeSpan)defaultValue).ToString("c", CultureInfo.InvariantCulture);
                case SSColumnType.LongString: return (string)defaultValue;
                case SSColumnType.Binary: return (defaultValue != null) ? Convert.ToBase64String((byte[])defaultValue) : string.Empty;
                default: throw new StructuredStorageException("Unknown SSValueType value: {0}.", type);
            }
        }
        public static string ConvertValueToString(SSColumnType type, object value)
        {
            // Auto-increment types are mapped to their base first, because the default-value
            // conversion returns null for key types while real key values must be written.
            return ConvertDefaultValueToString(type.GetBaseColumnType(), value);
        }

        // ConvertFromString
        public static object ConvertStringToDefaultValue(SSColumnType type, string defaultValue)
        {
            // Malformed text makes the Parse and ParseExact calls throw FormatException.
            switch (type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32: return null;
                case SSColumnType.Int32: return int.Parse(defaultValue, CultureInfo.InvariantCulture);
                case SSColumnType.AutoIncrementedPrimaryKeyInt64: return null;
                case SSColumnType.Int64: return long.Parse(defaultValue, CultureInfo.InvariantCulture);
                case SSColumnType.ShortString: return defaultValue;
                // Only the exact lowercase "true" gives true; "True" or any other text gives
                // false.
                case SSColumnType.Boolean: return defaultValue == "true";
                case SSColumnType.Double: return double.Parse(defaultValue, CultureInfo.InvariantCulture);
                case SSColumnType.Guid: return Guid.ParseExact(defaultValue, "D");
                // AdjustToUniversal returns the parsed time in UTC, which matches the Utc kind
                // that FixValue enforces.
                case SSColumnType.DateTime: return DateTime.ParseExact(defaultValue, "o", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                case SSColumnType.TimeSpan: return TimeSpan.ParseExact(defaultValue, "c", CultureInfo.InvariantCulture);
                case SSColumnType.LongString: return defaultValue;
                case SSColumnType.Binary: return (defaultValue != null) ? Convert.FromBase64String(defaultValue) : null;
                default: throw new StructuredStorageException("Unknown SSValueType value: {0}.", type);
            }
        }
        public static object ConvertStringToValue(SSColumnType type, string value)
        {
            return ConvertStringToDefaultValue(type.GetBaseColumnType(), value);
        }

        // GetFullName
        public string GetFullName()
        {
            // A column named Id inside a table gives "<table full name>.Id"; without a table the
            // result is just "Id".
            return (m_Table != null) ? $"{m_Table.GetFullName()}.{Name}" : Name;
        }

        // Clone with Index
        public SSColumn CloneAndSetIndex(int index)
        {
            // Rebuilt through the string constructor, so the default is not converted again; the
            // copy gets the index but no Table reference.
            var res = new SSColumn(Name, Type, DefaultValue, MaxLengthForShortString);
            res.m_Index = index;
            return res;
        }

        internal SSColumn CloneForParent(SSTableDef parentTable)
        {
            // The parent copy gets the table but no Index.
            var res = new SSColumn(Name, Type, DefaultValue, MaxLengthForShortString);
            res.m_Table = parentTable;
            return res;
        }

        // FIXV -> vraci ziskavenou value nebo hazi exception (z value lze ziskat i nove object - napr. pri prevodu c. DateTime na DateTimeKind.Utc)
        public static object FixValue(string origin, Func<string> getColumnFullName, SSColumnType wantedType, object value)
        {
            // Compatibility is checked against the base type, so an auto-increment Int32 column
            // accepts the same inputs as an Int32 column.
            var base_type = wantedType.GetBaseColumnType();

            if (value == null)
            {
                if (wantedType.IsNullable())
                    return value;
                else
                    throw new StructuredStorageException("{0} value for column '{1}' cannot be null.", origin, getColumnFullName());
            }

            var type = value.GetType();
            // An exact CLR type match passes unchanged except for DateTime: Unspecified kind is
            // relabeled as Utc without shifting the clock value, and Local kind throws.
            if (type == ConvertType(base_type))
            {
                if (type == typeof(DateTime))
                {
                    var dtValue = (DateTime)value;
                    if (dtValue.Kind != DateTimeKind.Utc)
                    {
                        if (dtValue.Kind == DateTimeKind.Unspecified)
                            value = DateTime.SpecifyKind(dtValue, DateTimeKind.Utc);
                        else
                            throw new StructuredStorageException("{0} value for column '{1}' (DateTime) must have set Utc kind (Unspecified kind will be changed to Utc).", origin, getColumnFullName());
                    }
                }
            }
            else
            {
                // Only the listed widenings are accepted: Int64 from 32-bit and smaller integers,
                // Int32 from 16-bit and smaller integers, Double from float and integer types.
                // Anything else, such as a long for an Int32 column or a decimal for Double,
                // reaches the throw.
                if (base_type == SSColumnType.Int64)
                {
                    if (type == typeof(int) || type == typeof(uint) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort))
                        return Convert.ChangeType(value, typeof(Int64));
                }
                if (base_type == SSColumnType.Int32)
                {
                    if (type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort))
                        return Convert.ChangeType(value, typeof(Int32));
                }
                if (base_type == SSColumnType.Double)
                {
                    if (type == typeof(float) || type == typeof(Int32) || type == typeof(uint) || type == typeof(UInt64) || type == typeof(Int64) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort))
                        return Convert.ChangeType(value, typeof(double));
                }

                throw new StructuredStorageException("{0} value for column '{1}' (wanted type: {2}) must be compatible with type '{3}'.", origin, getColumnFullName(), wantedType, type.Name);
            }

            return value;
        }
        public static Type ConvertType(SSColumnType type)
        {
            type = SSVerification.ValidateColumnType(type);
            // Both auto-increment types share the CLR type of their base integer type.
            switch (type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                case SSColumnType.Int32: return typeof(Int32);
                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                case SSColumnType.Int64: return typeof(Int64);
                case SSColumnType.ShortString: return typeof(string);
                case SSColumnType.Boolean: return typeof(bool);
                case SSColumnType.Double: return typeof(Double);
                case SSColumnType.Guid: return typeof(Guid);
                case SSColumnType.DateTime: return typeof(DateTime);
                case SSColumnType.TimeSpan: return typeof(TimeSpan);
                case SSColumnType.LongString: return typeof(string);
                case SSColumnType.Binary: return typeof(byte[]);
                default:
                    throw new StructuredStorageException("Unknown SSValueType value: {0}.", type);
            }
        }

        public static void CheckType(SSColumnType type, object value, Func<string> getColumnFullName)
        {
            // Exact type check with no conversion, so values must pass through FixValue first: a
            // short for an Int32 column fails here but passes after FixValue.
            if (value == null)
            {
                // NULL
                if (type.IsNullable())
                    return;
                else
                    throw new StructuredStorageException("Value of column '{0}' cannot be null.", getColumnFullName());
            }

            // Type
            var columnType = value.GetType();
            var wantedType = ConvertType(type);
            if (columnType != wantedType)
                throw new StructuredStorageException("Value of column '{0}' must be type of {1} (not {2}).", getColumnFullName(), wantedType, columnType);
        }


        // GetIndex()
        public int GetIndex()
        {
            // Only columns taken from an SSColumns collection have an index.
            if (!Index.HasValue)
                throw new StructuredStorageException("Column '{0}' has no index in Columns.", GetFullName());
            return Index.Value;
        }

        internal void AddDataToFingeprint(FingerprintGenerator fingerprint)
        {
            // Only the four persisted fields feed the fingerprint, so the table and index do not
            // change it.
            fingerprint.AddData(Name);
            fingerprint.AddData((int)Type);
            fingerprint.AddData(DefaultValue);
            fingerprint.AddData(MaxLengthForShortString);
        }

        public void CheckEqualityTo(SSColumn prevColumn)
        {
            // Names compare case-insensitively, the same way SSColumns looks them up; type,
            // default string and short-string length must match exactly.
            if (!Name.Equals(prevColumn.Name, StringComparison.OrdinalIgnoreCase)) throw new StructuredStorageException("Mismatch name of column '{0}'.", GetFullName());
            if (Type != prevColumn.Type) throw new StructuredStorageException("Mismatch type of column '{0}'.", GetFullName());
            if (DefaultValue != prevColumn.DefaultValue) throw new StructuredStorageException("Mismatch default value of column '{0}'.", GetFullName());
            if (MaxLengthForShortString != prevColumn.MaxLengthForShortString) throw new StructuredStorageException("Mismatch MaxLengthForShortString value of column '{0}'.", GetFullName());
        }
    }

    // ----------------------------------------------------------------------
    // SSColumns

    public class SSColumns : IReadOnlyList<SSColumn>
    {
        /// <summary>
        /// Case-insensitive name lookup; it holds the same clone objects as m_ColumnsList.
        /// </summary>
        Dictionary<string, SSColumn> m_Columns;
        /// <summary>
        /// Clones in insertion order, so a column's list position equals its Index.
        /// </summary>
        List<SSColumn> m_ColumnsList;

        public SSColumns(IEnumerable<SSColumn> columns)
        {
            var index = 0;
            m_Columns = new Dictionary<string, SSColumn>(StringComparer.OrdinalIgnoreCase);
            m_ColumnsList = new List<SSColumn>();
            foreach (var column in columns)
            {
                var clone = column.CloneAndSetIndex(index);
                // Dictionary.Add throws ArgumentException when a name repeats in any letter case.
                m_Columns.Add(column.Name, clone);

                m_ColumnsList.Add(clone);
                index++;
            }
        }

        // IReadOnlyList<>

        public int Count => m_Columns != null ? m_Columns.Count : 0;

        /// <summary>
        /// Positional access reads the list, which keeps the order in which columns were passed in.
        /// </summary>
        public SSColumn this[int index] => m_ColumnsList[index];

        public SSColumn this[string columnName]
        {
            get
            {
                if (!TryGetValue(columnName, out var value))
                    throw new StructuredStorageException("Columns does not contain wanted column '{0}'.", columnName);
                return value;
            }
        }
        public bool TryGetValue(string columnName, out SSColumn column)
        {
            return m_Columns.TryGetValue(columnName, out column);
        }

        /// <summary>
        /// The alias "t" turns Id into "t.Id"; a null or whitespace alias returns the bare names.
        /// </summary>
        public string[] GetColumnNames(string addTableAlias = null)
        {
            if (string.IsNullOrWhiteSpace(addTableAlias))
                return m_Columns.Keys.ToArray();
            else
                return m_Columns.Keys.Select(o => $"{addTableAlias}.{o}").ToArray();
        }

        public SSColumns GetSubset(params string[] columnNames)
        {
            // The found clones are cloned again by the new collection, so indexes restart at 0 in
            // the order of columnNames; a repeated name throws in that constructor.
            var columns = new SSColumn[columnNames.Length];
            for (int i = 0; i < columnNames.Length; i++)
            {
                if (!m_Columns.TryGetValue(columnNames[i], out columns[i]))
                    throw new StructuredStorageException("Columns does not contain column '{0}'.", columnNames[i]);
            }
            return new SSColumns(columns);
        }

        // IEnumerable
        public IEnumerator<SSColumn> GetEnumerator()
        {
            // Enumerates the dictionary values, not the index-ordered list.
            foreach (var column in m_Columns)
                yield return column.Value;
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var column in m_Columns)
                yield return column.Value;
        }
    }
}
