// Stand-in for the Procurios JSON parser: decodes JSON text into Hashtable (objects), ArrayList
// (arrays), double (numbers), string, bool and null, and encodes such values back to JSON text.
// Only the two calls 120 (SunnyWebBox) makes; the parsing itself is Newtonsoft.Json's.
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Procurios.Public
{
    public class JsonParser
    {
        /// <summary>Null when the text is not JSON.</summary>
        public static object JsonDecode(string json)
        {
            try { return Convert(JToken.Parse(json)); }
            catch (JsonException) { return null; }
        }

        public static string JsonEncode(object json)
        {
            return JsonConvert.SerializeObject(json);
        }

        static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var table = new Hashtable();
                    foreach (var property in (JObject)token)
                        table[property.Key] = Convert(property.Value);
                    return table;
                case JTokenType.Array:
                    var elements = new ArrayList();
                    foreach (var item in (JArray)token)
                        elements.Add(Convert(item));
                    return elements;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                    return null;
                default:
                    return token.Value<string>();
            }
        }
    }
}
