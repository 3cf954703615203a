using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Rectangle object to visualized rectangles or circles on UI.
    /// </summary>
    [SerializationGuid("{036B2252-1DD7-485C-A6D8-E8B3C8900D1B}")]
    public class Rectangle : HmiElement
    {
        /// <summary>
        /// Color to fill the rectangle.
        /// </summary>
        public string Fill;

        /// <summary>
        /// Corner radius of corners.
        /// </summary>
        public int CornerRadius;

        /// <summary>
        /// Corner radius mask indicating whether to round the corner.
        /// </summary>
        public string CornerRadiusMask;

        /// <summary>
        /// Xml element for rectangle.
        /// </summary>
        public const string XML_ELEMENT_rectangle = "rectangle";

        /// <summary>
        /// Xml attribute for fill.
        /// </summary>
        public const string XML_ATTRIBUTE_fill = "fill";
        
        /// <summary>
        /// Xml attribute for corner radius.
        /// </summary>
        public const string XML_ATTRIBUTE_cornerRadius = "cornerRadius";

        /// <summary>
        /// Xml attribute for corner radius mask.
        /// </summary>
        public const string XML_ATTRIBUTE_cornerRadiusMask = "cornerRadiusMask";
          
        /// <summary>
        /// Xml element name.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_rectangle; 
            }
        }

        /// <summary>
        /// Deserialize the element by reading from the given reader.
        /// </summary>
        /// <param name="reader">Reader to read the serialized data from.</param>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // With no fill attribute the fill reads as #00000000, an eight-digit hex colour
            // string, instead of null.
            Fill = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_fill, "#00000000");
            // A missing corner radius reads as 0.
            CornerRadius = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_cornerRadius, 0);
            // The mask has no default, so it stays null when the attribute is missing.
            CornerRadiusMask = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_cornerRadiusMask);
        }

        /// <summary>
        /// Serialize the element by using the given writer.
        /// </summary>
        /// <param name="writer">Writer to use for serializing..</param>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Fill is always written, even when null.
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_fill, Fill);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_cornerRadius, CornerRadius);
            // The mask is only written when set, so a null mask round-trips as a missing
            // attribute.
            if (CornerRadiusMask != null)
            {
                writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_cornerRadiusMask, CornerRadiusMask);
            }
        }
    }
}
