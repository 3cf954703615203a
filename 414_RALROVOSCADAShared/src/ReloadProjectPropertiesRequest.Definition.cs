/*
 * Defines the JSON contract for ReloadProjectPropertiesRequest: its alias and a single member,
 * projectId at index 0. The one-entry map must agree with ProjectId_JsonName and ProjectId_Index.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class ReloadProjectPropertiesRequest_Def
    {
        public const string Name = "ReloadProjectPropertiesRequest";
        public const int ProjectId_Index = 0;
        public const string ProjectId_JsonName = "projectId";


        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { 
                { "projectId", 0 }
            });
    }
}
