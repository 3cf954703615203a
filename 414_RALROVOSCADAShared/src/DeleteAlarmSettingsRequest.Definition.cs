/*
 * Defines the JSON contract for DeleteAlarmSettingsRequest: its alias and one member, id at index
 * 0. Read switches on this member and Write emits it through the constants below.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class DeleteAlarmSettingsRequest_Def
    {
        public const string Name = "DeleteAlarmSettingsRequest";
        public const int Id_Index = 0;
        public const string Id_JsonName = "id";

        /// <summary>
        /// A single-entry map whose key and value must match Id_JsonName and Id_Index.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { 
                { "id", 0 }
            });
    }

    public partial class DeleteAlarmSettingsRequest : IStjSerializable
    {

        public virtual string GetAlias()
        {
            return DeleteAlarmSettingsRequest_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return DeleteAlarmSettingsRequest_Def.Properties;
        }

    }
}
