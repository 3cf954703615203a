using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Shows a popup when the hosting element triggers a specific event.
    /// </summary>
    [SerializationGuid("42C00C7B-EADB-4948-A1F2-8E148A4E21D6")]
    public class ShowPopupAction : OnEventAction
    {
        /// <summary>
        /// XML element "showPopupAction"
        /// </summary>
        public const string XML_ELEMENT_showPopupAction = "showPopupAction";

        /// <summary>
        /// XML attribute "x"
        /// </summary>
        public const string XML_ATTRIBUTE_x = "x";

        /// <summary>
        /// XML attribute "y"
        /// </summary>
        public const string XML_ATTRIBUTE_y = "y";

        /// <summary>
        /// Gets/sets the content of the popup.
        /// </summary>
        public Canvas Content { get; set; }

        /// <summary>
        /// <see cref="ScreenSetup.Width"/>
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// <see cref="ScreenSetup.Height"/>
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Horizontal position of the popup.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Vertical position of the popup.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// The default name of the element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_showPopupAction;

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteAbstractObject(Namespaces.shark_hmi, Strings.XML_ELEMENT.canvas, Content);

            writer.WriteValueAsAttribute(Namespaces.shark_hmi, Strings.XML_ATTRIBUTE.width, Width);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, Strings.XML_ATTRIBUTE.height, Height);

            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_x, X);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_y, Y);
        }

        /// <summary>
        /// Reads in the same order WriteTo writes: base first, then canvas content, then size and
        /// position.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // A missing canvas or one of another type leaves Content null, because of the "as"
            // cast.
            Content = reader.ReadAbstractObject(Namespaces.shark_hmi, Strings.XML_ELEMENT.canvas) as Canvas;

            // Missing size or position attributes fall back to 0.
            Width = reader.ReadValueAsAttribute(Namespaces.shark_hmi, Strings.XML_ATTRIBUTE.width, 0);
            Height = reader.ReadValueAsAttribute(Namespaces.shark_hmi, Strings.XML_ATTRIBUTE.height, 0);

            X = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_x, 0);
            Y = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_y, 0);
        }
    }
}
