/*
 * Address record in the key-value data model. AddressInfoKeys has one key per property, each named
 * after its property. Every property is nullable or a string, so an unset field stays null. Type
 * says whether the address is a postal or an invoice address.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class AddressInfo: KVDataBase<AddressInfo, AddressInfo.AddressInfoKeys>
    {
        public enum AddressInfoKeys
        {
            Guid,
            Type,
            Country,
            City,
            Street,
            Number,
            Postal
        };
        
        public enum AddressInfoKeys_Type : uint
        {
            POSTAL,
            INVOICE
        };

        public Guid? Guid { get; set; }
        public AddressInfoKeys_Type? Type { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string Number { get; set; }
        public string Postal { get; set; }
    }
}
