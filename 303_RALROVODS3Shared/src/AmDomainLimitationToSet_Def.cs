/*
 * Holds the alias, indices and JSON names for the two AmDomainLimitationToSet properties and the
 * read-only map that GetDefinition returns, where "name" is 0 and "limitValue" is 1.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    public static class AmDomainLimitationToSet_Def {
        public const string Name = "AmDomainLimitationToSet";
        public const int Name_Index = 0;
        public const string Name_JsonName = "name";
        public const int LimitValue_Index = 1;
        public const string LimitValue_JsonName = "limitValue";
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>() { { "name", Name_Index }, { "limitValue", LimitValue_Index } });
    }
}
