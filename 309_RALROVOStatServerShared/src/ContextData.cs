/*
 * Holds one immutable context entry: a key, a value and a flag marking whether it is a key.
 * Equality and hashing use all three fields; a null value is stored as an empty string, so null
 * and "" compare equal, while a null Key hashes as 0.
 */
using System;

namespace RALROVO.StatServer.Shared
{
    public class ContextData
    {
        public string Key { get; private set; }

        public string Value { get; private set; }

        public bool IsKey { get; private set; }

        public ContextData(string key, string value, bool isKey)
        {
            Key = key;
            Value = value ?? String.Empty;
            IsKey = isKey;
        }

        public override int GetHashCode()
        {
            return (Key == null ? 0 : Key.GetHashCode()) ^ Value.GetHashCode() ^ IsKey.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var cd = obj as ContextData;
            if (cd == null)
                return false;
            return cd.Key == Key
                && cd.Value == Value
                && cd.IsKey == IsKey;
        }
    }
}
