/*
 * Declares the JSON contract of a domain object: the alias "AmDomain", eighteen properties, each
 * with a JSON name and an index from 0 to 17, and a read-only table mapping each name to its
 * index. The constants and the table follow the same pattern as the other _Def classes in this
 * document.
 */
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    public static class AmDomain_Def
    {
        /// <summary>
        /// Name is the type alias. The domain's own name property uses Name_Index and
        /// Name_JsonName, so take care not to mix the two up when adding members.
        /// </summary>
        public const string Name = "AmDomain";
        
        /// <summary>
        /// Indices are contiguous and follow declaration order, so a new property would take 18 and
        /// need an entry in Properties below.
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
        /// Built with Dictionary.Add in a collection initializer, so a repeated JSON name throws
        /// when the class is first touched, and wrapped read-only so callers cannot add or remove
        /// entries. Lookups use the default case-sensitive comparer: "guid" gives 0, while "Guid"
        /// finds nothing.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { AmDomain_Def.Guid_JsonName, AmDomain_Def.Guid_Index },
            { AmDomain_Def.Name_JsonName, AmDomain_Def.Name_Index },
            { AmDomain_Def.Description_JsonName, AmDomain_Def.Description_Index },
            { AmDomain_Def.State_JsonName, AmDomain_Def.State_Index },
            { AmDomain_Def.BlockState_JsonName, AmDomain_Def.BlockState_Index },
            { AmDomain_Def.ValidFrom_JsonName, AmDomain_Def.ValidFrom_Index },
            { AmDomain_Def.ValidTo_JsonName, AmDomain_Def.ValidTo_Index },
            { AmDomain_Def.AuthPolicy_JsonName, AmDomain_Def.AuthPolicy_Index },
            { AmDomain_Def.Limitations_JsonName, AmDomain_Def.Limitations_Index },
            { AmDomain_Def.Created_JsonName, AmDomain_Def.Created_Index },
            { AmDomain_Def.Creator_JsonName, AmDomain_Def.Creator_Index },
            { AmDomain_Def.LastUpdate_JsonName, AmDomain_Def.LastUpdate_Index },
            { AmDomain_Def.LastUpdater_JsonName, AmDomain_Def.LastUpdater_Index },
            { AmDomain_Def.UserCount_JsonName, AmDomain_Def.UserCount_Index },
            { AmDomain_Def.GroupCount_JsonName, AmDomain_Def.GroupCount_Index },
            { AmDomain_Def.ParentDomain_JsonName, AmDomain_Def.ParentDomain_Index },
            { AmDomain_Def.SubDomainCount_JsonName, AmDomain_Def.SubDomainCount_Index },
            { AmDomain_Def.SubDomains_JsonName, AmDomain_Def.SubDomains_Index },
        });
        
    }
}
