/*
 * Holds the alias "AmDomainLimitation", the indices 0 to 5 and JSON names of its six properties,
 * and the name-to-index map. limitValue is index 2 here but 1 in AmDomainLimitationToSet_Def, so
 * indices belong to each type and are not interchangeable between the two.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    public static class AmDomainLimitation_Def {
        public const string Name = "AmDomainLimitation";
        public const int Name_Index = 0;
        public const string Name_JsonName = "name";
        public const int Type_Index = 1;
        public const string Type_JsonName = "type";
        public const int LimitValue_Index = 2;
        public const string LimitValue_JsonName = "limitValue";
        public const int UsedLocalValue_Index = 3;
        public const string UsedLocalValue_JsonName = "usedLocalValue";
        public const int UsedTotalValue_Index = 4;
        public const string UsedTotalValue_JsonName = "usedTotalValue";
        public const int FreeValue_Index = 5;
        public const string FreeValue_JsonName = "freeValue";
        /// <summary>
        /// Keys are the camelCase JSON names; for example "freeValue" maps to 5.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>() { { "name", Name_Index }, { "type", Type_Index }, { "limitValue", LimitValue_Index }, { "usedLocalValue", UsedLocalValue_Index }, { "usedTotalValue", UsedTotalValue_Index }, { "freeValue", FreeValue_Index } });
    }
}
