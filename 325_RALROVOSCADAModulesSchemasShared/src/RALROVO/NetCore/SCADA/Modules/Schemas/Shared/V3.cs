/*
 * JSON shapes with short property names for exchanging data-point data per project. One pair lists
 * data-point ids with the property names of interest. The other carries each data point's property
 * values, where each value has a name, unit, timestamp, quality and an untyped value.
 */
using RALROVO.SCADA.Shared.Data;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;

namespace RALROVO.NetCore.SCADA.Modules.Schemas.Shared
{
    public struct ProjectDataPointIdsV3
    {
        [JsonProperty(PropertyName = "projectId")]
        public Guid ProjectId;

        [JsonProperty(PropertyName = "dpIds")]
        public List<SchemaDataPointIdItemV3> DpIds;
    }

    public struct ProjectDataPointValuesV3
    {
        [JsonProperty(PropertyName = "projectId")]
        public Guid ProjectId;

        [JsonProperty(PropertyName = "dpValues")]
        public List<SchemaDataPointValuesItemV3> DPValues;
    }

    public struct SchemaDPValuePropertyItemV3
    {
        [JsonProperty(PropertyName = "n")]
        public string Name;

        [JsonProperty(PropertyName = "u")]
        public string Unit;

        [JsonProperty(PropertyName = "t")]
        public DateTime Timestamp;

        [JsonProperty(PropertyName = "q")]
        public ValuePropertyQuality ValueQuality;

        /// <summary>
        /// Typed as object, so Json.NET writes whatever runtime value is stored. On reading, it
        /// yields a JSON primitive or token rather than the original type.
        /// </summary>
        [JsonProperty(PropertyName = "v")]
        public object Value;
    }

    public struct SchemaDataPointIdItemV3
    {
        [JsonProperty(PropertyName = "id")]
        public Guid DataPointId;

        [JsonProperty(PropertyName = "props")]
        public List<string> Properties;
    }

    public struct SchemaDataPointValuesItemV3
    {
        [JsonProperty(PropertyName = "id")]
        public Guid DataPointId;

        [JsonProperty(PropertyName = "props")]
        public List<SchemaDPValuePropertyItemV3> Properties;
    }

}
