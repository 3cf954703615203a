using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Panel that arranges elements in uniform cells.
    /// </summary>
    [SerializationGuid("37D8384B-D698-4E29-9D90-89852C069E4E")]
    public class UniformGrid : Panel
    {
        /// <summary>
        /// Xml element name.
        /// </summary>
        public const string XML_ELEMENT_uniformGrid = "uniformGrid";

        /// <summary>
        /// Xml attribute for rows.
        /// </summary>
        public const string XML_ATTRIBUTE_rows = "rows";

        /// <summary>
        /// Xml attribute for columns.
        /// </summary>
        public const string XML_ATTRIBUTE_columns = "columns";


        /// <summary>
        /// Number of rows to present.
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// Number of columns to present.
        /// </summary>
        public int Columns { get; set; }

        /// <summary>
        /// Default name for element.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_uniformGrid;
            }
        }

        /// <summary>
        /// Deserialize the element by reading from the given reader.
        /// </summary>
        /// <param name="reader">Reader to read the serialized data from.</param>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // A missing rows attribute reads as 1, so a grid loaded without it has one row.
            Rows = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_rows, 1);
            // Columns likewise read as 1 when the attribute is missing.
            Columns = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_columns, 1);
        }

        /// <summary>
        /// Serialize the element by using the given writer.
        /// </summary>
        /// <param name="writer">Writer to use for serializing..</param>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Rows and Columns are written as they stand; the 1 default only applies when reading.
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_rows, Rows);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_columns, Columns);
        }
    }
}
