using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Remote
{
    /// <summary>
    /// Simple Key Value pair structure. It is used instead of <see cref="System.Collections.Generic.KeyValuePair{TKey, TValue}"/>.
    /// </summary>
    [DataContract(Name = "skvp")]
    public struct SimpleKeyValuePair
    {
        /// <summary>
        /// The short member names keep the serialized form compact, and changing them breaks
        /// compatibility with already serialized data.
        /// </summary>
        [DataMember(Name = "k")]
        public string Key;
        [DataMember(Name = "v")]
        public string Value;

        public SimpleKeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public override string ToString()
        {
            return $"{Key}:{Value}";
        }
    }
}
