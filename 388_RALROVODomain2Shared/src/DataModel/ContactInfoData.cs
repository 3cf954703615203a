/*
 * Holds one piece of contact data whose Type marks it as phone, mail or web, with the text itself
 * in Value; the keys enum lists the same three names as the properties.
 */
using System;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Extensions;
using System.Security.Cryptography;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class ContactInfoData : KVDataBase<ContactInfoData, ContactInfoData.ContactInfoDataKeys>
    {
        public enum ContactInfoDataKeys
        {
            Guid,
            Type,
            Value
        }
        /// <summary>
        /// Defines the type of contact data
        /// </summary>
        public enum ContactInfoDataKeys_Type : UInt32
        {
            PHONE = 0,
            MAIL = 1,
            WEB = 2
        }

        public Nullable<Guid> Guid { get; set; }

        public Nullable<ContactInfoDataKeys_Type> Type { get; set; }

        public string Value { get; set; }
    }
}
