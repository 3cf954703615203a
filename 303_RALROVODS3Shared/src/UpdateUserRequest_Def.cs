/*
 * Holds the field table for a user update request: the alias name and, for ten fields from guid to
 * auth, a numeric index and a JSON key. Properties maps each JSON key to its index and is built
 * from the constants themselves, so its entries always match them.
 */
#pragma warning disable 1591


using RALROVO.Service.Shared.Rest.V3;
using System;
using System.Text.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{

    static public class UpdateUserRequest_Def
    {
	    public const String Name = "UpdateUserRequest";
        /// <summary>
        /// Indices run from 0 to 9 without gaps, in declaration order. Adding a field needs a new
        /// index constant, a name constant and a Properties entry.
        /// </summary>
        public const int Guid_Index = 0;
        public const String Guid_JsonName = "guid";
        public const int Firstname_Index = 1;
        public const String Firstname_JsonName = "firstname";
        public const int Surname_Index = 2;
        public const String Surname_JsonName = "surname";
        public const int Description_Index = 3;
        public const String Description_JsonName = "description";
        public const int ValidFrom_Index = 4;
        public const String ValidFrom_JsonName = "validFrom";
        public const int ValidTo_Index = 5;
        public const String ValidTo_JsonName = "validTo";
        public const int Email_Index = 6;
        public const String Email_JsonName = "email";
        public const int Phone_Index = 7;
        public const String Phone_JsonName = "phone";
        public const int Language_Index = 8;
        public const String Language_JsonName = "language";
        public const int Auth_Index = 9;
        public const String Auth_JsonName = "auth";

        // Use the indices of the property names as cookies for lookup

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<String, int>() { {"guid", Guid_Index},{"firstname", Firstname_Index},{"surname", Surname_Index},{"description", Description_Index},{"validFrom", ValidFrom_Index},{"validTo", ValidTo_Index},{"email", Email_Index},{"phone", Phone_Index},{"language", Language_Index},{"auth", Auth_Index} });
    }
}
