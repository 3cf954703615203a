/*
 * Models the JSON response for the V3 schema values call. It holds the server time, a data
 * version, per-project data point values, the ids that were not found and a next offset.
 * Newtonsoft maps each public property to the name in its JsonProperty attribute, and the private
 * backing fields carry no attribute.
 */
namespace RALROVO.NetCore.SCADA.Modules.Schemas.Shared
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using RALROVO.Core2.Rest.RemoteData;
    using RALROVO.SCADA.Modules.Schemas.Shared;

    public class GetSchemaValuesResponseV3 : BaseResponseDataV3
    {
        /// <summary>
        /// Leaves both lists null; only the two-argument constructor creates them.
        /// </summary>
        public GetSchemaValuesResponseV3()
        {
        }

        public GetSchemaValuesResponseV3(string dataVersion, DateTime serverTime)
        {
            m_DataVersion = dataVersion;
            m_ServerTime = serverTime;
            // The values list starts with room for 20 entries and still grows past that.
            // NextOffset starts at 0 in either constructor.
            m_ProjectDpValues = new List<ProjectDataPointValuesV3>(20);
            m_NotFoundDps = new List<ProjectDataPointIdsV3>();
        }

        private string m_DataVersion;
        [JsonProperty(PropertyName = "serverTime")]
        public DateTime ServerTime { get => m_ServerTime; set => m_ServerTime = value; }

        [JsonProperty(PropertyName = "dataVersion")]
        public string DataVersion { get => m_DataVersion; set => m_DataVersion = value; }

        private List<ProjectDataPointValuesV3> m_ProjectDpValues;
        [JsonProperty(PropertyName = "projectDpValues")]
        public List<ProjectDataPointValuesV3> ProjectDpValues { get => m_ProjectDpValues; set => m_ProjectDpValues = value; }

        private int m_NextOffset;
        [JsonProperty(PropertyName = "nextOffset")]
        public int NextOffset { get => m_NextOffset; set => m_NextOffset = value; }

        private DateTime m_ServerTime;
        private List<ProjectDataPointIdsV3> m_NotFoundDps;

        [JsonProperty(PropertyName = "notFoundDps")]
        public List<ProjectDataPointIdsV3> NotFoundDps { get => m_NotFoundDps; set => m_NotFoundDps = value; }
    }


}
