/*
 * Maps models that implement IKVData to and from MariaDB rows by reflection, matching enum member
 * names or string keys to property names. On the write side, GetPropertyValueForSqlStatement turns
 * each property into a value a MySqlParameter can carry. GetUpdateBaseString and
 * GetInsertBaseString then assemble parameterized statements with "@Name" placeholders and return
 * the SQL text together with its parameter list. On the read side, ParseReaderRowToModel copies
 * one reader row into the matching properties, using a map from names to column ordinals; the
 * enum-keyed overload only converts its keys to strings and delegates. The builders and the reader
 * throw a DomainException of type StoreException when they cannot produce a usable result.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.Extensions
{
    /// <summary>
    /// Extension methods for use in the MariaDB implementation
    /// </summary>
    internal static class MariaDBExtensions
    {
        #region IKVData
        
        /// <summary>
        /// Converts a property value into the form used for a SQL parameter. Guid and Guid? become
        /// the 16-byte array from ToByteArray, enums and nullable enums become their underlying
        /// integral value, and every other type is returned unchanged. A null Guid or enum value
        /// yields null.
        /// </summary>
        internal static object GetPropertyValueForSqlStatement<TEnum>(this IKVData<TEnum> model,
                PropertyInfo property)
                where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            if (property.PropertyType == typeof(Guid?) || property.PropertyType == typeof(Guid))
            {
                // A Guid? that holds a value is boxed as a plain Guid, so the unboxing cast on the
                // next line works for both the nullable and the non-nullable property type.
                if (property.GetValue(model) != null)
                    return ((Guid)property.GetValue(model)).ToByteArray();
                else
                    return null;
            }
            else if (property.PropertyType.IsEnum || property.PropertyType.IsNullableEnum())
            {
                if (property.GetValue(model) != null)
                {
                    // Enum.GetUnderlyingType accepts only enum types, so the Nullable wrapper is
                    // stripped first for nullable enum properties.
                    Type convertType = Enum.GetUnderlyingType(property.PropertyType.IsNullableEnum() ? 
                        Nullable.GetUnderlyingType(property.PropertyType) : property.PropertyType);
                    // Convert.ChangeType to the underlying type yields the numeric value. For
                    // example, member 2 of an enum backed by byte becomes the byte 2.
                    return Convert.ChangeType(property.GetValue(model), convertType);
                }
                else
                    return null;
            }
            else
                return property.GetValue(model);
        }

        /// <summary>
        /// Builds a string-keyed copy of the map using each enum key's ToString name, then calls
        /// the string overload, so both overloads share the same parsing rules.
        /// </summary>
        internal static async Task ParseReaderRowToModel<TEnum>(this IKVData<TEnum> model,
                DbDataReader reader, Dictionary<TEnum,int> columnMapping)
                where TEnum : struct, IComparable, IConvertible, IFormattable
        {

            Dictionary<string, int> dictionary = new Dictionary<string, int>();
            foreach(KeyValuePair<TEnum,int> item in columnMapping)
            {
                dictionary.Add(item.Key.ToString(), item.Value);
            }
            await model.ParseReaderRowToModel(reader, dictionary);
        }

        /// <summary>
        /// For each map entry, finds the public property with exactly that name and reads the
        /// column at the mapped ordinal. Entries without a matching property are ignored. Every
        /// matched property must be assigned by one of the branches below, or the method throws.
        /// </summary>
        internal static async Task ParseReaderRowToModel<TEnum>(this IKVData<TEnum> model,
                DbDataReader reader, Dictionary<string, int> columnMapping)
                where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            foreach (KeyValuePair<string, int> kv in columnMapping)
            {
                PropertyInfo property = model.GetType().GetProperty(kv.Key);
                if (property != null)
                {
                    bool parsed = false;
                    // A database NULL is accepted only when IsNullable reports the property type
                    // as nullable. Otherwise the row cannot be represented and a DomainException
                    // is thrown.
                    if (await reader.IsDBNullAsync(kv.Value))
                    {
                        if (property.PropertyType.IsNullable())
                        {
                            parsed = true;
                            property.SetValue(model, null);
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.StoreException, "MariaDB store error: Key is not nullable but value is null " + kv.Key);
                        }
                    }
                    else
                    {
                        // This check runs before the type dispatch, so an empty text value
                        // assigned to any nullable-typed property becomes null, whatever its
                        // underlying type.
                        if (string.IsNullOrEmpty(reader.GetString(kv.Value)) && property.PropertyType.IsNullable())
                        {
                            parsed = true;
                            property.SetValue(model, null);
                        }
                        else if (property.PropertyType == typeof(Guid?) || property.PropertyType == typeof(Guid))
                        {
                            parsed = true;
                            // The write side sends Guids as byte arrays; here reader.GetGuid turns
                            // the column back into a Guid.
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
                            // The uint is read as text and parsed, so the column text must be a
                            // decimal number within uint range. Otherwise uint.Parse throws its
                            // own FormatException or OverflowException rather than a
                            // DomainException.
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
                        else if (property.PropertyType.IsEnum || property.PropertyType.IsNullableEnum())
                        {
                            // The enum type is only known at runtime, so the generic TryParseEnum
                            // is closed over it by reflection and invoked with a two-slot argument
                            // array.
                            string value = reader.GetString(kv.Value);
                            // Slot 0 holds the input text and slot 1 the out argument.
                            // MethodInfo.Invoke writes out arguments back into this array, which
                            // is why the result is read from parameters[1].
                            object[] parameters = new object[] { value, null };
                            MethodInfo method = typeof(DataModelHelpers).GetMethod(nameof(DataModelHelpers.TryParseEnum));
                            Type parseType =  property.PropertyType.IsNullableEnum() ?
                                Nullable.GetUnderlyingType(property.PropertyType) : property.PropertyType;
                            MethodInfo generic = method.MakeGenericMethod(parseType);
                            bool response = (bool)generic.Invoke(null, parameters);
                            // When TryParseEnum returns false, parsed stays false and the
                            // exception after this block reports the key.
                            if (response)
                            {
                                parsed = true;
                                property.SetValue(model, parameters[1]);
                            }
                        }
                        else if (property.PropertyType == typeof(byte[]))
                        {
                            parsed = true;
                            // The "as" cast means a column value that is not a byte array is
                            // assigned as null instead of throwing.
                            property.SetValue(model, reader.GetValue(kv.Value) as byte[]);
                        }
                    }

                    // This is reached for property types that no branch handles and for enum text
                    // that could not be parsed.
                    if (!parsed)
                    {
                        throw new DomainException(DomainExceptionType.StoreException, "MariaDB store error: Key could not be parsed: " + kv.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a generic SQL update statement base to use with keys to be updated.
        /// </summary>
        /// <typeparam name="TEnum">The enum type used</typeparam>
        /// <param name="model">The model to get the values from</param>
        /// <param name="keysToUpdate">The keys to be updated</param>
        /// <param name="primaryKey">The primary key of the model</param>
        /// <param name="additionalKeys">Additional keys that must be updated as well</param>
        /// <returns>The base for the update statement</returns>
        internal static Tuple<string, List<MySqlParameter>> GetUpdateBaseString<TEnum>(this IKVData<TEnum> model,
            string tableName, List<TEnum> keysToUpdate, TEnum primaryKey, List<string> additionalKeys = null)
            where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            // Walks the names from Enum.GetNames and builds the set clause and the where clause
            // separately. Column names pass through CheckAndFixColumnName, while placeholders use
            // the raw name. For example, if that helper leaves names unchanged, updating Name and
            // Age on table people with key Id gives "update people set Name=@Name, Age=@Age where
            // Id=@Id" with three parameters.
            StringBuilder statement = new StringBuilder();
            string keyStatement = null;
            // The capacity covers one parameter per key to update plus the primary key; additional
            // keys let the list grow past it.
            List<MySqlParameter> parameters = new List<MySqlParameter>(keysToUpdate.Count + 1);

            //Go over all available enums
            foreach (string item in Enum.GetNames(typeof(TEnum)))
            {
                TEnum enumItem = (TEnum)Enum.Parse(typeof(TEnum), item);
                PropertyInfo property = model.GetType().GetProperty(item);

                //If this enum has a corresponding parameter in the model
                if (property != null)
                {
                    //If this is the primarykey
                    if (enumItem.Equals(primaryKey))
                    {
                        // The primary-key test comes before the keysToUpdate test, so the key
                        // never appears in the set clause even if the caller also lists it for
                        // update.
                        keyStatement = string.Format(" where {0}=@{1}", item.CheckAndFixColumnName(), item);
                        parameters.Add(new MySqlParameter("@" + item, model.GetPropertyValueForSqlStatement(property)));

                    }
                    //If this item is in the list of things to be updated
                    else if (keysToUpdate.Contains(enumItem))
                    {
                        // The first clause writes the "update ... set" prefix, and every later
                        // clause only adds a comma separator.
                        if (statement.Length == 0)
                            statement.Append("update ").Append(tableName).Append(" set ");
                        else
                            statement.Append(", ");
                        statement.Append(string.Format("{0}=@{1}", item.CheckAndFixColumnName(), item));
                        parameters.Add(new MySqlParameter("@" + item, model.GetPropertyValueForSqlStatement(property)));

                    }

                }
            }

            //Need to update additional keys as well
            if (additionalKeys != null && additionalKeys.Count > 0)
            {
                // Additional keys are matched to properties by name and need not be TEnum members.
                // Names with no matching property are skipped.
                foreach (string item in additionalKeys)
                {
                    PropertyInfo property = model.GetType().GetProperty(item);
                    if (property != null)
                    {
                        if (statement.Length == 0)
                            statement.Append("update ").Append(tableName).Append(" set ");
                        else
                            statement.Append(", ");
                        statement.Append(string.Format("{0}=@{1}", item.CheckAndFixColumnName(), item));
                        parameters.Add(new MySqlParameter("@" + item, model.GetPropertyValueForSqlStatement(property)));
                    }
                }
            }

            // Throws when nothing is set or when the primary key has no matching property, so an
            // update without a where clause is never returned.
            if(statement.Length == 0 || string.IsNullOrEmpty(keyStatement) || parameters.Count == 0)
            {
                throw new DomainException(DomainExceptionType.StoreException, "MariaDB store error: SQL update statement is broken");
            }

            // The where clause is appended last, after all set clauses.
            return new Tuple<string, List<MySqlParameter>>(statement.Append(keyStatement).ToString(), parameters);
        }

        /// <summary>
        /// Gets a generic SQL insert statement
        /// </summary>
        /// <typeparam name="TEnum">The enum type used</typeparam>
        /// <param name="model">The model to get the values from</param>
        /// <param name="tableName">The name of the table to insert in</param>
        /// <param name="keysToInsert">Specific keys to insert, if ommitted all will be inserted</param>
        /// <param name="keysToSkip">These keys will be skipped</param>
        /// <param name="additionalKeys">Additional keys that will be returned that are not in model/enum. IE Picture</param>
        /// <returns>The insert statement ready to be completed (does not have a line break at the end)</returns>
        internal static Tuple<string, List<MySqlParameter>> GetInsertBaseString<TEnum>(this IKVData<TEnum> model,
            string tableName, List<TEnum> keysToInsert = null, List<TEnum> keysToSkip = null, List<string> additionalKeys = null, 
            List<KeyValuePair<string,object>> customValues = null)
            where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            // Starts from the requested keys, or from every TEnum name when none are given, then
            // appends additional names and removes skipped ones.
            List<string> enumNames = keysToInsert == null ? Enum.GetNames(typeof(TEnum)).AsEnumerable().ToList() :
                keysToInsert.Select(x => x.ToString()).ToList();//These are all the names in the enum (which should corrolate to properties)
            if (additionalKeys != null && additionalKeys.Count > 0)
            {
                enumNames.AddRange(additionalKeys);
            }

            if(keysToSkip != null && keysToSkip.Count > 0)
            {
                foreach(TEnum item in keysToSkip)
                {
                    // List.Remove deletes only the first matching name, and a name that is not
                    // present is ignored.
                    enumNames.Remove(item.ToString());
                }
            }
            

            StringBuilder statement = new StringBuilder();//This will be the string cache
            StringBuilder stage2 = new StringBuilder();//This will be the string cache of the value portion of the statement
            List<MySqlParameter> parameters = new List<MySqlParameter>(); //All parameters with values to be inserted in the sql query

            //Go over all names
            foreach (string item in enumNames)
            {
                PropertyInfo property = model.GetType().GetProperty(item);
                //If this enum has a corresponding parameter in the model
                if (property != null)
                {
                    // Properties whose converted value is null are left out of both the column
                    // list and the values list, not inserted as NULL.
                    object value = model.GetPropertyValueForSqlStatement(property);
                    if (value != null)
                    {
                        if (statement.Length == 0)
                            statement.Append("insert into ").Append(tableName).Append(" (");
                        else
                            statement.Append(", ");
                        statement.Append(item.CheckAndFixColumnName());

                        // stage2 grows in step with statement, so the n-th column always pairs
                        // with the n-th placeholder.
                        if (stage2.Length == 0)
                            stage2.Append(" values (");
                        else
                            stage2.Append(", ");
                        stage2.Append(string.Format("@{0}", item));
                        parameters.Add(new MySqlParameter("@" + item, value));
                    }
                }
            }

            //Add any custom custom parameters
            if (customValues != null && customValues.Count > 0)
            {
                // Custom keys are used verbatim as both column name and placeholder, without
                // CheckAndFixColumnName. Each one is written with a leading ", ", so they follow
                // the columns taken from the model.
                foreach (KeyValuePair<string,object> item in customValues)
                {
                    statement.Append(", ");
                    statement.Append(item.Key);

                    stage2.Append(", ");
                    stage2.Append(string.Format("@{0}", item.Key));
                    parameters.Add(new MySqlParameter("@" + item.Key, item.Value));

                }
            }

            // Throws when no column was collected, so an empty insert is never returned.
            if (stage2.Length == 0 || statement.Length == 0 || parameters.Count == 0)
            {
                throw new DomainException(DomainExceptionType.StoreException, "MariaDB store error: SQL insert statement is broken");
            }

            // Closes both lists and joins them. For example, columns A and B give "insert into t
            // (A, B) values (@A, @B)".
            return new Tuple<string, List<MySqlParameter>>(statement.Append(")").Append(stage2.Append(")").ToString()).ToString(), parameters);
        }

        #endregion
    }
}
