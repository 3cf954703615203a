/*
 * Carries one page of schema values and serializes it as attributes and a list in the data points
 * namespace. The page holds the data version, the server time, the data point values per project
 * and the offset of the next page. The paging retrieval in AllPropertiesInSchema fills it and sets
 * NextOffset to -1 when no entries remain.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    [SerializationGuid("DE8BD188-BCC4-4217-9BA4-5E5FD1313BB7")]
    public class GetSchemaValuesResult : IRalrovoSerializable, IDataVersion
	{
        private const string DataPointsNamespace = "http://dev.vendor.example/scada/datapoints";

		private string m_DataVersion;
        private List<ProjectDataPointValues> m_ProjectDpValues;
        private Int32 m_NextOffset;

        private DateTime m_ServerTime;
        public DateTime ServerTime { get {return m_ServerTime; }}

		public string DataVersion
		{
			get { return m_DataVersion; }
			set { m_DataVersion = value; }
		}

        public List<ProjectDataPointValues> ProjectDpValues { get { return m_ProjectDpValues; } }

        public Int32 NextOffset { get { return m_NextOffset; } set { m_NextOffset = value; } }

        /// <summary>
        /// Used before ReadFrom; it leaves the project list null until a list is read, and WriteTo
        /// then omits the list.
        /// </summary>
        public GetSchemaValuesResult()
		{
		}

        public GetSchemaValuesResult(String dataVersion, DateTime serverTime)
        {
            this.m_DataVersion = dataVersion;
            this.m_ServerTime = serverTime;
            // Starts empty with room for 20 projects; the retrieval loops append to it through
            // ProjectDpValues.
            m_ProjectDpValues = new List<ProjectDataPointValues>(20);
        }

        public string DefaultName
        {
            get { return "getSchemaValuesResult"; }
        }
        public void ReadFrom(IReader reader)
        {
            // The last argument of each read is the default for that attribute, matching the
            // default WriteTo passes for it.
            m_DataVersion = reader.ReadValueAsAttribute<String>(DataPointsNamespace, "dataVersion", string.Empty);
            m_NextOffset = reader.ReadValueAsAttribute<int>(DataPointsNamespace, "nextOffset", 0);
            m_ServerTime = reader.ReadValueAsAttribute<DateTime>(DataPointsNamespace, "serverTime", DateTimeHelper.UtcMin);
            var readList = reader.ReadListOfObjects<ProjectDataPointValues>(DataPointsNamespace, "projects", "p");
            // A missing projects list leaves the current list as it is.
            if (readList != null)
            {
                m_ProjectDpValues = new List<ProjectDataPointValues>(readList);
            }
        }			

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}
        public void WriteTo(IWriter writer)
        {
            // A null data version is written as the empty string, the same value ReadFrom uses as
            // its default.
            writer.WriteValueAsAttribute<String>(DataPointsNamespace, "dataVersion", m_DataVersion ?? string.Empty, string.Empty);
            writer.WriteValueAsAttribute<Int32>(DataPointsNamespace, "nextOffset", m_NextOffset, 0);
            writer.WriteValueAsAttribute<DateTime>(DataPointsNamespace, "serverTime", m_ServerTime, DateTimeHelper.UtcMin);
            if (m_ProjectDpValues != null)
            {
                writer.WriteListOfObjects(DataPointsNamespace, "projects", "p", m_ProjectDpValues);
            }
        }
    }
}
