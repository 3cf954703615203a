/*
 * Holds the alias "AmDomainBase", the indices and JSON names of its three properties guid, name
 * and relationType, and a read-only map from JSON name to index.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    public static class AmDomainBase_Def {
        public const string Name = "AmDomainBase";
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";
        public const int Name_Index = 1;
        public const string Name_JsonName = "name";
        public const int RelationType_Index = 2;
        public const string RelationType_JsonName = "relationType";
        /// <summary>
        /// For example "relationType" maps to 2; the map is created once and shared by all callers.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>() { { "guid", Guid_Index }, { "name", Name_Index }, { "relationType", RelationType_Index } });
    }
}
