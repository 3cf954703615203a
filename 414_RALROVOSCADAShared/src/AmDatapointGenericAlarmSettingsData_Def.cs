/*
 * Names the JSON fields "actTimeDiff" and "commError" of the generic alarm settings, fixes their
 * indices at 0 and 1, and exposes the same pairs as a read-only name-to-index map.
 */
using System.Text.Json;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.SCADA.Shared
{
    public static class AmDatapointGenericAlarmSettingsData_Def
    {
        public const string Name = "AmDatapointGenericAlarmSettingsData";

        public const int ActTimeDiff_Index = 0;
        public const string ActTimeDiff_JsonName = "actTimeDiff";
        public const int CommError_Index = 1;
        public const string CommError_JsonName = "commError";

        /// <summary>
        /// Duplicates the literals above, so both must change together.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>{
            { "actTimeDiff", 0 },
            { "commError", 1 },
        });
    }
}
