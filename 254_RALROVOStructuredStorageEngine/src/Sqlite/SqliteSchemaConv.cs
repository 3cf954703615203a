/*
 * Translates the storage engine's schema names, column types and values into SQLite text and back.
 * Real table names are "<schema>_<table>". Real column names start with a one-character type
 * identificator, optionally followed by the short-string length, so a column's type can be
 * recovered from its name alone. The static constructor fills two dictionaries that map types to
 * identificators and back, and every other method relies on them. Values and defaults go out as
 * SQL literal text: quoted strings with doubled apostrophes, ticks for dates and spans, 1/0 for
 * booleans and x'..' hex for binary. Values come back from reader objects, with integers expected
 * boxed as long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.StructuredStorage.Shared;

using System.Text.RegularExpressions;
using System.Globalization;

namespace RALROVO.StructuredStorage.Engine.Sqlite
{
    public static class SqliteSchemaConv
    {
        /// <summary>
        /// Type-to-identificator map used when building real column names; every supported type
        /// must have an entry or ConvertColumnNameToRealName throws.
        /// </summary>
        private static Dictionary<SSColumnType, char> m_ColumnTypeToIdentificator = null;
        /// <summary>
        /// Reverse map used when parsing real column names; it is derived from the forward map,
        /// never filled by hand.
        /// </summary>
        private static Dictionary<char, SSColumnType> m_IdentificatorToColumnType = null;
        /// <summary>
        /// Lookup of two-character uppercase hex strings indexed by byte value, filled on first use
        /// by ConvertBytesToDbHexString.
        /// </summary>
        private static string[] m_HexStringTable;

        static SqliteSchemaConv()
        {
            InitColumnTypeIdentificators();
        }

        private static void InitColumnTypeIdentificators()
        {
            m_ColumnTypeToIdentificator = new Dictionary<SSColumnType, char>();
            m_ColumnTypeToIdentificator.Add(SSColumnType.AutoIncrementedPrimaryKeyInt32, 'c');
            m_ColumnTypeToIdentificator.Add(SSColumnType.Int32, 'f');
            m_ColumnTypeToIdentificator.Add(SSColumnType.AutoIncrementedPrimaryKeyInt64, 'a');
            m_ColumnTypeToIdentificator.Add(SSColumnType.Int64, 'i');
            m_ColumnTypeToIdentificator.Add(SSColumnType.ShortString, 's');
            m_ColumnTypeToIdentificator.Add(SSColumnType.Boolean, 'b');
            m_ColumnTypeToIdentificator.Add(SSColumnType.Double, 'n');
            m_ColumnTypeToIdentificator.Add(SSColumnType.Guid, 'g');
            m_ColumnTypeToIdentificator.Add(SSColumnType.DateTime, 'd');
            m_ColumnTypeToIdentificator.Add(SSColumnType.TimeSpan, 'm');
            m_ColumnTypeToIdentificator.Add(SSColumnType.LongString, 't');
            m_ColumnTypeToIdentificator.Add(SSColumnType.Binary, 'y');

            // ToDictionary throws if two types share a character, so a duplicate identificator
            // makes the static constructor fail and the whole class unusable.
            m_IdentificatorToColumnType = m_ColumnTypeToIdentificator.ToDictionary((p) => p.Value, (p) => p.Key);
        }

        /// <summary>
        /// Example: schema "s1" and table "Orders" give "s1_Orders"; ConvertTableNameFromRealName
        /// undoes this.
        /// </summary>
        public static string ConvertTableNameToRealName(string schemaRealName, string tableName)
        {
            return string.Format("{0}_{1}", schemaRealName, tableName);
        }

        public static string ConvertTableNameFromRealName(string realTableName)
        {
            // The search starts at index 1 so the schema part is at least one character long, and
            // names of two characters or fewer are rejected outright. The first underscore found
            // ends the schema part, so a table name may itself contain underscores: "ab_My_Table"
            // yields "My_Table".
            int index = realTableName == null || realTableName.Length <= 2 ? -1 : realTableName.IndexOf('_', 1);
            if (index < 0)
            {
                throw new StructuredStorageServerException(string.Format("Real table name '{0}' is not in format '<schemaName>_<TableName>'.", realTableName));
            }
            return realTableName.Substring(index + 1);
        }

        public static string ConvertGuidToString(Guid value)
        {
            // Format "D" gives 32 hex digits with hyphens, 36 characters, which matches the size
            // GetSqlDataTypeSize reports for Guid.
            return value.ToString("D");
        }

        public static Guid ConvertStringToGuid(string value)
        {
            // ParseExact with "D" accepts only the hyphenated form written by ConvertGuidToString;
            // braces or bare digits throw FormatException.
            return Guid.ParseExact(value, "D");
        }

        public static string ConvertColumnNameToRealName(SSColumnType type, string columnName, int? maxLengthForShortString)
        {
            char typeIdentificator;
            if (m_ColumnTypeToIdentificator.TryGetValue(type, out typeIdentificator))
            {
                // The length is embedded only for ShortString and is ignored for every other type.
                // Example: ShortString, 50, "Name" gives "s50_Name", while Int32 "Age" gives
                // "f_Age".
                if (maxLengthForShortString != null && type == SSColumnType.ShortString)
                {
                    return string.Format("{0}{1}_{2}", typeIdentificator, maxLengthForShortString.Value, columnName);
                }
                else
                {
                    return string.Format("{0}_{1}", typeIdentificator, columnName);
                }
            }
            else
            {
                throw new StructuredStorageServerException(string.Format("For column type '{0}' is not defined identificator.", type));
            }
        }

        public static bool ParseIdentificatorWithOptionalNumber(string text, out char identificator, out int? number)
        {
            identificator = ' ';
            number = null;

            // Matches exactly one non-digit character followed by any number of digits, for
            // example "s", "s50" or "f"; "50" or "ab" fail.
            Regex regex = new Regex("^([^0-9])([0-9]*)$", RegexOptions.Singleline);
            Match match = regex.Match(text);
            if (match.Success)
            {
                identificator = match.Groups[1].Value[0];

                if (!string.IsNullOrEmpty(match.Groups[2].Value))
                {
                    // Digits beyond int range make int.Parse throw OverflowException rather than
                    // return false.
                    number = int.Parse(match.Groups[2].Value);
                }
            }

            return match.Success;
        }

        public static void ConvertColumnNameFromRealName(string realColumnName, out SSColumnType type, out string columnName, out int? maxLengthForShortString)
        {
            // Splitting at the first underscore keeps underscores out of the identificator part
            // while allowing them in the column name. A leading underscore (index 0) or a trailing
            // one (nothing after it) is rejected.
            int firstSplitIndex = realColumnName.IndexOf('_');
            if (firstSplitIndex <= 0 || firstSplitIndex == (realColumnName.Length - 1))
            {
                throw new StructuredStorageServerException(string.Format("Real column name '{0}' has invalid format. Expected format is '<t>_<name>' where t is identificator of column type.", realColumnName));
            }

            maxLengthForShortString = null; char charIdent;
            // Any number found is passed back even when the type is not ShortString, so "f7_X"
            // yields Int32, "X" and 7.
            if (!ParseIdentificatorWithOptionalNumber(realColumnName.Substring(0, firstSplitIndex), out charIdent, out maxLengthForShortString))
            {
                throw new StructuredStorageServerException(string.Format("Real column name '{0}' has invalid format. Expected format is '<t>_<name>' where t is must be in format <alpha> or <alpha><number>.", realColumnName));
            }

            if (!m_IdentificatorToColumnType.TryGetValue(charIdent, out type))
            {
                throw new StructuredStorageServerException(string.Format("Real column name '{0}' contains unknown identificator '{1}' of column type.", realColumnName, charIdent));
            }

            // Example trace: "s50_Name" splits at index 3, "s50" parses to 's' and 50, 's' maps to
            // ShortString, and the name is "Name".
            columnName = realColumnName.Substring(firstSplitIndex + 1);
        }

        /// <summary>
        /// Returns the SQLite storage class for the column. Boolean, DateTime and TimeSpan are
        /// INTEGER because ConvertValueToRealValue writes them as 1/0 or tick counts, and Guid is
        /// TEXT because it is written as its "D" string.
        /// </summary>
        public static string GetColumnTypeDefSql(SSColumn column)
        {
            switch (column.Type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                case SSColumnType.Boolean:
                case SSColumnType.DateTime:
                case SSColumnType.TimeSpan:
                case SSColumnType.Int32:
                case SSColumnType.Int64:
                    return "INTEGER";
                case SSColumnType.Double:
                    return "REAL";
                case SSColumnType.Guid:
                case SSColumnType.ShortString:
                case SSColumnType.LongString:
                    return "TEXT";
                case SSColumnType.Binary:
                    return "BLOB";
                default:
                    throw new StructuredStorageServerException(string.Format("Unknown SSValueType value: {0}.", column.Type));

            }
        }

        /// <summary>
        /// Reverses the quoting used for string literals: the surrounding apostrophes are dropped
        /// and doubled ones collapse, so "'it''s'" becomes "it's". Text not wrapped in apostrophes,
        /// and null, is returned unchanged.
        /// </summary>
        public static string UnescapeRealString(string s)
        {
            if (s == null || !s.StartsWith("'") || !s.EndsWith("'"))
            {
                return s;
            }
            else
            {
                s = s.Substring(1, s.Length - 2).Replace("''", "'");
                return s;
            }
        }

        /// <summary>
        /// Returns a size estimate in bytes per column type. ShortString counts four bytes per
        /// allowed character, so a length of 50 gives 200, while LongString and Binary use a fixed
        /// 1000.
        /// </summary>
        public static int GetSqlDataTypeSize(SSColumn column)
        {
            switch (column.Type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                    return 4;
                case SSColumnType.Int32:
                    return 4;

                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                    return 8;
                case SSColumnType.Int64:
                    return 8;

                case SSColumnType.ShortString:
                    return column.MaxLengthForShortString * 4;

                case SSColumnType.Boolean:
                    return 1;

                case SSColumnType.Double:
                    return 8;

                case SSColumnType.Guid:
                    return 36;

                case SSColumnType.DateTime:
                    return 8;

                case SSColumnType.TimeSpan:
                    return 8;

                case SSColumnType.LongString:
                    return 1000;

                case SSColumnType.Binary:
                    return 1000;

                default:
                    throw new StructuredStorageServerException(string.Format("Unknown SSValueType value: {0}.", column.Type));
            }
        }

        /// <summary>
        /// True only for the types whose stored length depends on the value; all other types,
        /// including unknown ones, return false.
        /// </summary>
        public static bool HasSqlDataTypeVariableLength(SSColumnType type)
        {
            switch (type)
            {
                case SSColumnType.ShortString:
                case SSColumnType.LongString:
                case SSColumnType.Binary:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Parses a default as stored in the schema back into a typed value. Numbers use the
        /// invariant culture, and DateTime and TimeSpan expect the tick strings produced by
        /// ConvertDefaultValueToReal. Auto-increment, LongString and Binary columns never carry a
        /// default, so they return null.
        /// </summary>
        public static object ConvertDefaultValueFromReal(SSColumnType type, string realDefaultValue)
        {
            switch (type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                    return null;
                case SSColumnType.Int32:
                    return int.Parse(realDefaultValue, CultureInfo.InvariantCulture);

                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                    return null;
                case SSColumnType.Int64:
                    return long.Parse(realDefaultValue, CultureInfo.InvariantCulture);

                case SSColumnType.ShortString:
                    return realDefaultValue;

                case SSColumnType.Boolean:
                    // Only "1" or "true" in any letter case is true; any other text, including
                    // null, becomes false.
                    return realDefaultValue == "1" || realDefaultValue?.ToLower() == "true";

                case SSColumnType.Double:
                    return double.Parse(realDefaultValue, CultureInfo.InvariantCulture);

                case SSColumnType.Guid:
                    return Guid.Parse(realDefaultValue);

                case SSColumnType.DateTime:
                    // The tick count is read as UTC, matching the AdjustToUniversal conversion
                    // used when the default was written.
                    return new DateTime(long.Parse(realDefaultValue), DateTimeKind.Utc);

                case SSColumnType.TimeSpan:
                    return TimeSpan.FromTicks(long.Parse(realDefaultValue));

                case SSColumnType.LongString:
                    return null;

                case SSColumnType.Binary:
                    return null;

                default:
                    throw new StructuredStorageServerException(string.Format("Unknown SSValueType value: {0}.", type));
            }
        }

        /// <summary>
        /// Doubles every apostrophe so the text can sit inside a single-quoted SQL literal; null
        /// passes through as null.
        /// </summary>
        public static string EscapeText(string s)
        {
            if (s != null)
            {
                return s.Replace("'", "''");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns either an empty string or a clause with a leading space, such as " DEFAULT 42",
        /// so the result can be appended directly to a column definition. A null default gives an
        /// empty string for every type.
        /// </summary>
        public static string ConvertDefaultValueToReal(SSColumnType type, string defaultValue)
        {
            if (defaultValue == null)
            {
                return string.Empty;
            }

            string realDefaultValue = null;

            switch (type)
            {
                case SSColumnType.ShortString:
                    realDefaultValue = string.Format("'{0}'", EscapeText(defaultValue));
                    break;

                case SSColumnType.Int32:
                case SSColumnType.Int64:
                case SSColumnType.Double:
                    double parsedNumber;
                    // Text that parses as a double is written unquoted, so "42" gives "DEFAULT 42"
                    // and "abc" gives "DEFAULT 'abc'". The check uses double for all three types,
                    // so "1.5" is also kept unquoted on an Int32 column.
                    realDefaultValue = double.TryParse(defaultValue, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedNumber)
                        ? defaultValue
                        : string.Format("'{0}'", EscapeText(defaultValue));
                    break;

                case SSColumnType.Boolean:
                    // Normalised to 1 or 0 so that ConvertDefaultValueFromReal, which checks for
                    // "1", reads it back.
                    realDefaultValue = defaultValue == "1" || defaultValue?.ToLower() == "true" ? "1" : "0";
                    break;

                case SSColumnType.Guid:
                    realDefaultValue = string.Format("'{0}'", EscapeText(defaultValue));
                    break;

                case SSColumnType.DateTime:
                    // Expects round-trip "o" text, converts it to UTC and stores the tick count,
                    // so the default matches how DateTime values themselves are stored.
                    realDefaultValue = DateTime.ParseExact(defaultValue, "o", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).Ticks.ToString(CultureInfo.InvariantCulture);
                    break;

                case SSColumnType.TimeSpan:
                    // Expects constant "c" format; for example "01:00:00" becomes 36000000000
                    // ticks.
                    realDefaultValue = TimeSpan.ParseExact(defaultValue, "c", CultureInfo.InvariantCulture).Ticks.ToString(CultureInfo.InvariantCulture);
                    break;

                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                case SSColumnType.LongString:
                case SSColumnType.Binary:
                    // A null here makes the method return an empty string, so these types never
                    // get a DEFAULT clause.
                    realDefaultValue = null;
                    break;

                default:
                    throw new StructuredStorageServerException(string.Format("Unknown SSValueType value: {0}.", type));
            }

            if (realDefaultValue != null)
            {
                return string.Format(" DEFAULT {0}", realDefaultValue);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Renders a value as SQL literal text. Each cast below unboxes, so the value must be boxed
        /// as exactly the matching CLR type; a boxed int passed for Int64 throws
        /// InvalidCastException.
        /// </summary>
        public static string ConvertValueToRealValue(SSColumnType type, object value)
        {
            // Only types for which IsNullable holds turn null into the keyword null. For other
            // types null reaches the casts below, where value types throw, while a null string is
            // rendered as the empty literal ''.
            if (value == null && type.IsNullable())
            {
                return ("null");
            }

            string realValue = null;

            switch (type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                case SSColumnType.Int32:
                    realValue = ((int)value).ToString(CultureInfo.InvariantCulture);
                    break;

                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                case SSColumnType.Int64:
                    realValue = ((long)value).ToString(CultureInfo.InvariantCulture);
                    break;

                case SSColumnType.ShortString:
                case SSColumnType.LongString:
                    realValue = string.Format(@"'{0}'", EscapeText((string)value));
                    break;

                case SSColumnType.Boolean:
                    realValue = (bool)value ? "1" : "0";
                    break;

                case SSColumnType.Double:
                    realValue = ((double)value).ToString(CultureInfo.InvariantCulture);
                    break;

                case SSColumnType.Guid:
                    realValue = string.Format(@"'{0}'", ConvertGuidToString((Guid)value));
                    break;

                case SSColumnType.DateTime:
                    // Only the tick count is written, so the DateTimeKind is dropped;
                    // ConvertRealValueToValue always reads the value back as UTC.
                    realValue = ((DateTime)value).Ticks.ToString(CultureInfo.InvariantCulture);
                    break;

                case SSColumnType.TimeSpan:
                    realValue = ((TimeSpan)value).Ticks.ToString(CultureInfo.InvariantCulture);
                    break;

                case SSColumnType.Binary:
                    // Binary is written as an x'..' hex literal rather than quoted text.
                    realValue = ConvertBytesToDbHexString((byte[])value);
                    break;

                default:
                    throw new StructuredStorageServerException(string.Format("Unknown SSValueType value: {0}.", type));
            }

            return realValue;
        }

        /// <summary>
        /// Converts a value read from SQLite back to the engine's CLR type. Integer-backed types
        /// are cast from long, which is the form these casts require. Only string and binary
        /// columns map DBNull to null; DBNull for any other type throws InvalidCastException.
        /// </summary>
        public static object ConvertRealValueToValue(SSColumnType type, object realDbValue)
        {
            object value = null;

            switch (type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                case SSColumnType.Int32:
                    // The long is narrowed to int; the stored number came from an int, so it fits
                    // unless the column was written by other means.
                    value = (int)((long)realDbValue);
                    break;

                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                case SSColumnType.Int64:
                    value = (long)realDbValue;
                    break;
                
                case SSColumnType.ShortString:
                case SSColumnType.LongString:
                    value = realDbValue == DBNull.Value ? null : (string)realDbValue;
                    break;

                case SSColumnType.Boolean:
                    // Only exactly 1 is true, matching the 1/0 encoding written by
                    // ConvertValueToRealValue.
                    value = ((long)realDbValue == 1);
                    break;

                case SSColumnType.Double:
                    value = (double)realDbValue;
                    break;

                case SSColumnType.Guid:
                    // Accepts either a Guid already produced by the reader or the "D" text written
                    // by ConvertValueToRealValue.
                    value = realDbValue is Guid ? (Guid)realDbValue : ConvertStringToGuid((string)realDbValue);
                    break;

                case SSColumnType.DateTime:
                    value = new DateTime((long)realDbValue, DateTimeKind.Utc);
                    break;

                case SSColumnType.TimeSpan:
                    value = TimeSpan.FromTicks((long)realDbValue);
                    break;

                case SSColumnType.Binary:
                    value = realDbValue == DBNull.Value ? null : (byte[])realDbValue;
                    break;

                default:
                    throw new StructuredStorageServerException(string.Format("Unknown SSValueType value: {0}.", type));
            }

            return value;
        }

        /// <summary>
        /// Převod řady bytů na hexadecimální zápis bytů ve tvaru x'aa5612..'
        /// </summary>
        public static string ConvertBytesToDbHexString(byte[] binary)
        {
            // The table is filled on the first call and reused afterwards, so each byte becomes a
            // lookup instead of a format call.
            if (m_HexStringTable == null)
            {
                m_HexStringTable = new string[256];
                for (int i = 0; i < 256; i++)
                {
                    m_HexStringTable[i] = i.ToString("X2");
                }
            }

            // The capacity is three characters for x' and the closing apostrophe plus two per
            // byte; for example {0x0A, 0xFF} gives "x'0AFF'", seven characters.
            StringBuilder sb = new StringBuilder(3 + binary.Length * 2);

            sb.Append("x\'");
            foreach (byte b in binary)
            {
                sb.Append(m_HexStringTable[b]);
            }
            sb.Append("\'");

            return sb.ToString();
        }
    }
}
