/*
 * Key/value model of a named contact with an optional Guid and a list of contact detail entries;
 * each enum member names a property.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class ContactInfo : KVDataBase<ContactInfo, ContactInfo.ContactInfoKeys>
    {
        public enum ContactInfoKeys
        {
            Guid,
            Name,
            ContactDetail
        }

        public Guid? Guid { get; set; }
        public string Name { get; set; }
        public List<ContactInfoData> ContactDetail { get; set; }

        public ContactInfo() : base()
        {
        }
    }
}
