/*
 * Stores a system-wide limit as a key and a string value, with ValueAsInt to read the value as an
 * integer.
 */
using RALROVO.Domain2.Shared.Exception;
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class SystemLimitation : KVDataBase<SystemLimitation, SystemLimitation.SystemLimitationKeys>
    {
        public enum SystemLimitationKeys_Key : uint
        {
            /// <summary>
            /// Domains is the only limit key defined.
            /// </summary>
            Domains = 0
        }

        public enum SystemLimitationKeys
        {
            Guid = 0,
            Key = 1,
            Value = 2
        }

        public Nullable<Guid> Guid { get; set; }
        public Nullable<SystemLimitationKeys_Key> Key { get; set; }
        public string Value { get; set; }

        public Nullable<int> ValueAsInt
        {
            get
            {
                // Null or empty yields null, while text the helper cannot parse, such as "abc",
                // throws a DomainException instead.
                if (string.IsNullOrEmpty(Value))
                    return null;

                int _int;
                if (DataModelHelpers.TryParseInt(Value, out _int))
                    return _int;

                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR,
                    string.Format("DomainLimitation: Value '{0}' can't be parsed to INT", Value));
            }
        }
    }
}
