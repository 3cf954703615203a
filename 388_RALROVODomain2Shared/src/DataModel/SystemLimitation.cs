/*
 * Key/value model of a system limit whose value is stored as text; Domains is the only defined
 * key.
 */
using RALROVO.Domain2.Shared.Exception;
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class SystemLimitation : KVDataBase<SystemLimitation, SystemLimitation.SystemLimitationKeys>
    {
        public enum SystemLimitationKeys
        {
            Guid,
            Key,
            Value
        }
        public enum SystemLimitationKeys_Key : uint
        {
            Domains
        }

        public Guid? Guid { get; set; }
        public SystemLimitationKeys_Key? Key { get; set; }
        public string Value { get; set; }

        //helper property
        public int? ValueAsInt
        {
            // Returns null for a null or empty Value and the number for text such as "5". Text
            // that does not parse, such as "abc", throws UNKNOWN_ERROR instead of being treated as
            // unset.
            get
            {
                if (string.IsNullOrEmpty(Value))
                    return null;

                int res;
                if (DataModelHelpers.TryParseInt(Value, out res))
                    return res;

                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"DomainLimitation: Value '{Value}' can't be parsed to INT");
            }
        }

        public SystemLimitation() : base()
        {
        }
    }
}
