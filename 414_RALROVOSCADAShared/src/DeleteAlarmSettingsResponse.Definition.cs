/*
 * Supplies DeleteAlarmSettingsResponse's alias and an empty property map. With no JSON members
 * there are no name or index constants, and GetDefinition returns the same zero-entry static
 * dictionary to every caller.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class DeleteAlarmSettingsResponse_Def
    {
        public const string Name = "DeleteAlarmSettingsResponse";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { 
            });
    }

    public partial class DeleteAlarmSettingsResponse : IStjSerializable
    {

        public virtual string GetAlias()
        {
            return DeleteAlarmSettingsResponse_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return DeleteAlarmSettingsResponse_Def.Properties;
        }

    }
}
