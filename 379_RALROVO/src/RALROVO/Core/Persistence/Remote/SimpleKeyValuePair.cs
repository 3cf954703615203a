/*
 * A pair of strings serialized as a data contract, with ToString giving "key:value", so "a" and
 * "b" give "a:b".
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Remote
{
    /// <summary>
    /// The short names skvp, k and v are the wire names, so renaming them changes the serialized
    /// form.
    /// </summary>
    [DataContract(Name="skvp")]
    public struct SimpleKeyValuePair
    { 
        [DataMember(Name="k")]
        public string Key;

        [DataMember(Name="v")]
        public string Value;


        public SimpleKeyValuePair(string key, string value)
        { 
            Key = key;
            Value = value;
        }

        public override string ToString()
        {
            return String.Format("{0}:{1}", Key, Value);
        }
    }
}
