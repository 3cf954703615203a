/*
 * Defines the alias, the per-property index and JSON name constants, and the name-to-index map for
 * the 18 properties of AmDomain. AmDomain.Write passes the _Index constants to the context.
 * GetAlias and the error path in Read use Name, and GetDefinition returns Properties.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    public static class AmDomain_Def {
        /// <summary>
        /// Name is the type alias, not the "name" property; that property uses Name_Index and
        /// Name_JsonName.
        /// </summary>
        public const string Name = "AmDomain";
        /// <summary>
        /// Indices run from 0 to 17 without gaps, in the order AmDomain.Write emits the properties.
        /// A new property needs a new index, JSON name constant and map entry here, plus matching
        /// cases in Read and Write.
        /// </summary>
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";
        public const int Name_Index = 1;
        public const string Name_JsonName = "name";
        public const int Description_Index = 2;
        public const string Description_JsonName = "description";
        public const int State_Index = 3;
        public const string State_JsonName = "state";
        public const int BlockState_Index = 4;
        public const string BlockState_JsonName = "blockState";
        public const int ValidFrom_Index = 5;
        public const string ValidFrom_JsonName = "validFrom";
        public const int ValidTo_Index = 6;
        public const string ValidTo_JsonName = "validTo";
        public const int AuthPolicy_Index = 7;
        public const string AuthPolicy_JsonName = "authPolicy";
        public const int Limitations_Index = 8;
        public const string Limitations_JsonName = "limitations";
        public const int Created_Index = 9;
        public const string Created_JsonName = "created";
        public const int Creator_Index = 10;
        public const string Creator_JsonName = "creator";
        public const int LastUpdate_Index = 11;
        public const string LastUpdate_JsonName = "lastUpdate";
        public const int LastUpdater_Index = 12;
        public const string LastUpdater_JsonName = "lastUpdater";
        public const int UserCount_Index = 13;
        public const string UserCount_JsonName = "userCount";
        public const int GroupCount_Index = 14;
        public const string GroupCount_JsonName = "groupCount";
        public const int ParentDomain_Index = 15;
        public const string ParentDomain_JsonName = "parentDomain";
        public const int SubDomainCount_Index = 16;
        public const string SubDomainCount_JsonName = "subDomainCount";
        public const int SubDomains_Index = 17;
        public const string SubDomains_JsonName = "subDomains";
        /// <summary>
        /// Created once at class initialisation and wrapped read-only, so all AmDomain instances
        /// share it. Lookups are case-sensitive: "subDomains" gives 17 but "SubDomains" is missing.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>() { { "guid", Guid_Index }, { "name", Name_Index }, { "description", Description_Index }, { "state", State_Index }, { "blockState", BlockState_Index }, { "validFrom", ValidFrom_Index }, { "validTo", ValidTo_Index }, { "authPolicy", AuthPolicy_Index }, { "limitations", Limitations_Index }, { "created", Created_Index }, { "creator", Creator_Index }, { "lastUpdate", LastUpdate_Index }, { "lastUpdater", LastUpdater_Index }, { "userCount", UserCount_Index }, { "groupCount", GroupCount_Index }, { "parentDomain", ParentDomain_Index }, { "subDomainCount", SubDomainCount_Index }, { "subDomains", SubDomains_Index } });
    }
}
