/*
 * Adds row and column counts to a panel, and persists them after the shared element data and the
 * children.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("37D8384B-D698-4E29-9D90-89852C069E4E")]
    public class UniformGrid : Panel
    {
        public int Rows { get; set; }
        public int Columns { get; set; }

        public const string XML_ELEMENT_uniformGrid = "uniformGrid";

        public const string XML_ATTRIBUTE_rows = "rows";
        public const string XML_ATTRIBUTE_columns = "columns";

        public override string DefaultName { get { return XML_ELEMENT_uniformGrid; } }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // 1 is passed as the fallback for both counts, but a new instance still starts with 0
            // rows and 0 columns until ReadFrom runs.
            Rows = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_rows, 1);
            Columns = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_columns, 1);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // Both counts are always written, whatever their values.
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_rows, Rows);
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_columns, Columns);
        }
    }
}
