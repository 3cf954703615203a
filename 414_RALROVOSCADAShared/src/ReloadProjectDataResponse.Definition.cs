/*
 * Gives ReloadProjectDataResponse its alias and an empty property map. The response has no JSON
 * members, and GetDefinition returns a zero-entry static dictionary shared by all instances.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class ReloadProjectDataResponse_Def
    {
        public const string Name = "ReloadProjectDataResponse";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { 
            });
    }

    public partial class ReloadProjectDataResponse : IStjSerializable
    {

        public virtual string GetAlias()
        {
            return ReloadProjectDataResponse_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return ReloadProjectDataResponse_Def.Properties;
        }

    }
}
