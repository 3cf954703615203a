using RALROVO.Core.Persistence.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Panel object that may contain child elements.
    /// </summary>
    public abstract class Panel: HmiElement
    {
        /// <summary>
        /// Xml property for children.
        /// </summary>
        public const string XML_PROPERTY_children = "children";

        /// <summary>
        /// List of children in this panel.
        /// </summary>
        public List<HmiElement> Children { get; private set; }

        /// <summary>
        /// Constructor for panel object.
        /// </summary>
        public Panel()
        {
            // Children start empty, so an unread or new panel never has a null list.
            Children = new List<HmiElement>();
        }

        /// <summary>
        /// Deserialize the element by reading from the given reader.
        /// </summary>
        /// <param name="reader">Reader to read the serialized data from.</param>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // ReadFrom builds a new list instead of adding to the old one, and non-HmiElement
            // entries are dropped.
            Children = reader.ReadListOfAbstractObjects("http://dev.vendor.example/shark-hmi", Panel.XML_PROPERTY_children).OfType<HmiElement>().ToList();
        }

        /// <summary>
        /// Serialize the element by using the given writer.
        /// </summary>
        /// <param name="writer">Writer to use for serializing..</param>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Children are always written after the base data, even when the list is empty.
            writer.WriteListOfAbstractObjects("http://dev.vendor.example/shark-hmi", Panel.XML_PROPERTY_children, Children);
        }
    }
}
