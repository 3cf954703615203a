/*
 * Holds the alias "AmDomainBlockState", index 0 and the JSON name for its one property, and a
 * one-entry map from "reasons" to 0.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    public static class AmDomainBlockState_Def {
        public const string Name = "AmDomainBlockState";
        public const int Reasons_Index = 0;
        public const string Reasons_JsonName = "reasons";
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>() { { "reasons", Reasons_Index } });
    }
}
