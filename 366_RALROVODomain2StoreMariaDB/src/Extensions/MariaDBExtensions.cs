/*
 * Maps data-model objects to and from MariaDB through reflection, matching property names to enum
 * member names or column names. Values going out pass through GetPropertyValueForSqlStatement,
 * which turns Guids into byte arrays and enums into their integral values. Those values feed the
 * parameterized update and insert builders. Rows coming back are copied into the model by
 * ParseReaderRowToModel, whose column map gives each property its reader ordinal, such as the map
 * produced with a select statement. The remaining reader extensions each read one column and give
 * null for database NULL instead of throwing.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Domain2.Store.MariaDB.Helpers;

namespace RALROVO.Domain2.Store.MariaDB.Extensions
{
    internal static class MariaDBExtensions
    {
        /// <summary>
        /// Converts a property's value to what the MySQL parameter should carry. A Guid or non-null
        /// Guid? becomes its 16-byte ToByteArray form, and an enum or nullable enum becomes its
        /// underlying integral type, so an int-backed member with value 2 gives the int 2. A null
        /// gives null, and every other type is returned as read. The insert builder relies on the
        /// null result to leave the column out.
        /// </summary>
        internal static object GetPropertyValueForSqlStatement<TEnum>(this IKVData<TEnum> model, PropertyInfo property)
            where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            if (property.PropertyType == typeof(Guid?) ||
                property.PropertyType == typeof(Guid))
            {
                if (property.GetValue(model) != null)
                {
                    return ((Guid)property.GetValue(model)).ToByteArray();
                }
                else
                {
                    return null;
                }
            }
            else if (property.PropertyType.IsEnum || DataModelHelpers.IsNullableEnum(property.PropertyType))
            {
                if (property.GetValue(model) != null)
                {
                    // For a nullable enum the Nullable wrapper is stripped first, because
                    // Enum.GetUnderlyingType needs the enum type itself.
                    Type conversionType = Enum.GetUnderlyingType(DataModelHelpers.IsNullableEnum(property.PropertyType) ? Nullable.GetUnderlyingType(property.PropertyType) : property.PropertyType);
                    return Convert.ChangeType(property.GetValue(model), conversionType);
                }
                else
                {
                    return null;
                }
            }
            return property.GetValue(model);
        }

        /// <summary>
        /// Converts the enum-keyed map to one keyed by member name and delegates, so a column is
        /// read only when its enum member name equals a property name on the model.
        /// </summary>
        internal static async Task ParseReaderRowToModel<TEnum>(this IKVData<TEnum> model, System.Data.Common.DbDataReader reader, Dictionary<TEnum, int> columnMapping) where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            Dictionary<string, int> columnMappingTmp = new Dictionary<string, int>();
            foreach (KeyValuePair<TEnum, int> pair in columnMapping)
            {
                columnMappingTmp.Add(pair.Key.ToString(), pair.Value);
            }

            await ParseReaderRowToModel(model, reader, columnMappingTmp);
        }

        /// <summary>
        /// Fills the model's properties from the current reader row, one map entry at a time: the
        /// key names the property and the value is the column ordinal. Entries that name no
        /// property are skipped silently. A NULL for a non-nullable type, or a property type with
        /// no branch below, raises a DomainException with the key in its message.
        /// </summary>
        internal static async Task ParseReaderRowToModel<TEnum>(this IKVData<TEnum> model, System.Data.Common.DbDataReader reader, Dictionary<string, int> columnMapping) where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            foreach (KeyValuePair<string, int> kv in columnMapping)
            {
                PropertyInfo property = model.GetType().GetProperty(kv.Key);
                if (property != null)
                {
                    bool parsed = false;
                    if (await reader.IsDBNullAsync(kv.Value))
                    {
                        if (DataModelHelpers.IsNullable(property.PropertyType))
                        {
                            parsed = true;
                            property.SetValue(model, null);
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "MariaDB store error: Key is not nullable but value is null " + kv.Key);
                        }
                    }
                    else if (string.IsNullOrEmpty(reader.GetString(kv.Value)) && DataModelHelpers.IsNullable(property.PropertyType))
                    {
                        parsed = true;
                        property.SetValue(model, null);
                    }
                    else if (property.PropertyType == typeof(Guid?) || property.PropertyType == typeof(Guid))
                    {
                        parsed = true;
                        property.SetValue(model, reader.GetGuid(kv.Value));
                    }
                    else if (property.PropertyType == typeof(bool?) || property.PropertyType == typeof(bool))
                    {
                        parsed = true;
                        property.SetValue(model, reader.GetBoolean(kv.Value));
                    }
                    else if (property.PropertyType == typeof(int?) || property.PropertyType == typeof(int))
                    {
                        parsed = true;
                        property.SetValue(model, reader.GetInt32(kv.Value));
                    }
                    else if (property.PropertyType == typeof(uint?) || property.PropertyType == typeof(uint))
                    {
                        parsed = true;
                        property.SetValue(model, uint.Parse(reader.GetString(kv.Value)));
                    }
                    else if (property.PropertyType == typeof(DateTime?) || property.PropertyType == typeof(DateTime))
                    {
                        parsed = true;
                        property.SetValue(model, reader.GetDateTime(kv.Value));
                    }
                    else if (property.PropertyType == typeof(string))
                    {
                        parsed = true;
                        property.SetValue(model, reader.GetString(kv.Value));
                    }
                    else if (property.PropertyType.IsEnum || DataModelHelpers.IsNullableEnum(property.PropertyType))
                    {
                        // The enum type is only known at runtime, so the generic
                        // DataModelHelpers.TryParseEnum is closed over it by reflection. The out
                        // argument comes back in methodParams[1], and a failed parse leaves parsed
                        // false so the error below is thrown.
                        var valueStr = reader.GetString(kv.Value);
                        Type enumType = (DataModelHelpers.IsNullableEnum(property.PropertyType) ? Nullable.GetUnderlyingType(property.PropertyType) : property.PropertyType);
                        object[] methodParams = new object[] { valueStr, null };
                        if ((bool)typeof(DataModelHelpers).GetMethod("TryParseEnum").MakeGenericMethod(enumType).Invoke(null, methodParams))
                        {
                            parsed = true;
                            property.SetValue(model, methodParams[1]);
                        }
                    }
                    else if (property.PropertyType == typeof(byte[]))
                    {
                        parsed = true;
                        property.SetValue(model, reader.GetValue(kv.Value) as byte[]);
                    }
                    if (!parsed)
                    {
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "MariaDB store error: Key could not be parsed: " + kv.Key);
                    }
                }
            }
        }

        internal static Tuple<string, List<MySqlParameter>> GetUpdateBaseString<TEnum>(this IKVData<TEnum> model, string tableName, List<TEnum> keysToUpdate, TEnum primaryKey, List<string> additionalKeys = null) where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            StringBuilder sb = new StringBuilder();
            string whereClause = null;
            List<MySqlParameter> param = new List<MySqlParameter>(keysToUpdate.Count + 1);
            foreach (var enumName in Enum.GetNames(typeof(TEnum)))
            {
                TEnum key = (TEnum)Enum.Parse(typeof(TEnum), enumName);
                PropertyInfo property = model.GetType().GetProperty(enumName);
                if (property != null)
                {
                    if (key.Equals(primaryKey))
                    {
                        // Column names go through CheckAndFixColumnName for reserved-word quoting,
                        // while the parameter name stays the bare member name.
                        whereClause = string.Format(" where {0}=@{1}", MariaDBHelpers.CheckAndFixColumnName(enumName), enumName);
                        param.Add(new MySqlParameter("@" + enumName, model.GetPropertyValueForSqlStatement(property)));
                    }
                    else if (keysToUpdate.Contains(key))
                    {
                        if (sb.Length == 0)
                        {
                            sb.Append("update ").Append(tableName).Append(" set ");
                        }
                        else
                        {
                            sb.Append(", ");
                        }
                        sb.Append(string.Format("{0}=@{1}", MariaDBHelpers.CheckAndFixColumnName(enumName), enumName));
                        param.Add(new MySqlParameter("@" + enumName, model.GetPropertyValueForSqlStatement(property)));
                    }
                }
            }

            if (additionalKeys != null && additionalKeys.Count > 0)
            {
                foreach (var key in additionalKeys)
                {
                    PropertyInfo property = model.GetType().GetProperty(key);
                    if (property != null)
                    {

                        if (sb.Length == 0)
                        {
                            sb.Append("update ").Append(tableName).Append(" set ");
                        }
                        else
                        {
                            sb.Append(", ");
                        }
                        sb.Append(string.Format("{0}=@{1}", MariaDBHelpers.CheckAndFixColumnName(key), key));
                        param.Add(new MySqlParameter("@" + key, model.GetPropertyValueForSqlStatement(property)));

                    }
                }
            }

            // Throws if no column is set, if the model has no property for the primary key, or if
            // no parameter was made.
            if (sb.Length == 0 || string.IsNullOrEmpty(whereClause) || param.Count == 0)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, "MariaDB store error: SQL update statement is broken");
            }
            return new Tuple<string, List<MySqlParameter>>(sb.Append(whereClause).ToString(), param);
        }

        /// <summary>
        /// Builds a parameterized insert statement. The candidate columns are keysToInsert, or
        /// every enum member name when it is null, plus additionalKeys. keysToSkip then removes
        /// names, and List.Remove takes out only the first match of each. Properties that are
        /// absent from the model, or whose converted value is null, are left out, so those columns
        /// are not named in the statement at all.
        /// </summary>
        internal static Tuple<string, List<MySqlParameter>> GetInsertBaseString<TEnum>(this IKVData<TEnum> model, string tableName, List<TEnum> keysToInsert = null, List<TEnum> keysToSkip = null, List<string> additionalKeys = null, List<KeyValuePair<string, object>> customValues = null) where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            var columnsWhichCouldBeInsert = keysToInsert == null ? Enum.GetNames(typeof(TEnum)).AsEnumerable().ToList() : keysToInsert.Select(x => x.ToString()).ToList();

            if (additionalKeys != null && additionalKeys.Count > 0)
            {
                columnsWhichCouldBeInsert.AddRange(additionalKeys);
            }

            if (keysToSkip != null && keysToSkip.Count > 0)
            {
                foreach (var key in keysToSkip)
                {
                    columnsWhichCouldBeInsert.Remove(key.ToString());
                }
            }

            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            List<MySqlParameter> param = new List<MySqlParameter>();
            foreach (var enumName in columnsWhichCouldBeInsert)
            {
                PropertyInfo property = model.GetType().GetProperty(enumName);
                if (property != null)
                {
                    var value = model.GetPropertyValueForSqlStatement(property);
                    if (value != null)
                    {
                        if (sb1.Length == 0)
                        {
                            sb1.Append("insert into ").Append(tableName).Append(" (");
                        }
                        else
                        {
                            sb1.Append(", ");
                        }

                        sb1.Append(MariaDBHelpers.CheckAndFixColumnName(enumName));

                        if (sb2.Length == 0)
                        {
                            sb2.Append(" values (");
                        }
                        else
                        {
                            sb2.Append(", ");
                        }

                        sb2.Append(string.Format("@{0}", enumName));

                        param.Add(new MySqlParameter("@" + enumName, value));
                    }
                }
            }

            // Custom values are appended with a leading comma and the raw key as column name, with
            // no reserved-word quoting. At least one model column has to open the statement first
            // for the column list to be well formed.
            if (customValues != null && customValues.Count > 0)
            {
                foreach (var keyVal in customValues)
                {
                    sb1.Append(", ");
                    sb1.Append(keyVal.Key);

                    sb2.Append(", ");
                    sb2.Append(string.Format("@{0}", keyVal.Key));

                    param.Add(new MySqlParameter("@" + keyVal.Key, keyVal.Value));
                }
            }

            if (sb2.Length == 0 || sb1.Length == 0 || param.Count == 0)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, "MariaDB store error: SQL insert statement is broken");
            }

            // Joins the two halves, for example insert into t (Id, Name) values (@Id, @Name), with
            // parameters matched by name.
            return new Tuple<string, List<MySqlParameter>>(sb1.Append(")").Append(sb2.Append(")").ToString()).ToString(), param);
        }


        /// <summary>
        /// Each of these reads column i of the current row and checks for NULL asynchronously
        /// first, returning null in that case. Otherwise the typed getter runs, and any conversion
        /// error comes from it.
        /// </summary>
        public static async Task<string> GetStringIsNullDetect(this MySqlDataReader reader, int i)
        {
            return await reader.IsDBNullAsync(i) ? null : reader.GetString(i);
        }

        public static async Task<DateTime?> GetDateTimeIsNullDetect(this MySqlDataReader reader, int i)
        {
            return await reader.IsDBNullAsync(i) ? null : (DateTime?)reader.GetDateTime(i);
        }

        public static async Task<Guid?> GetGuidIsNullDetect(this MySqlDataReader reader, int i)
        {
            return await reader.IsDBNullAsync(i) ? null : (Guid?)reader.GetGuid(i);
        }

        public static async Task<int?> GetIntIsNullDetect(this MySqlDataReader reader, int i)
        {
            return await reader.IsDBNullAsync(i) ? null : (int?)reader.GetInt32(i);
        }

        public static async Task<uint?> GetUintIsNullDetect(this MySqlDataReader reader, int i)
        {
            return await reader.IsDBNullAsync(i) ? null : (uint?)reader.GetUInt32(i);
        }

        public static async Task<byte[]> GetByteArrayIsNullDetect(this MySqlDataReader reader, int i)
        {
            // The as cast also yields null when the column value is not a byte array.
            return await reader.IsDBNullAsync(i) ? null : reader.GetValue(i) as byte[];
        }

        public static async Task<bool?> GetBoolIsNullDetect(this MySqlDataReader reader, int i)
        {
            return await reader.IsDBNullAsync(i) ? null : (bool?)reader.GetBoolean(i);
        }
    }
}
