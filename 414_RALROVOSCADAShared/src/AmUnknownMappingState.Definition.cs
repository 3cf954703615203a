/*
 * Defines the JSON contract of AmUnknownMappingState: the alias returned by GetAlias, plus four
 * property names with indexes 0 to 3 that Read matches on and Write emits. Here the alias equals
 * the class name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class AmUnknownMappingState_Def
    {
        public const string Name = "AmUnknownMappingState";
        public const int Id_Index = 0;
        public const string Id_JsonName = "id";
        public const int Text_Index = 1;
        public const string Text_JsonName = "text";
        public const int Show_Index = 2;
        public const string Show_JsonName = "show";
        public const int AlarmState_Index = 3;
        public const string AlarmState_JsonName = "alarmState";

        /// <summary>
        /// Maps each JSON name to its index. The pairs must stay identical to the constants above,
        /// because GetDefinition hands out this dictionary while Read and Write use the constants.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { 
                { "id", 0 }, 
                { "text", 1 }, 
                { "show", 2 }, 
                { "alarmState", 3 }
            });
    }

    public partial class AmUnknownMappingState : IStjSerializable
    {

        public virtual string GetAlias()
        {
            return AmUnknownMappingState_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmUnknownMappingState_Def.Properties;
        }

    }
}
