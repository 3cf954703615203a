/*
 * Represents one HMI page: a GUID id and a single root element, serialized after the metadata base
 * data.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("FDF41C03-6E4A-407C-873B-C02E7C831316")]
    public class Page : MetadataBase
    {
        public Guid Id { get; set; }
        public HmiElement Content { get; set; }

        public const string XML_ELEMENT_page = "page";
        public const string XML_ATTRIBUTE_id = "id";
        public const string XML_PROPERTY_content = "content";

        public override string DefaultName { get { return XML_ELEMENT_page; } }
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Guid.Empty is passed as the fallback when the id attribute is missing.
            Id = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_id, Guid.Empty);

            var c = reader.ReadAbstractObjectProperty(Index.XML_NAMESPACE, XML_PROPERTY_content);
            // Content is assigned only when the object read is an HmiElement; otherwise the
            // previous value stays, which on a new page is null.
            if (c is HmiElement) Content = c as HmiElement;
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_id, Id);
            writer.WriteAbstractObjectProperty(Index.XML_NAMESPACE, XML_PROPERTY_content, Content);
        }


    }
}
