/*
 * Converts between Newtonsoft JSON objects and message classes derived from RequestMessageBase or
 * ResponseMessageBase, property by property through reflection. Reading matches JSON names to
 * properties without regard to case and dispatches on the property type: GlobalResult, key/value
 * lists and their arrays, other arrays, enums and scalars, with Guid, DateTime and TimeSpan parsed
 * from XML-style text. Writing skips null properties, passes names through FirstLetterToLower and
 * emits scalars as strings. Mismatches found by the type checks throw a DomainException with
 * INPUT_ERROR; an unsupported message type gives UNKNOWN_ERROR.
 */
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.RemoteData;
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
        /// When given, debugWrite is called once on entry and once just before the return, with
        /// fixed marker strings.
        /// </summary>
        public static T JsonToObjectConverter<T>(this JObject json, Action<string> debugWrite = null)
            where T : class, new()
        {
            if (debugWrite != null)
                debugWrite.Invoke("Client 4.1");

            // IsSubclassOf is strict, so T equal to RequestMessageBase or ResponseMessageBase
            // itself is rejected, as is any unrelated class.
            if (!typeof(T).IsSubclassOf(typeof(RequestMessageBase))
                && !typeof(T).IsSubclassOf(typeof(ResponseMessageBase)))
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Unsupported type, only RequestMessageBase or ResponseMessageBase are available");
            }

            // Properties with no matching JSON member keep whatever value the parameterless
            // constructor gave them.
            T ret = new T();
            var checkFieldNames = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (PropertyInfo prop in checkFieldNames)
            {
                // Matching ignores case, so a JSON member "userName" or "USERNAME" fills a
                // property UserName; if both appear, the count is 2 and the property is rejected
                // below.
                var jEnumerable = json.Children().Where(x => x is JProperty && ((JProperty)x).Name.Equals(prop.Name, StringComparison.InvariantCultureIgnoreCase) && ((JToken)x).HasValues).Select(x => ((JProperty)x).Value);
                if (jEnumerable.Count() == 1)
                {
                    var jToken = jEnumerable.ElementAt(0);

                    // The type tests run in this order because List<KeyValuePair<string,
                    // Object>>[] is itself an array type and must be caught before the general
                    // IsArray branch.
                    if (prop.PropertyType == typeof(GlobalResult))
                    {
                        var globalResult = jToken.ToObject<GlobalResult>();
                        prop.SetValue(ret, globalResult);
                    }
                    else if (prop.PropertyType == typeof(List<KeyValuePair<string, Object>>))
                    {
                        // A key/value list property needs a JSON object, turned into a list by
                        // JsonObjectToKVListConverter; an array or scalar here is an input error.
                        if (jToken is JObject)
                        {
                            prop.SetValue(ret, JsonObjectToKVListConverter((JObject)jToken));
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JObject was expected for property: " + prop.Name);
                        }
                    }
                    else if (prop.PropertyType == typeof(List<KeyValuePair<string, Object>>[]))
                    {
                        if (jToken is JArray)
                        {
                            prop.SetValue(ret, JsonArrayToKVListConverter((JArray)jToken));
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JArray was expected for property: " + prop.Name);
                        }
                    }
                    else if (prop.PropertyType.IsArray)
                    {
                        if (jToken is JArray)
                        {
                            var jTokenArr = (JArray)jToken;
                            // Builds an array of the property's element type with one slot per
                            // JSON element; [1,2,3] for a UInt32[] property gives a three-element
                            // UInt32 array through ConvertJValueToType.
                            var arrayType = prop.PropertyType.GetElementType();
                            var arrayProp = Array.CreateInstance(arrayType, jTokenArr.Count);
                            for (int i = 0; i < jTokenArr.Count; i++)
                            {
                                var jTokenArrPart = jTokenArr.ElementAt(i);

                                if (jTokenArrPart is JValue)
                                {
                                    arrayProp.SetValue(ConvertJValueToType((JValue)jTokenArrPart, arrayType), i);
                                }
                                else if (jTokenArrPart is JObject)
                                {
                                    // Object elements are handed to Json.NET's ToObject for the
                                    // element type instead of this method's own property loop.
                                    arrayProp.SetValue(jTokenArrPart.ToObject(arrayType), i);
                                }
                                else
                                {
                                    // Anything else, such as a nested array like [[1],[2]], stops
                                    // the conversion with the index of the offending element.
                                    throw new DomainException(DomainExceptionType.INPUT_ERROR, string.Format("JSON request message converter: JArray was expected for simple array property: {0} (index: {1})", prop.Name, i));
                                }
                            }
                            prop.SetValue(ret, arrayProp);
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JArray was expected for property: " + prop.Name);
                        }
                    }
                    else if (prop.PropertyType.IsEnum && jToken is JValue)
                    {
                        try
                        {
                            // Enum.Parse accepts a member name or a numeric string, so "INVOICE"
                            // and "1" both give AddressInfoKeys_Type.INVOICE; parsing is
                            // case-sensitive, and any failure is rewrapped as INPUT_ERROR.
                            prop.SetValue(ret, Enum.Parse(prop.PropertyType, ((JValue)jToken).Value.ToString()));
                        }
                        catch (System.Exception exc)
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, string.Format("JSON request message converter: JValue could not be convert to property type of Enum. Type={0}, Value={1}, Property={2}", prop.PropertyType.Name, ((JValue)jToken).Value?.ToString(), prop.Name), exc);
                        }
                    }
                    else if (jToken is JValue)
                    {
                        try
                        {
                            var convertedValue = ConvertJValueToType((JValue)jToken, prop.PropertyType);
                            // A null result is treated as a failed cast: a JSON null for a string
                            // property, for instance, is reported as INPUT_ERROR rather than
                            // stored.
                            if (convertedValue != null)
                            {
                                prop.SetValue(ret, convertedValue);
                            }
                            else
                            {
                                throw new InvalidCastException();
                            }
                        }
                        catch (System.Exception exc)
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, string.Format("JSON request message converter: JValue could not be convert to property type. Type={0}, Value={1}, Property={2}", prop.PropertyType.Name, ((JValue)jToken).Value?.ToString(), prop.Name), exc);
                        }
                    }
                    else
                    {
                        // A JSON object or array given for a scalar or enum property lands here.
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JValue was expected for property: " + prop.Name);
                    }
                }
                else if (jEnumerable.Count() > 1)
                {
                    // Two or more case-variant members for one property are refused rather than
                    // picking one.
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: too much JTokens was found for property: " + prop.Name);
                }
            }

            if (debugWrite != null)
                debugWrite.Invoke("Client 4.2");

            return ret;
        }

        /// <summary>
        /// Every element must be a JSON object, because each element becomes one key/value list; an
        /// array of plain values such as [1,2] is refused.
        /// </summary>
        public static List<KeyValuePair<string, Object>>[] JsonArrayToKVListConverter(this JArray jArray)
        {
            var retValTmp = new List<List<KeyValuePair<string, Object>>>(jArray.Count);
            foreach (var iter in jArray)
            {
                if (iter is JObject)
                    retValTmp.Add(JsonObjectToKVListConverter((JObject)iter));
                else
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JsonArrayToKVListConverter expected JProperty, but it is " + iter.Type.ToString());
            }
            return retValTmp.ToArray();
        }

        public static List<KeyValuePair<string, Object>> JsonObjectToKVListConverter(this JObject jObject)
        {
            var retValTmp = new List<KeyValuePair<string, Object>>(jObject.Count);
            foreach (var iter in jObject.Children())
            {
                if (iter is JProperty)
                {
                    var jProperty = (JProperty)iter;
                    // Each JSON member becomes one pair, keyed by the name after
                    // FirstLetterToUpper, with the value converted recursively, so nested objects
                    // and arrays become nested lists and list arrays.
                    retValTmp.Add(new KeyValuePair<string, object>(jProperty.Name.FirstLetterToUpper(), JsonTokenToKVListConverter(jProperty.Value)));
                }
                else
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JsonObjectToKVListConverter expected JProperty, but it is " + iter.Type.ToString());
            }

            return retValTmp;
        }

        /// <summary>
        /// Produces the loosely typed value stored in key/value lists: list arrays for arrays,
        /// lists for objects and strings for scalars.
        /// </summary>
        public static object JsonTokenToKVListConverter(this JToken jToken)
        {
            if (jToken is JArray)
                return JsonArrayToKVListConverter((JArray)jToken);
            else if (jToken is JObject)
                return JsonObjectToKVListConverter((JObject)jToken);
            else if (jToken is JProperty)
                return JsonTokenToKVListConverter(((JProperty)jToken).Value);
            else if (jToken is JValue)
            {
                var jVal = (JValue)jToken;
                // Dates and durations already parsed by Json.NET are written back as XML text in
                // UTC and as XML durations; 1 hour 30 minutes becomes "PT1H30M".
                if (jVal.Type == JTokenType.Date)
                {
                    return XmlConvert.ToString((DateTime)jVal.Value, XmlDateTimeSerializationMode.Utc);
                }
                else if (jVal.Type == JTokenType.TimeSpan)
                {
                    return XmlConvert.ToString((TimeSpan)jVal.Value);
                }
                else
                {
                    // Other scalars go through ToString, so 5 becomes "5" and true becomes "True",
                    // while a JSON null becomes a null value in the pair.
                    return jVal.Value?.ToString();
                }
            }
            else
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "JSON request message converter: JsonTokenToKVListConverter bad type: " + jToken.GetType().Name);
            }
        }

        /// <summary>
        /// Converts one JSON scalar to the requested type, unwrapping Nullable first so
        /// Nullable&lt;Guid&gt; is handled as Guid.
        /// </summary>
        public static object ConvertJValueToType(this JValue jValue, Type type)
        {
            if (Nullable.GetUnderlyingType(type) != null)
            {
                type = Nullable.GetUnderlyingType(type);
            }

            if (type == typeof(Guid))
            {
                // Guids are parsed from the string form of the value; a JSON null throws here.
                return new Guid(jValue.Value.ToString());
            }
            else if (type == typeof(DateTime))
            {
                // When the token type is Date, the DateTime Json.NET parsed is returned unchanged;
                // otherwise the text is read as an XML date and converted to UTC.
                if (jValue.Type == JTokenType.Date)
                {
                    return (DateTime)jValue.Value;
                }
                return XmlConvert.ToDateTime(jValue.Value.ToString(), XmlDateTimeSerializationMode.Utc);
            }
            else if (type == typeof(TimeSpan))
            {
                if (jValue.Type == JTokenType.TimeSpan)
                {
                    return (TimeSpan)jValue.Value;
                }
                // Text such as "PT1H30M" is read as an XML duration, giving 01:30:00.
                return XmlConvert.ToTimeSpan(jValue.Value.ToString());
            }
            else
            {
                // Everything else goes through Convert.ChangeType; Json.NET keeps integers as
                // Int64, so 42 becomes a UInt32 for a UInt32 property, and a value out of range
                // throws OverflowException.
                return Convert.ChangeType(jValue.Value, type);
            }
        }

        /// <summary>
        /// Reads the properties of the static type T, not of the runtime type, so a derived
        /// instance passed as a base-typed T writes only the members of T.
        /// </summary>
        public static JObject ObjectToJsonConverter<T>(this T obj, Action<string> debugWrite = null)
            where T : class
        {
            if (debugWrite != null)
                debugWrite.Invoke("Client 3.1");

            if (!typeof(T).IsSubclassOf(typeof(RequestMessageBase))
                && !typeof(T).IsSubclassOf(typeof(ResponseMessageBase)))
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Unsupported type, only RequestMessageBase or ResponseMessageBase are available");
            }

            JObject ret = new JObject();

            foreach (PropertyInfo prop in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var propValue = prop.GetValue(obj);

                // Null properties are left out, so reading the result back leaves those properties
                // at their constructor defaults.
                if (propValue != null)
                {
                    // GlobalResult is written by hand under the fixed name "globalResult", as an
                    // object with the members "result" and "resultStr".
                    if (prop.PropertyType == typeof(GlobalResult))
                    {
                        var globalResult = (GlobalResult)propValue;

                        ret.Add(new JProperty("globalResult", new JObject
                                                                {
                                                                    new JProperty("result", globalResult.Result),
                                                                    new JProperty("resultStr", globalResult.ResultStr),
                                                                }));
                    }
                    else
                        ret.Add(new JProperty(prop.Name.FirstLetterToLower(), ConvertObjectToJToken(propValue)));
                }
            }

            if (debugWrite != null)
                debugWrite.Invoke("Client 3.2");

            return ret;
        }

        /// <summary>
        /// JObject.Add throws when a key is already present, so two keys that end up the same after
        /// FirstLetterToLower stop the conversion.
        /// </summary>
        public static JObject KVListToJsonObjectConverter(this List<KeyValuePair<string, Object>> kvdata)
        {
            JObject jvalue = new JObject();
            foreach (var item in kvdata)
            {
                jvalue.Add(item.Key.FirstLetterToLower(), ConvertObjectToJToken(item.Value));
            }
            return jvalue;
        }

        public static JArray KVListToJsonArrayConverter(this List<KeyValuePair<string, Object>>[] kvdataArr)
        {
            JArray jvalue = new JArray();
            foreach (var item in kvdataArr)
            {
                jvalue.Add(KVListToJsonObjectConverter(item));
            }
            return jvalue;
        }

        /// <summary>
        /// Turns a value into a token: key/value lists and their arrays recurse into objects and
        /// arrays, other arrays go element by element, and any other value becomes a string JValue.
        /// </summary>
        public static JToken ConvertObjectToJToken(this Object value)
        {
            // The key/value list checks come first because a List<KeyValuePair<string, Object>>[]
            // would otherwise fall into the generic array branch.
            if (value is List<KeyValuePair<string, Object>>)
            {
                return KVListToJsonObjectConverter((List<KeyValuePair<string, Object>>)value);
            }
            else if (value is List<KeyValuePair<string, Object>>[])
            {
                return KVListToJsonArrayConverter((List<KeyValuePair<string, Object>>[])value);
            }
            else if (value.GetType().IsArray)
            {
                var retArr = new JArray();
                // Elements are read through Array, so arrays of value types work too. Strings are
                // written as simple values, not through JObject.FromObject.
                foreach (var valuePart in (Array)value)
                {
                    if (valuePart.GetType().IsClass && !(valuePart is string))
                        retArr.Add(JObject.FromObject(valuePart)); //Add JObject representation of a whole object
                    else
                        retArr.Add(JToken.FromObject(valuePart)); //Add JToken representation of a simple type
                }
                return retArr;
            }
            else
            {
                string valueStr = null;
                // Scalars are written as text, so the reading side must parse them back: an int 5
                // becomes "5", an enum value INVOICE becomes "INVOICE", which Enum.Parse reads
                // back, and a DateTime becomes XML UTC text.
                if (value.GetType() == typeof(DateTime) || value.GetType() == typeof(DateTime?))
                    valueStr = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.Utc);
                else if (value.GetType() == typeof(TimeSpan) || value.GetType() == typeof(TimeSpan?))
                    valueStr = XmlConvert.ToString((TimeSpan)value);
                else
                    valueStr = value.ToString();

                return new JValue(valueStr);
            }
        }
    }
}
