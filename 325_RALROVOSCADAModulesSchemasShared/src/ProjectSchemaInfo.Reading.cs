using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    // The reading half of the schema contracts (only their writing half came): what WriteTo writes is read back.
    public partial class ProjectSchemaInfo
    {
        /// <summary>Parameterless form the serializer creates before ReadFrom.</summary>
        public ProjectSchemaInfo() : this(-1, -1) { }

        public void ReadFrom(IReader reader)
        {
            TotalAllowedSchemasCount = reader.ReadValueAsAttribute(ProjectSchemas.SchemasFileXmlNamespace, "totalAllowedSchemasCount", -1);
            TotalSchemasCount = reader.ReadValueAsAttribute(ProjectSchemas.SchemasFileXmlNamespace, "totalSchemasCount", -1);
            m_DataVersion = string.Format("{0},{1}", TotalAllowedSchemasCount, TotalSchemasCount);
        }
    }

    public partial struct DataPointUsedProperties
    {
        public void ReadFrom(IReader reader)
        {
            DpId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "dpId", System.Guid.Empty);
            var propertyNames = reader.ReadListOfValues<string>("http://dev.jalmedor.eu/scada/datapoints", "propNames", "propName");
            PropertyNames = propertyNames == null ? null : new System.Collections.Generic.List<string>(propertyNames);
        }
    }

    public partial struct ProjectUsedProperties
    {
        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "projId", System.Guid.Empty);
            var usedProperties = reader.ReadListOfObjects<DataPointUsedProperties>("http://dev.jalmedor.eu/scada/datapoints", "dpProps", "dpp");
            DataPointProperties = usedProperties == null ? null : new System.Collections.Generic.List<DataPointUsedProperties>(usedProperties);
        }
    }
}
