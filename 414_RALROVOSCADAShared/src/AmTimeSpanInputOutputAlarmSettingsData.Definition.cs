/*
 * Holds the wire contract for AmTimeSpanInputOutputAlarmSettingsData: the alias string, the four
 * JSON property names and their positional indexes, exposed through the IStjSerializable members
 * GetAlias and GetDefinition. The Read and Write parts of the class use these same constants, so a
 * renamed name or a changed index here changes both directions at once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class AmTimeSpanInputOutputAlarmSettingsData_Def
    {
        public const string Name = "b5de23ca-019d-4fcf-95a7-92ce6857658d";
        public const int LAlr_Index = 0;
        public const string LAlr_JsonName = "lAlr";
        public const int HAlr_Index = 1;
        public const string HAlr_JsonName = "hAlr";
        public const int LAlrAct_Index = 2;
        public const string LAlrAct_JsonName = "lAlrAct";
        public const int HAlrAct_Index = 3;
        public const string HAlrAct_JsonName = "hAlrAct";

        /// <summary>
        /// Must agree pair for pair with the *_Index and *_JsonName constants above; keys are
        /// matched exactly and case-sensitively by the default string comparer.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { 
                { "lAlr", 0 }, 
                { "hAlr", 1 }, 
                { "lAlrAct", 2 }, 
                { "hAlrAct", 3 }
            });
    }

    public partial class AmTimeSpanInputOutputAlarmSettingsData : IStjSerializable
    {

        public virtual string GetAlias()
        {
            return AmTimeSpanInputOutputAlarmSettingsData_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmTimeSpanInputOutputAlarmSettingsData_Def.Properties;
        }

    }
}
