using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Page object containing content and metadata.
    /// </summary>
    [SerializationGuid("FDF41C03-6E4A-407C-873B-C02E7C831316")]
    public class Page : MetadataBase
    {
        /// <summary>
        /// Xml element name.
        /// </summary>
        public const string XML_ELEMENT_page = "page";

        /// <summary>
        /// Xml attribute for id.
        /// </summary>
        public const string XML_ATTRIBUTE_id = "id";

        /// <summary>
        /// Xml attribute for content.
        /// </summary>
        public const string XML_PROPERTY_content = "content";

        /// <summary>
        /// Id of the page.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Content of this hmi page.
        /// </summary>
        public HmiElement Content { get; set; }

        /// <summary>
        /// Default name (xml element name).
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_page;
            }
        }

        /// <summary>
        /// Deserialize the element by reading from the given reader.
        /// </summary>
        /// <param name="reader">Reader to read the serialized data from.</param>
        public override void ReadFrom(IReader reader)
        {
            // Metadata is read first, then the id and content, in the same order WriteTo writes
            // them.
            base.ReadFrom(reader);
            Id = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_id);
            var content = reader.ReadAbstractObjectProperty("http://dev.vendor.example/shark-hmi", XML_PROPERTY_content);
            // Content is only set when the stored object is an HmiElement; otherwise the previous
            // Content is kept.
            if (content is HmiElement)
            {
                Content = content as HmiElement;
            }
        }

        /// <summary>
        /// Serialize the element by using the given writer.
        /// </summary>
        /// <param name="writer">Writer to use for serializing..</param>
        public override void WriteTo(IWriter writer)
        {
            // Base metadata goes first, so the read order in ReadFrom must stay the same.
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_id, Id);
            writer.WriteAbstractObjectProperty("http://dev.vendor.example/shark-hmi", XML_PROPERTY_content, Content);
        }
    }
}
