/*
 * Holds one postal or invoice address as nullable properties on top of KVDataBase. AddressInfoKeys
 * names the same seven members as the properties, and AddressInfoKeys_Type tells which kind of
 * address the record is.
 */
using System;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Extensions;
using System.Security.Cryptography;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class AddressInfo : KVDataBase<AddressInfo, AddressInfo.AddressInfoKeys>
    {
        /// <summary>
        /// Each member carries the name of one property below, in the same order.
        /// </summary>
        public enum AddressInfoKeys
        {
            Guid,
            Type,
            Country,
            City,
            Street,
            Number,
            Postal
        }

        /// <summary>
        /// Defines the type of address method
        /// </summary>
        public enum AddressInfoKeys_Type : UInt32
        {
            POSTAL = 0,
            INVOICE = 1,
        }

        public Nullable<Guid> Guid { get; set; }

        public Nullable<AddressInfoKeys_Type> Type { get; set; }

        public string Country { get; set; }

        public string City { get; set; }

        public string Street { get; set; }

        public string Number { get; set; }

        public string Postal { get; set; }
    }
}
