/*
 * Converts request and response message objects to and from Newtonsoft JSON by reflecting over
 * their properties. Writing skips null properties and emits scalar values as strings, with dates
 * and time spans in XML format. Reading matches property names case-insensitively and converts
 * values back to each property's type. Key-value data, held as List<KeyValuePair<string, object>>
 * or arrays of such lists, is walked recursively on both sides. A per-call dictionary tracks lists
 * already seen, so a list reached twice is written once plus a reference marker, and the reader
 * restores it as one shared list instance.
 */
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.RemoteData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace RALROVO.Domain2.Shared.Extensions
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Added to the JSON object of a list that is reached more than once; it holds that list's
        /// numeric id.
        /// </summary>
        public const string RalrovoJsonIdWhenRecursion = "ralrovoJsonId";
        /// <summary>
        /// The single property of an object that stands in for an earlier list carrying the same
        /// id.
        /// </summary>
        public const string RalrovoJsonRefWhenRecursion = "ralrovoJsonRef";

        /// <summary>
        /// Метод, который преобразует JSON-объект в пассивный DTO (без методов)
        ///
        /// Primitive data types are supported automatically
        /// Also supported the following data types:
        ///   - Guid
        ///   - enum (strings, that match names of enums)
        ///
        /// Самодельные классы (тут имеются в виду любые нестандартные данные, в том числе и энумы, которые не numeric)
        /// реализованы только один уровень вложенности!
        /// Для того, чтобы вложенных уровней не было, эти данные передаются в виде List<KeyValuePair<string, object>>.
        ///
        ///
        /// Arrays are supported for the following data types:
        ///   - primitive data types, supported by Convert.ChangeType
        ///   - Guid (array will contain strings)
        ///   - List<KeyValuePair<string, object>> (parsed by JsonArrayToKVListConverter method)
        ///   - List<KeyValuePair<string, object>>[] (parsed by JsonArrayToKVListConverter method)
        ///   - ResponseMessageBase
        ///   - Enum (strings, that match names of enums)
        /// </summary>
        /// <typeparam name="T">RequestMessageBase или ResponseMessageBase объект, в который будет записана десериализованная JSON-строка</typeparam>
        /// <param name="json">Объект, который необходимо десериализовать</param>
        public static T JsonToObjectConverter<T>(this JObject json, Action<string> debugWrite = null) where T : class, new()
        {
            if (debugWrite != null) debugWrite("Client 4.1");

            // Only derived message types pass, because IsSubclassOf is false for the type itself,
            // so RequestMessageBase and ResponseMessageBase themselves are rejected here.
            if (!typeof(T).IsSubclassOf(typeof(RequestMessageBase))
                && !typeof(T).IsSubclassOf(typeof(ResponseMessageBase)))
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Unsupported type, only RequestMessageBase or ResponseMessageBase are available");
            }

            // Properties with no match in the JSON keep whatever value new T() gives them.
            T obj = new T();
            
            // Shared by every property of this call, so an id registered while reading one
            // property can be referenced from a later one.
            Dictionary<int, List<KeyValuePair<string, object>>> passedDataForCheckRcursion = new Dictionary<int, List<KeyValuePair<string, object>>>();


            // Non-public instance properties are included, so they are filled from the JSON as
            // well.
            var objProperties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            foreach (var prop in objProperties)
            {
                // Names match regardless of case, so if the JSON holds both "name" and "Name", two
                // tokens are found and the property fails below as ambiguous.
                var propFindResult = ((JToken)json).Children()
                    .Where(x => x is JProperty && ((JProperty)x).Name.Equals(prop.Name, StringComparison.InvariantCultureIgnoreCase) && ((JProperty)x).HasValues)
                    .Select(x => ((JProperty)x).Value);

                if (propFindResult.Count() == 1)
                {
                    var propVal = propFindResult.ElementAt(0);


                    // GlobalResult goes to Newtonsoft's own deserializer instead of the conversion
                    // rules below.
                    if (prop.PropertyType == typeof(GlobalResult))
                    {
                        var prop_obj = propVal.ToObject<GlobalResult>();
                        prop.SetValue(obj, prop_obj);
                    }
                    else if (prop.PropertyType == typeof(List<KeyValuePair<string, object>>))
                    {
                        // Key-value data must arrive as a JSON object; its id and reference
                        // markers are resolved through the shared dictionary.
                        if (propVal is JObject)
                        {
                            prop.SetValue(obj, ((JObject)propVal).JsonObjectToKVListConverter(passedDataForCheckRcursion, debugWrite));
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JObject was expected for property: "+prop.Name);
                        }
                    }
                    else if (prop.PropertyType == typeof(List<KeyValuePair<string, object>>[]))
                    {
                        if (propVal is JArray)
                        {
                            prop.SetValue(obj, ((JArray)propVal).JsonArrayToKVListConverter(passedDataForCheckRcursion, debugWrite));
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JArray was expected for property: " + prop.Name);
                        }
                    }
                    else if (prop.PropertyType.IsArray) //arrays of simple
                    {
                        // Each element is converted according to its own token kind, so one array
                        // may mix scalar values and deserialized objects.
                        if (propVal is JArray)
                        {
                            var propValJArray = (JArray)propVal;

                            var arrayType = prop.PropertyType.GetElementType();

                            Array finalArray = Array.CreateInstance(arrayType, propValJArray.Count);

                            for (int i = 0; i < propValJArray.Count; i++)
                            {
                                var jarrayToken = propValJArray.ElementAt(i);

                                // Message-typed elements go through DeserializeInsideResponse only
                                // when T is itself a response type; otherwise a JSON object
                                // element is deserialized by Newtonsoft.
                                if (arrayType.IsSubclassOf(typeof(ResponseMessageBase)) &&
                                    obj.GetType().IsSubclassOf(typeof(ResponseMessageBase))
                                    && jarrayToken is JObject)
                                {
                                    finalArray.SetValue(((ResponseMessageBase)(object)obj).DeserializeInsideResponse((JObject)jarrayToken), i);
                                }
                                else if (jarrayToken is JValue)
                                {
                                    finalArray.SetValue(((JValue)jarrayToken).ConvertJValueToType(arrayType), i);
                                }
                                else if(jarrayToken is JObject)
                                {
                                    finalArray.SetValue(jarrayToken.ToObject(arrayType), i);
                                }
                                else
                                {
                                    // Nested arrays and other token kinds are rejected, and the
                                    // error names the index of the element.
                                    throw new DomainException(DomainExceptionType.INPUT_ERROR, string.Format("JSON request message converter: JArray was expected for simple array property: {0} (index: {1})", prop.Name, i));
                                }
                            }

                            prop.SetValue(obj, finalArray);
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JArray was expected for property: " + prop.Name);
                        }
                    }
                    else if(prop.PropertyType.IsEnum && propVal is JValue)
                    {
                        try
                        {
                            // Enum.Parse matches member names exactly and also accepts a numeric
                            // string such as "2"; any failure is rewrapped as INPUT_ERROR.
                            prop.SetValue(obj, Enum.Parse(prop.PropertyType, ((JValue)propVal).Value.ToString()));
                        }
                        catch(System.Exception exc)
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, string.Format("JSON request message converter: JValue could not be convert to property type of Enum. Type={0}, Value={1}, Property={2}", prop.PropertyType.Name, ((JValue)propVal).Value, prop.Name), exc);
                        }
                    }
                    else if(propVal is JValue) //if simple property is set
                    {
                        try
                        {
                            // A null conversion result is turned into an exception, so this branch
                            // never stores null; every failure is rewrapped as INPUT_ERROR with
                            // the type, value and property name.
                            var converted_val = ((JValue)propVal).ConvertJValueToType(prop.PropertyType);
                            if (converted_val != null)
                            {
                                prop.SetValue(obj, converted_val);
                            }
                            else
                            {
                                throw new InvalidCastException();
                            }
                        }
                        catch(System.Exception exc)
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, string.Format("JSON request message converter: JValue could not be convert to property type. Type={0}, Value={1}, Property={2}", prop.PropertyType.Name, ((JValue)propVal).Value, prop.Name), exc);
                        }
                    }
                    else
                    {
                        // A JSON object or array under a property of any other type ends up here.
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JValue was expected for property: " + prop.Name);
                    }
                }
                else if (propFindResult.Count() != 0)
                {
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: too much JTokens was found for property: " + prop.Name);
                }
            }

            if (debugWrite != null) debugWrite("Client 4.2");

            return obj;
        }

        public static List<KeyValuePair<string, object>>[] JsonArrayToKVListConverter(
            this JArray jArray
            , Dictionary<int, List<KeyValuePair<string, object>>> passedDataForCheckRcursion
            , Action<string> debugWrite = null
            )
        {
            // Every element must be an object, so key-value data containing a JSON array of
            // scalars is rejected, and nested arrays always read back as List<KeyValuePair<string,
            // object>>[].
            List<List<KeyValuePair<string, object>>> converted_jarray = new List<List<KeyValuePair<string, object>>>(jArray.Count);

            foreach (var jarrayToken in jArray)
            {
                if (jarrayToken is JObject)
                {
                    converted_jarray.Add(
                        ((JObject)jarrayToken).JsonObjectToKVListConverter(passedDataForCheckRcursion, debugWrite)
                    );
                }
                else
                {
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JsonArrayToKVListConverter expected JProperty, but it is "+ jarrayToken.Type.ToString());
                }
            }

            return converted_jarray.ToArray();
        }

        public static List<KeyValuePair<string, object>> JsonObjectToKVListConverter(
            this JObject jObject
            ,Dictionary<int, List<KeyValuePair<string, object>>> passedDataForCheckRcursion
            , Action<string> debugWrite = null
            )
        {
            List<KeyValuePair<string, object>> converted_jObject = new List<KeyValuePair<string, object>>(jObject.Count);

            JToken ralrovoIdVal;

            // When both markers are present, the id wins and the reference is never looked up.
            bool ralrovoJsonId_E = jObject.TryGetValue(JsonExtensions.RalrovoJsonIdWhenRecursion, out ralrovoIdVal);
            bool ralrovoJsonRef_E = false;
            if (!ralrovoJsonId_E)
            {
                ralrovoJsonRef_E = jObject.TryGetValue(JsonExtensions.RalrovoJsonRefWhenRecursion, out ralrovoIdVal);
            }

            int currentId = 0;
            if (ralrovoIdVal != null)
                currentId = int.Parse(((JValue)ralrovoIdVal).Value.ToString());

            if (ralrovoJsonRef_E)
            {
                // A reference returns the very list registered under that id, so shared data comes
                // back as one shared instance. The id must have been read earlier in document
                // order, or the lookup throws KeyNotFoundException. Other properties of the
                // reference object are not read.
                converted_jObject = passedDataForCheckRcursion[currentId];
            }
            else
            {
                if (ralrovoJsonId_E)
                {
                    // Registered before its children are read, so a nested reference back to this
                    // object, as in a cycle, resolves to the list that is still being filled.
                    passedDataForCheckRcursion.Add(currentId, converted_jObject);
                }

                foreach (var jObjectToken in jObject.Children())
                {
                    if (jObjectToken is JProperty)
                    {
                        var jObjectTokenTyped = (JProperty)jObjectToken;

                        // Keys come back with the first letter in upper case, undoing the
                        // lower-casing done when writing. The id marker itself is not copied in
                        // as an entry.
                        if (jObjectTokenTyped.Name == JsonExtensions.RalrovoJsonIdWhenRecursion)
                            continue;

                        converted_jObject.Add(new KeyValuePair<string, object>(
                            jObjectTokenTyped.Name.FirstLetterToUpper(),
                            jObjectTokenTyped.Value.JsonTokenToKVListConverter(passedDataForCheckRcursion, debugWrite))
                        );
                    }
                    else
                    {
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JsonObjectToKVListConverter expected JProperty, but it is " + jObjectToken.Type.ToString());
                    }
                }
            }

            return converted_jObject;
        }

        public static object JsonTokenToKVListConverter(
            this JToken jToken
            , Dictionary<int, List<KeyValuePair<string, object>>> passedDataForCheckRcursion
            , Action<string> debugWrite = null
        )
        {
            // Dispatches on token kind; arrays and objects recurse with the same dictionary.
            if (jToken is JArray)
                return ((JArray)jToken).JsonArrayToKVListConverter(passedDataForCheckRcursion, debugWrite);
            if (jToken is JObject)
                return ((JObject)jToken).JsonObjectToKVListConverter(passedDataForCheckRcursion, debugWrite);
            if (jToken is JProperty)
                return ((JProperty)jToken).Value.JsonTokenToKVListConverter(passedDataForCheckRcursion, debugWrite);
            if (jToken is JValue)
            {
                var jval = (JValue)jToken;

                // Dates and time spans become XML-format strings, dates in UTC; every other value
                // becomes its string form, so leaf values in key-value data are strings. A JSON
                // null leaf becomes null.
                if (jval.Type == JTokenType.Date)
                {
                    return XmlConvert.ToString((DateTime)jval.Value, XmlDateTimeSerializationMode.Utc);
                }

                if (jval.Type == JTokenType.TimeSpan)
                {
                    return XmlConvert.ToString((TimeSpan)jval.Value);
                }

                // Example: a JSON integer 42 becomes "42", and true becomes "True".
                return jval.Value == null ? null : jval.Value.ToString();
            }
            throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JsonTokenToKVListConverter bad type: " + jToken.GetType().Name);
        }

        public static object ConvertJValueToType(this JValue jValue, Type type)
        {
            // Nullable targets convert as their underlying type; for example, int? is handled as
            // int.
            if (Nullable.GetUnderlyingType(type) != null)
            {
                type = Nullable.GetUnderlyingType(type);
            }

            if (type == typeof(Guid))
            {
                // Guid and enum targets are read from the string form of the value.
                return new Guid(jValue.Value.ToString());
            }

            if (type == typeof(DateTime))
            {
                // A value that Newtonsoft already parsed as a date is returned unchanged; a string
                // is read as an XML date-time and converted to UTC.
                if (jValue.Type == JTokenType.Date)
                    return jValue.Value;
                else return XmlConvert.ToDateTime(jValue.Value.ToString(), XmlDateTimeSerializationMode.Utc);
            }

            if (type == typeof(TimeSpan))
            {
                // A string is read as an XML duration; for example, "PT1H30M" gives 1 hour 30
                // minutes.
                if (jValue.Type == JTokenType.TimeSpan)
                    return jValue.Value;
                else return XmlConvert.ToTimeSpan(jValue.Value.ToString());
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, jValue.Value.ToString());
            }

            // Convert.ChangeType parses the strings the writer emits, so "5" becomes 5 for an int
            // property. A null value yields null for reference types and throws for value types.
            return Convert.ChangeType(jValue.Value, type);
        }

        /// <summary>
        /// Converts DTO object to Json
        /// 
        /// Only DTO-objects that inherits RequestMessageBase or ResponseMessageBase can be passed to this method
        /// 
        /// Расширение выполняет рекурсивное преобразование объекта в Json. Поддерживаются следующие типы: 
        /// простые свойства (+Guid), самодельные классы (стуктурные типы), массивы простых свойств и самодельных классов.
        /// Также поддерживается вложенность. 
        /// </summary>
        /// <typeparam name="T">Тип переданного объекта</typeparam>
        /// <param name="obj">Объект, который необходимо преобразовать в JSON</param>
        public static JObject ObjectToJsonConverter<T>(this T obj, Action<string> debugWrite = null) where T : class
        {
            if (debugWrite != null) debugWrite("Client 3.1");

            // Unlike the reader, this check accepts the base message types themselves as well as
            // their subclasses.
            if (typeof(T) != typeof(RequestMessageBase)
                && !typeof(T).IsSubclassOf(typeof(RequestMessageBase))
                && typeof(T) != typeof(ResponseMessageBase)
                && !typeof(T).IsSubclassOf(typeof(ResponseMessageBase)))
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Unsupported type, only RequestMessageBase or ResponseMessageBase are available");
            }

            JObject jObject = new JObject();

            // One dictionary and one counter cover all properties of this call, so a list
            // referenced from two properties is written once and then as a reference. Ids start at
            // 1, and 0 means no id has been assigned yet.
            Dictionary<List<KeyValuePair<string, object>>, Tuple<JObject, int>> passedDataForCheckRcursion = new Dictionary<List<KeyValuePair<string, object>>, Tuple<JObject, int>>();
            int counter = 0;

            PropertyInfo[] objProperties = null;
            // For a derived T the declared type is reflected; when T is a base message type, the
            // runtime type is used so that the derived object's properties are written too.
            if (
                typeof(T).IsSubclassOf(typeof(RequestMessageBase))
                ||
                typeof(T).IsSubclassOf(typeof(ResponseMessageBase))
            )
            {
                objProperties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            else
            {
                objProperties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
                
            foreach (var prop in objProperties)
            {
                var propVal = prop.GetValue(obj);
                // Null properties produce no JSON property at all, so the reader leaves them at
                // their default.
                if(propVal != null)
                {
                    if (prop.PropertyType == typeof(GlobalResult))
                    {
                        GlobalResult result = (GlobalResult)propVal;
                        // GlobalResult is always written under the fixed name "globalResult",
                        // whatever the property is called, with nested "result" and "resultStr"
                        // values.
                        jObject.Add(new JProperty("globalResult",
                                    new JObject
                                    (
                                        new JProperty("result", result.Result),
                                        new JProperty("resultStr", result.ResultStr)
                                    )));
                    }
                    else
                    {
                        // The name passes through FirstLetterToLower, the counterpart of
                        // FirstLetterToUpper applied when reading key-value data.
                        jObject.Add(new JProperty(prop.Name.FirstLetterToLower(), ConvertObjectToJToken(propVal, passedDataForCheckRcursion, ref counter, debugWrite)));
                    }
                }
            }

            if (debugWrite != null) debugWrite("Client 3.2");

            return jObject;
        }

        public static JObject KVListToJsonObjectConverter(
            this List<KeyValuePair<string, object>> kvdata
            , Dictionary<List<KeyValuePair<string, object>>, Tuple<JObject, int>> passedDataForCheckRcursion
            , ref int counter
            , Action<string> debugWrite = null
            )
        {
            JObject jObject = new JObject();

            // Lists act as dictionary keys by reference, because List does not override equality,
            // so two distinct lists with equal contents are written separately.
            var storeInfo = passedDataForCheckRcursion.ContainsKey(kvdata);

            if (storeInfo)
            {
                var value = passedDataForCheckRcursion[kvdata];

                var jObjId = value.Item2;

                // The id is assigned on the second visit: the counter is bumped and the id
                // property is added to the object emitted on the first visit. Example: list L
                // under properties A and B gives A's object "ralrovoJsonId": 1, and B becomes
                // {"ralrovoJsonRef": 1}; a third visit reuses 1.
                if (jObjId == 0)
                {
                    jObjId = ++counter;
                    value.Item1.Add(JsonExtensions.RalrovoJsonIdWhenRecursion, new JValue(jObjId));
                    // Tuple is immutable, so a new tuple replaces the entry to record the id.
                    passedDataForCheckRcursion[kvdata] = new Tuple<JObject, int>(value.Item1, jObjId);
                }

                jObject.Add(JsonExtensions.RalrovoJsonRefWhenRecursion, new JValue(jObjId));
            }
            else
            {
                // Registered with id 0 before its values are converted, so a cycle back to this
                // list becomes a reference instead of endless recursion.
                passedDataForCheckRcursion.Add(kvdata, new Tuple<JObject, int>(jObject, 0));

                foreach (var kvListToken in kvdata)
                {
                    // Values go through ConvertObjectToJToken, so nested lists and arrays share
                    // the same dictionary and counter.
                    jObject.Add(kvListToken.Key.FirstLetterToLower(), kvListToken.Value.ConvertObjectToJToken(passedDataForCheckRcursion, ref counter, debugWrite));
                }
            }

            return jObject;
        }

        public static JArray KVListToJsonArrayConverter(
            this List<KeyValuePair<string, object>>[] kvdataArr
            , Dictionary<List<KeyValuePair<string, object>>, Tuple<JObject, int>> passedDataForCheckRcursion
            , ref int counter
        )
        {
            JArray jArray = new JArray();

            // Shares the dictionary, so a list repeated within the array, or already seen
            // elsewhere, is written as a reference.
            foreach (var kvListToken in kvdataArr)
            {
                jArray.Add(kvListToken.KVListToJsonObjectConverter(passedDataForCheckRcursion, ref counter));
            }

            return jArray;
        }

        public static JToken ConvertObjectToJToken(
            this object value
            , Dictionary<List<KeyValuePair<string, object>>, Tuple<JObject, int>> passedDataForCheckRcursion
            , ref int counter
            , Action<string> debugWrite = null)
        {
            // The key-value list checks come first; an is check is false for null, which then
            // falls through to a JSON null.
            if (value is List<KeyValuePair<string, object>>)
            {
                return ((List<KeyValuePair<string, object>>)value).KVListToJsonObjectConverter(
                    passedDataForCheckRcursion
                    , ref counter
                );
            }

            if(value is List<KeyValuePair<string, object>>[])
            {
                return ((List<KeyValuePair<string, object>>[])value).KVListToJsonArrayConverter(
                    passedDataForCheckRcursion
                    , ref counter
                );
            }

            if (value == null)
            {
                return JValue.CreateNull();
            }

            // Primitive array elements keep their native JSON types through JToken.FromObject,
            // unlike scalar properties, which are written as strings below.
            if (value.GetType().IsArray)
            {
                JArray jarray = new JArray();

                var arrObj = (Array)value;
                foreach(object o in arrObj)
                {
                    if (o == null)
                    {
                        jarray.Add(JValue.CreateNull());
                    }
                    else if (o.GetType().IsSubclassOf(typeof(ResponseMessageBase)))
                    {
                        // Nested message objects are converted by a fresh call with its own
                        // dictionary, so reference tracking does not span them.
                        jarray.Add(((ResponseMessageBase)o).ObjectToJsonConverter(debugWrite));
                    }
                    else if (o.GetType().IsSubclassOf(typeof(RequestMessageBase)))
                    {
                        jarray.Add(((RequestMessageBase)o).ObjectToJsonConverter(debugWrite));
                    }
                    else if (o.GetType().IsClass && !o.GetType().Equals(typeof(String)))
                    {
                        jarray.Add(JObject.FromObject(o));
                    }
                    else
                    {
                        jarray.Add(JToken.FromObject(o));
                    }
                }

                return jarray;
            }

            string jtoken_val = null;

            // Scalars are always emitted as JSON strings: DateTime as an XML UTC date-time,
            // TimeSpan as an XML duration such as "PT1H30M" for 90 minutes, and anything else
            // through ToString, so 5 becomes "5" and a defined enum value becomes its name.
            if(value.GetType() == typeof(DateTime) || value.GetType() == typeof(DateTime?))
            {
                jtoken_val = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.Utc);
            }
            else if(value.GetType() == typeof(TimeSpan) || value.GetType() == typeof(TimeSpan?))
            {
                jtoken_val = XmlConvert.ToString((TimeSpan)value);
            }
            else
            {
                jtoken_val = value.ToString();
            }

            return new JValue(jtoken_val);
        }
    }
}
