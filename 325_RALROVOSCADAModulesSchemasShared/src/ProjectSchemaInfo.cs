/*
 * Holds a project's current schema count and allowed schema count for serialization. It derives a
 * data version string from the two, so a change in either count yields a different version.
 * WriteTo emits both counts as attributes in the XML namespace the schema collection uses.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    [SerializationGuid(ProjectSchemaInfoGuidString)]
    public partial class ProjectSchemaInfo : IRalrovoSerializable, IDataVersion
    {
        private const string ProjectSchemaInfoGuidString = "AA8818CE-D47D-41FF-9BE5-3DE9F34D7EBF";

        private string m_DataVersion;
        public int TotalSchemasCount;
        public int TotalAllowedSchemasCount;

        public ProjectSchemaInfo(int totalSchemasCount, int totalAllowedSchemasCount)
        {
            TotalSchemasCount = totalSchemasCount;
            TotalAllowedSchemasCount = totalAllowedSchemasCount;
            // The allowed count comes first, so ProjectSchemaInfo(12, 20) gives "20,12".
            m_DataVersion = string.Format("{0},{1}", totalAllowedSchemasCount, totalSchemasCount);
        }

        public string DefaultName
        {
            get
            {
                return "projectSchemaInfo";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public string DataVersion
        {
            get
            {
                return m_DataVersion;
            }
            // The setter replaces the derived version outright. It is not recomputed from the
            // counts, and later changes to the public count fields do not update it either.
            set
            {
                m_DataVersion = value;
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ProjectSchemas.SchemasFileXmlNamespace, "totalAllowedSchemasCount", TotalAllowedSchemasCount, -1);
            writer.WriteValueAsAttribute(ProjectSchemas.SchemasFileXmlNamespace, "totalSchemasCount", TotalSchemasCount, -1);
        }
    }
}
