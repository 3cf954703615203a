/*
 * Builds pieces of SQL text and parameters for MySQL/MariaDB queries: filter clauses for text,
 * number, date and boolean values, ORDER BY terms, base SELECT and DELETE statements, and LIMIT
 * paging. Each filter builder returns a clause starting with " and " plus a parameter named
 * "@filter_" followed by the key. These clauses are meant to be appended after the "where 1=1"
 * that GetSelectBaseString ends with. Column names pass through CheckAndFixColumnName, which
 * back-quotes the names it treats as reserved. The enum overload of GetSelectBaseString turns enum
 * members into column names and reports each one's position in the select list.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.StatServer.Shared.Helpers.Marshallers.Auto;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.Domain2.Store.MariaDB.Helpers
{
    internal static class MariaDBHelpers
    {
        internal const Char SqlEscapeChar = '\\';
        internal const Char SqlStringChar = '\'';

        /// <summary>
        /// Builds a LIKE filter. Through the escape handling, "/" acts as the caller's escape
        /// character and "//" stands for a literal slash: "a/%" becomes "a\%", which matches a
        /// literal percent sign. The key is put into the SQL text as it is.
        /// </summary>
        internal static Tuple<string, MySqlParameter> GetFilterStringParam(string key, string value)
        {
            string sql = String.Format(" and {0} like @filter_{0}", key);
            string param = Filter_HandleEscapeChars(value);

            return new Tuple<string, MySqlParameter>(sql, new MySqlParameter("@filter_" + key, param));
        }
        internal static Tuple<string, MySqlParameter> GetFilterNumberParam(string key, string value)
        {
            string sql = String.Format(" and {0}{1}@filter_{0}", key, Filter_GetOperator(value));
            string param = Filter_HandleEscapeChars(value.Substring(value.IndexOf(' ') + 1));

            return new Tuple<string, MySqlParameter>(sql, new MySqlParameter("@filter_" + key, param));
        }
        /// <summary>
        /// Uses the same "operator value" form. Returns null when the text after the first space
        /// does not parse as a date, so callers must check for null before using the result.
        /// </summary>
        internal static Tuple<string, MySqlParameter> GetFilterDateParam(string key, string value)
        {
            DateTime dt;
            if (DataModelHelpers.TryParseDateTime(value.Substring(value.IndexOf(' ') + 1), out dt))
            {
                string sql = String.Format(" and {0}{1}@filter_{0}", key, Filter_GetOperator(value));

                return new Tuple<string, MySqlParameter>(sql, new MySqlParameter("@filter_" + key, dt));
            }

            return null;
        }

        private static readonly string[] FilterOperators = { "=", "<", ">", "<=", ">=", "<>" };

        /// <summary>
        /// Uses the text before the first space only if the value starts with "=", "&lt;" or
        /// "&gt;", contains a space, and that text exactly matches an entry in FilterOperators. For
        /// example, "&lt;&gt; 5" gives "&lt;&gt;", but "=&gt; 5" gives "=", while the number
        /// builder still strips "=&gt; " and passes "5".
        /// </summary>
        private static string Filter_GetOperator(string value)
        {
            if ((value.StartsWith("=") || value.StartsWith(">") || value.StartsWith("<")) && value.Contains(' '))
            {
                string op = value.Substring(0, value.IndexOf(' '));
                if (FilterOperators.Contains(op))
                {
                    return op;
                }
            }

            return "=";
        }

        /// <summary>
        /// Order matters. "//" is first swapped for a fresh GUID string, which holds only hex
        /// digits and hyphens. Then backslashes are doubled, quotes escaped, the remaining single
        /// slashes turned into backslashes, and the GUID swapped back to "/". For example,
        /// "a//b/_c'" becomes "a/b\_c\'". Values without these characters are returned unchanged.
        /// </summary>
        private static string Filter_HandleEscapeChars(string filter)
        {
            if (filter.Contains('/') || filter.Contains('\\') || filter.Contains('\''))
            {
                Guid tempReplace = Guid.NewGuid();
                filter = filter.Replace("//", tempReplace.ToString())
                               .Replace("\\".ToString(), "\\\\")
                               .Replace("'".ToString(), "\\'")
                               .Replace("/", "\\")
                               .Replace(tempReplace.ToString(), "/");
            }

            return filter;
        }

        internal static Tuple<string, MySqlParameter> GetFilterBoolParam(string key, string value)
        {
            string sql = String.Format(" and {0}=@filter_{0}", key);
            // Only "0" or "false" in any case give "0"; anything else, including empty text, gives
            // "1".
            string param = (value.Equals("0") || value.Equals("false", StringComparison.InvariantCultureIgnoreCase)) ? "0" : "1";


            return new Tuple<string, MySqlParameter>(sql, new MySqlParameter("@filter_" + key, param));
        }

        /// <summary>
        /// Null, or any direction other than asc/desc in any case, becomes "ASC". Valid values keep
        /// the caller's casing, so "Desc" stays "Desc".
        /// </summary>
        internal static string GetOrderByParam(string key, string value)
        {
            return String.Format("{0} {1}", key, (value == null || (!value.Equals("asc", StringComparison.InvariantCultureIgnoreCase)
                                                              && !value.Equals("desc", StringComparison.InvariantCultureIgnoreCase)))
                                                   ? "ASC"
                                                   : value);
        }

        /// <summary>
        /// Drops everything up to and including the first occurrence of prefix: prefix "f_" with
        /// value "f_Name" parses "Name". A value without the prefix is parsed whole.
        /// </summary>
        internal static bool TryParseEnumForFilterOrOrderBy<TEnum>(string prefix, string value, out TEnum parsedKey)
            where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            string tempKey = value;
            if (value.Contains(prefix))
            {
                tempKey = value.Substring(value.IndexOf(prefix) + prefix.Length);
            }

            if (DataModelHelpers.TryParseEnum<TEnum>(tempKey, out parsedKey)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Throws DomainException of type MySqlRowConvertError when value does not parse. The
        /// message names key, or the enum type when key is null or empty.
        /// </summary>
        internal static TEnum TryParseEnum<TEnum>(string key, string value)
            where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            TEnum parsedValue;
            if (DataModelHelpers.TryParseEnum(value, out parsedValue)) {
                return parsedValue;
            }

            throw new DomainException(DomainExceptionType.MySqlRowConvertError, "Convert data from DB error: " + (String.IsNullOrEmpty(key) ? typeof(TEnum).ToString() : key));
        }

        /// <summary>
        /// Columns follow the order of DataModelHelpers.EnumGetValues minus keysToSkip.
        /// columnMapping gives each member's index in the select list, which matches reader
        /// ordinals.
        /// </summary>
        internal static StringBuilder GetSelectBaseString<TEnum>(string tableName, out Dictionary<TEnum, int> columnMapping, List<TEnum> keysToSkip = null)
            where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            Dictionary<string, int> tempColMapp = new Dictionary<string, int>();

            List<TEnum> enumValues = DataModelHelpers.EnumGetValues<TEnum>().ToList();
            if (keysToSkip != null && keysToSkip.Count > 0)
            {
                foreach (TEnum key in keysToSkip)
                {
                    enumValues.Remove(key);
                }
            }

            var result = GetSelectBaseString(tableName, enumValues.Select(x => x.ToString()).ToList(), out tempColMapp);
            columnMapping = new Dictionary<TEnum, int>();
            foreach (KeyValuePair<string, int> kvp in tempColMapp)
            {
                // Enum.Parse reads back the names produced by ToString above, so each entry maps
                // to its enum member.
                columnMapping.Add((TEnum)Enum.Parse(typeof(TEnum), kvp.Key), kvp.Value);
            }
            return result;
        }

        /// <summary>
        /// Example: table t_user with columns Id and Group gives "select Id, `Group` from t_user
        /// where 1=1" and mapping {Id:0, Group:1}, keyed by the unquoted names. A repeated column
        /// makes Dictionary.Add throw. An empty list yields " from t_user where 1=1" with no select
        /// keyword.
        /// </summary>
        internal static StringBuilder GetSelectBaseString(string tableName, List<string> columns, out Dictionary<string, int> columnMapping)
        {
            StringBuilder sql = new StringBuilder();

            columnMapping = new Dictionary<string, int>();
            int colCount = 0;
            foreach (string value in columns)
            {
                if (sql.Length == 0) { sql.Append("select "); } else { sql.Append(", "); }
                
                sql.Append(CheckAndFixColumnName(value));

                columnMapping.Add(value, colCount);
                colCount++;
            }

            sql.Append(" from ").Append(tableName).Append(" where 1=1");

            return sql;
        }

        /// <summary>
        /// A Guid id is sent as its 16-byte ToByteArray form, so the column must hold GUIDs as
        /// binary in that byte order. Any other value is passed as it is.
        /// </summary>
        internal static Tuple<string, MySqlParameter> GetDeleteBaseString(string tableName, string idColumnName, object idValue)
        {
            string sql = string.Format("delete from {0} where {1} = @id", tableName, CheckAndFixColumnName(idColumnName));

            MySqlParameter p = new MySqlParameter();
            p.ParameterName = "@id";
            if (idValue is Guid)
            {
                p.Value = ((Guid)idValue).ToByteArray();
            }
            else { p.Value = idValue; }

            return new Tuple<string, MySqlParameter>(sql, p);
        }

        /// <summary>
        /// Writes MySQL "limit offset,count", so pageTo is a row count, not an end position.
        /// pageFrom 20 and pageTo 10 give " limit 20,10", which is rows 21 to 30. Without pageTo
        /// one row is returned; without pageFrom nothing is added, even when pageTo is set.
        /// </summary>
        internal static void AddPaging(uint? pageFrom, uint? pageTo, ref StringBuilder sql)
        {
            if (pageFrom.HasValue)
            {
                sql.Append(" limit ").Append(pageFrom.ToString()).Append(",");
                if (pageTo.HasValue)
                {
                    sql.Append(pageTo.ToString());
                }
                else
                {
                    sql.Append("1");
                }
            }
        }

        internal static string CheckAndFixColumnName(string columnName)
        {
            if (IsMariaDbReservedWord(columnName))
            {
                return String.Format("`{0}`", columnName);
            }
            else
            {
                return columnName;
            }
        }

        internal static bool IsMariaDbReservedWord(string word)
        {
            // Only "group" and "key" count as reserved, in any case; every other name passes
            // unquoted.
            if (word.ToLower() == "group" || word.ToLower() == "key") return true;

            return false;
        }
    }
}
