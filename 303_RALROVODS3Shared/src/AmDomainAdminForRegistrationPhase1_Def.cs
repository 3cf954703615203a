/*
 * Defines the alias, the per-property index and JSON name constants for
 * AmDomainAdminForRegistrationPhase1, and a read-only map from JSON name to index that
 * GetDefinition returns.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    public static class AmDomainAdminForRegistrationPhase1_Def {
        public const string Name = "AmDomainAdminForRegistrationPhase1";
        public const int Login_Index = 0;
        public const string Login_JsonName = "login";
        public const int Firstname_Index = 1;
        public const string Firstname_JsonName = "firstname";
        public const int Surname_Index = 2;
        public const string Surname_JsonName = "surname";
        public const int Description_Index = 3;
        public const string Description_JsonName = "description";
        public const int Email_Index = 4;
        public const string Email_JsonName = "email";
        public const int Phone_Index = 5;
        public const string Phone_JsonName = "phone";
        /// <summary>
        /// Built once when the class is initialised; keys are case-sensitive, so "phone" maps to 5
        /// but "Phone" is absent.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>() { { "login", Login_Index }, { "firstname", Firstname_Index }, { "surname", Surname_Index }, { "description", Description_Index }, { "email", Email_Index }, { "phone", Phone_Index } });
    }
}
