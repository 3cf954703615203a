/*
 * Defines the JSON contract for ReloadProjectDataRequest: its alias and three members, projectId,
 * deleteDataX and deleteDataXAlarms, at indexes 0 to 2, shared by Read and Write.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class ReloadProjectDataRequest_Def
    {
        public const string Name = "ReloadProjectDataRequest";
        public const int ProjectId_Index = 0;
        public const string ProjectId_JsonName = "projectId";
        public const int DeleteDataX_Index = 1;
        public const string DeleteDataX_JsonName = "deleteDataX";
        public const int DeleteDataXAlarms_Index = 2;
        public const string DeleteDataXAlarms_JsonName = "deleteDataXAlarms";

        /// <summary>
        /// Insertion order here matches the indexes, but lookups go by name. Adding a member means
        /// a new name constant, a new index constant and an entry here, all carrying the same pair.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { 
                { "projectId", 0 }, 
                { "deleteDataX", 1 }, 
                { "deleteDataXAlarms", 2 }
            });
    }

    public partial class ReloadProjectDataRequest : IStjSerializable
    {

        public virtual string GetAlias()
        {
            return ReloadProjectDataRequest_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return ReloadProjectDataRequest_Def.Properties;
        }

    }
}
