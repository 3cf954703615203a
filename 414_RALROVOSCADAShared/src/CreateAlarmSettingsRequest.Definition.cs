/*
 * Gives CreateAlarmSettingsRequest its alias and two JSON members, id and properties, at indexes 0
 * and 1; the Read and Write parts use these constants.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class CreateAlarmSettingsRequest_Def
    {
        public const string Name = "CreateAlarmSettingsRequest";
        public const int Id_Index = 0;
        public const string Id_JsonName = "id";
        public const int Properties_Index = 1;
        public const string Properties_JsonName = "properties";

        /// <summary>
        /// This static Properties field is the name-to-index map. It is distinct from the request's
        /// instance property also called Properties, whose JSON name is Properties_JsonName.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { 
                { "id", 0 }, 
                { "properties", 1 }
            });
    }

    public partial class CreateAlarmSettingsRequest : IStjSerializable
    {

        public virtual string GetAlias()
        {
            return CreateAlarmSettingsRequest_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return CreateAlarmSettingsRequest_Def.Properties;
        }

    }
}
