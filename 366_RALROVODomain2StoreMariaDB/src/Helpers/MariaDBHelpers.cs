/*
 * Builds the SQL text fragments and MySqlParameter values used to query MariaDB tables: select
 * lists with their column-ordinal maps, filter clauses, ordering, paging, deletes and
 * reserved-word quoting. The select base ends in where 1=1 so that each filter clause, which
 * starts with and, can be appended directly. Filter parameters are named @filter_ followed by the
 * key. Apart from dates and booleans, filter values pass through the '/' escape handling before
 * binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using MySql.Data.MySqlClient;

namespace RALROVO.Domain2.Store.MariaDB.Helpers
{
    internal static class MariaDBHelpers
    {
        internal const char SqlEscapeChar = '\\';
        internal const char SqlStringChar = '\'';
        
        /// <summary>
        /// When DataModelHelpers reports filter characters in the value, the clause matches either
        /// exact equality or LIKE, and the bound value keeps '_' and '%' escaped for LIKE.
        /// Otherwise only equality is used.
        /// </summary>
        internal static Tuple<string, MySqlParameter> GetFilterStringParam(string key, string value)
        {
            if (DataModelHelpers.CheckIfStringContainsCharsForFilter(value))
            {
                return new Tuple<string, MySqlParameter>(string.Format(" and ({0} = @filter_{0} or {0} like @filter_{0})", key), new MySqlParameter("@filter_" + key, Filter_HandleEscapeChars(value, true)));
            }
            return new Tuple<string, MySqlParameter>(string.Format(" and {0} = @filter_{0}", key), new MySqlParameter("@filter_" + key, Filter_HandleEscapeChars(value)));
        }

        internal static Tuple<string, MySqlParameter> GetFilterNumberParam(string key, string value)
        {
            return new Tuple<string, MySqlParameter>(string.Format(" and {0}{1}@filter_{0}", key, GetFilterOperator(key, value)), new MySqlParameter("@filter_" + key, Filter_HandleEscapeChars(value.Substring(value.IndexOf(' ') + 1))));
        }

        /// <summary>
        /// Returns = when the value does not start with =, &lt; or &gt;. Otherwise the operator is
        /// the text before the first space and may hold only those three characters, or a
        /// DomainException is thrown. A value starting with an operator but lacking a space makes
        /// Substring throw.
        /// </summary>
        private static string GetFilterOperator(string key, string value)
        {
            if (!(value.StartsWith("=") || value.StartsWith(">") || value.StartsWith("<")))
            {
                return "=";
            }
            var op = value.Substring(0, value.IndexOf(' '));
            if (op.Any(c => c != '=' && c != '<' && c != '>'))
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, "Invalid filter operator: " + key);
            }
            return op;
        }

        /// <summary>
        /// Strips a leading operator and its space before parsing the date, then binds the parsed
        /// DateTime. It returns null when the date does not parse, which callers have to handle.
        /// </summary>
        internal static Tuple<string, MySqlParameter> GetFilterDateParam(string key, string value)
        {
            if (
                DataModelHelpers.TryParseDateTime(value.StartsWith("=") || value.StartsWith(">") || value.StartsWith("<") ? value.Substring(value.IndexOf(' ') + 1) : value, out DateTime datum))
            {
                return new Tuple<string, MySqlParameter>(
                    string.Format(" and {0}{1}@filter_{0}", key, GetFilterOperator(key, value)),
                    new MySqlParameter("@filter_" + key, datum));
            }
            return null;
        }
        
        
        /// <summary>
        /// Turns '/' escapes into backslash escapes: "//" becomes a literal '/', "/_" and "/%" keep
        /// '_' and '%' as escaped characters for LIKE (as plain characters otherwise), and a quote
        /// stays as it is. Placeholder strings keep earlier swaps safe from the later Replace calls,
        /// so the order of the calls matters.
        /// </summary>
        private static string Filter_HandleEscapeChars(string filter, bool forLike = false)
        {
            if (filter.Contains('/') || filter.Contains('\\') || filter.Contains('\''))
            {
                var replaceChar1 = Guid.Parse("{592CEC8E-5056-4826-9126-999D5C70CEE5}").ToString();
                var replaceChar2 = Guid.Parse("{9159FF3E-4922-4104-BAEC-2AC96A508108}").ToString();
                var replaceChar3 = Guid.Parse("{2930BBD5-7E29-4926-8260-80B2EBC922DB}").ToString();
                var replaceStr2 = '\\';
                var replaceStr3 = '%';

                filter = filter.Replace("//", replaceChar1)
                    .Replace("/_", replaceChar2)
                    .Replace($"/{replaceStr3}",
                        replaceChar3)
                    .Replace('/', replaceStr2).Replace(replaceChar3, forLike ? $"{replaceStr2}{replaceStr3}" : replaceStr3.ToString())
                    .Replace(replaceChar2, forLike ? $"{replaceStr2}_" : "_").Replace(replaceChar1, '/'.ToString());
            }
            return filter;
        }

        /// <summary>
        /// Binds 0 for 0 or for false in any letter case, and 1 for any other text, so no also
        /// gives 1.
        /// </summary>
        internal static Tuple<string, MySqlParameter> GetFilterBoolParam(string key, string value)
        {
            return new Tuple<string, MySqlParameter>(string.Format(" and {0}=@filter_{0}", key), new MySqlParameter("@filter_"+key,
                value.Equals("0") || value.Equals("false", StringComparison.InvariantCultureIgnoreCase) ? "0" : "1"));
        }

        /// <summary>
        /// Keeps asc or desc as given, in any letter case, and uses ASC for null or any other
        /// value; Desc gives key Desc.
        /// </summary>
        internal static string GetOrderByParam(string key, string value)
        {
            return string.Format("{0} {1}", key, value == null || (!value.Equals("asc", StringComparison.InvariantCultureIgnoreCase) && !value.Equals("desc", StringComparison.InvariantCultureIgnoreCase)) ? "ASC" : value);
        }

        /// <summary>
        /// Drops everything up to and including the first occurrence of prefix before parsing, so
        /// prefix sort_ and value sort_Name parse Name. A value without the prefix is parsed whole.
        /// </summary>
        internal static bool TryParseEnumForFilterOrOrderBy<TEnum>(string prefix, string value,
            out TEnum parsedKey) where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            string parsedKeyStr = value;
            if (value.Contains(prefix))
            {
                parsedKeyStr = value.Substring(value.IndexOf(prefix) + prefix.Length);
            }
            if (DataModelHelpers.TryParseEnum<TEnum>(parsedKeyStr, out parsedKey))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the Try form, a failed parse throws a DomainException naming key, or the enum
        /// type when key is empty.
        /// </summary>
        internal static TEnum TryParseEnum<TEnum>(string key, string value) where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            if (DataModelHelpers.TryParseEnum(value, out TEnum retValue))
            {
                return retValue;
            }
            throw new DomainException(DomainExceptionType.STORE_ERROR, "Convert data from DB error: " + (string.IsNullOrEmpty(key)? typeof(TEnum).ToString():key));
        }

        /// <summary>
        /// Selects every enum member except keysToSkip, in the order DataModelHelpers.EnumGetValues
        /// gives. It maps each member back from its name to its position in the select list, which
        /// is the reader ordinal that ParseReaderRowToModel needs.
        /// </summary>
        internal static StringBuilder GetSelectBaseString<TEnum>(string tableName, out Dictionary<TEnum, int> columnMapping, List<TEnum> keysToSkip = null) where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            Dictionary<string, int> columnMappingTmp = new Dictionary<string, int>();
            var columnsWhichCouldBeSelected = DataModelHelpers.EnumGetValues<TEnum>().ToList();

            if (keysToSkip != null && keysToSkip.Count > 0)
            {
                foreach (var key in keysToSkip)
                {
                    columnsWhichCouldBeSelected.Remove(key);
                }
            }

            var retValue = GetSelectBaseString(tableName, columnsWhichCouldBeSelected.Select(x => x.ToString()).ToList(), out columnMappingTmp);

            columnMapping = new Dictionary<TEnum, int>();
            foreach (var pair in columnMappingTmp)
            {
                columnMapping.Add((TEnum)Enum.Parse(typeof(TEnum), pair.Key), pair.Value);
            }

            return retValue;
        }

        /// <summary>
        /// Ordinals count from 0 in list order; a duplicate column name makes Dictionary.Add throw.
        /// </summary>
        internal static StringBuilder GetSelectBaseString(string tableName, List<string> columns, out Dictionary<string, int> columnMapping)
        {
            StringBuilder sb = new StringBuilder();
            columnMapping = new Dictionary<string, int>();
            int i = 0;
            foreach (var columnName in columns)
            {
                if (sb.Length == 0)
                {
                    sb.Append("select ");
                }
                else
                {
                    sb.Append(", ");
                }
                sb.Append(CheckAndFixColumnName(columnName));
                columnMapping.Add(columnName, i);
                i++;
            }
            sb.Append(" from ").Append(tableName).Append(" where 1=1");
            return sb;
        }

        /// <summary>
        /// A Guid id is bound as its ToByteArray bytes, the same form
        /// GetPropertyValueForSqlStatement uses for writes, so it compares against stored values in
        /// that form.
        /// </summary>
        internal static Tuple<string, MySqlParameter> GetDeleteBaseString(string tableName, string idColumnName, object idValue)
        {
            string resultString = string.Format("delete from {0} where {1} = @id", tableName, CheckAndFixColumnName(idColumnName));
            var paramId = new MySqlParameter();
            paramId.ParameterName = "@id";

            if (idValue is Guid)
            {
                paramId.Value = ((Guid)idValue).ToByteArray();
            }
            else
            {
                paramId.Value = idValue;
            }
            return new Tuple<string, MySqlParameter>(resultString, paramId);
        }

        /// <summary>
        /// Appends limit pageFrom,pageTo only when pageFrom is set. MySQL reads the first number as
        /// the offset and the second as the row count, so from 20 and to 10 yield limit 20,10. A
        /// missing pageTo gives a count of 1.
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

        /// <summary>
        /// Wraps a name in backticks only when IsMariaDbReservedWord matches, which here is just
        /// group and key, compared after ToLower.
        /// </summary>
        internal static string CheckAndFixColumnName(string columnName)
        {
            if (IsMariaDbReservedWord(columnName))
            {
                return $"`{columnName}`";
            }
            return columnName;
        }

        internal static bool IsMariaDbReservedWord(string word)
        {
            if (word.ToLower() == "group" || word.ToLower() == "key")
            {
                return true;
            }
            return false;
        }
        
        
    }
}
