/*
 * String key/value pair serialized under the short data contract names "skvp", "k" and "v";
 * ToString joins the two as key:value, such as "a:1".
 */
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Remote
{   
    [DataContract (Name = "skvp")]
    public struct SimpleKeyValuePair
    {
        [DataMember (Name = "k")]
        public string Key;
        [DataMember (Name = "v")]
        public string Value;

        public SimpleKeyValuePair (string key, string value)
        {
            Key = key;
            Value = value;
        }

        public override string ToString ()
        {
            return string.Format ("{0}:{1}", Key, Value);
        }
    }
}
