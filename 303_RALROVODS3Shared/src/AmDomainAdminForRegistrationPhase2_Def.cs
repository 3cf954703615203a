/*
 * Holds the alias, index and JSON name constants for the two AmDomainAdminForRegistrationPhase2
 * properties and the name-to-index map that GetDefinition returns; login is index 0 here, as in
 * the phase 1 definition.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    public static class AmDomainAdminForRegistrationPhase2_Def {
        public const string Name = "AmDomainAdminForRegistrationPhase2";
        public const int Login_Index = 0;
        public const string Login_JsonName = "login";
        public const int PasswordAuthData_Index = 1;
        public const string PasswordAuthData_JsonName = "passwordAuthData";
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>() { { "login", Login_Index }, { "passwordAuthData", PasswordAuthData_Index } });
    }
}
