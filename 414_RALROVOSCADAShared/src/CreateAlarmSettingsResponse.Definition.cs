/*
 * Gives CreateAlarmSettingsResponse its alias and an empty property map. The response has no JSON
 * members, so GetDefinition returns a dictionary with zero entries and there are no name or index
 * constants to keep in sync.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class CreateAlarmSettingsResponse_Def
    {
        public const string Name = "CreateAlarmSettingsResponse";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { 
            });
    }

    public partial class CreateAlarmSettingsResponse : IStjSerializable
    {

        public virtual string GetAlias()
        {
            return CreateAlarmSettingsResponse_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return CreateAlarmSettingsResponse_Def.Properties;
        }

    }
}
