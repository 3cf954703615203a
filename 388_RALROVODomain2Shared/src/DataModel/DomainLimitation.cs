/*
 * Represents one limitation setting of a domain as a key/value entity: an identifier, a limitation
 * kind from DomainLimitationsKeys_Key and its raw text value. KVDataBase loads and emits it by
 * matching each DomainLimitationKeys name to the property of the same name. ValueAsInt reads the
 * text as an integer on demand and is never serialized, since no key names it.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    /// <summary>
    /// Container for domain limitations
    /// </summary>
    public class DomainLimitation : KVDataBase<DomainLimitation, DomainLimitation.DomainLimitationKeys>
    {
        /// <summary>
        /// Values are explicit because GetPropertyToKVData writes an enum as its underlying number
        /// in text, so TokenMaxLifetime goes out as "9" and AuthTypesEnable as "11".
        /// </summary>
        public enum DomainLimitationsKeys_Key : uint
        {
            Users = 0x00,
            Groups = 0x01,

            TmpUsersPerUser = 0x02,
            TmpUsers = 0x03,
            ExtUsers = 0x04,
            Contacts = 0x05,
            Addresses = 0x06,
            Metadata = 0x07,
            MetadataPerUser = 0x08,

            TokenMaxLifetime = 0x09,
            TmpUserMaxLifetime = 0x0a,
            AuthTypesEnable = 0x0b,
            ExtGroups = 0x0c,
        }

        /// <summary>
        /// Each name must match a public property exactly, since KVDataBase finds properties by
        /// key.ToString(); a name with no property throws "Key has not image in property".
        /// </summary>
        public enum DomainLimitationKeys
        {
            Guid,
            Key,
            Value
        }

        public Guid? Guid { get; set; }
        public DomainLimitationsKeys_Key? Key { get; set; }
        public String Value { get; set; }

        /// <summary>
        /// Returns null for a null or empty Value. Throws DomainException UNKNOWN_ERROR when the
        /// text does not parse, so "abc" throws rather than yielding null.
        /// </summary>
        public int? ValueAsInt {
            get {
                if (String.IsNullOrEmpty(Value))
                {
                    return null;
                }

                Int32 parsedValue;
                if (Domain2.Shared.DataModel.DataModelHelpers.TryParseInt(Value, out parsedValue))
                {
                    return parsedValue;
                }
                else
                {
                    throw new Exception.DomainException(Exception.DomainExceptionType.UNKNOWN_ERROR, String.Format("DomainLimitation: Value '{0}' can't be parsed to INT", new object[]{ Value }));
                }
            }
        }
    }
}
