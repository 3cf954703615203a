/*
 * Defines the JSON contract for GetAlarmSettingsRequest: its alias and a single member, projectId
 * at index 0, used by the Read switch and the Write call.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class GetAlarmSettingsRequest_Def
    {
        public const string Name = "GetAlarmSettingsRequest";
        public const int ProjectId_Index = 0;
        public const string ProjectId_JsonName = "projectId";

        /// <summary>
        /// The map holds one entry and must agree with ProjectId_JsonName and ProjectId_Index.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { 
                { "projectId", 0 }
            });
    }

    public partial class GetAlarmSettingsRequest : IStjSerializable
    {

        public virtual string GetAlias()
        {
            return GetAlarmSettingsRequest_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetAlarmSettingsRequest_Def.Properties;
        }

    }
}
