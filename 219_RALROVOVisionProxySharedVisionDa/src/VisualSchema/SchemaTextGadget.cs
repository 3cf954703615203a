/*
 * Adds text settings to the base schema gadget. ReadFrom reads the base attributes, then the text
 * attributes into a TextGadgetData struct, and WriteTo writes the same names in turn. The
 * alignments are stored as strings through the StringToHorizontalAlignment,
 * StringToVerticalAlignment, HorizontalAlignmentToString and VerticalAlignmentToString helpers.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    [SerializationGuid("C570D777-4EEC-4D84-9BFA-B5D694087E54")]
    public class SchemaTextGadget : SchemaGadget
    {
        #region Public Structures

        /// <summary>
        /// Text and UserText are kept and serialized independently. Both rotations are plain
        /// integers requested with a default of 0.
        /// </summary>
        public struct TextGadgetData
        {
            public string Text;
            public VertAlign VerticalAlignment;
            public HorzAlign HorizontalAlignment;
            public string UserText;

            public bool AllowUserTextEdit;
            public int TextRotation;
            public int LetterRotation;
        }

        #endregion
        #region Private Fields

        private TextGadgetData m_TextGadgetData;

        #endregion
        #region Constructors and Destructor

        public SchemaTextGadget ()
        {
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Returns a copy; the gadget's own data is set only by ReadFrom.
        /// </summary>
        public TextGadgetData Data => m_TextGadgetData;

        #endregion
        #region Public Methods

        public override void ReadFrom (IReader reader)
        {
            base.ReadFrom (reader);

            m_TextGadgetData.AllowUserTextEdit = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "allowUserTextEdit", false);
            m_TextGadgetData.LetterRotation = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "letterRotation", 0);
            // An absent text or userText attribute is requested with an empty-string default
            // rather than null.
            m_TextGadgetData.Text = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "text", string.Empty);
            m_TextGadgetData.TextRotation = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "textRotation", 0);
            m_TextGadgetData.UserText = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "userText", string.Empty);
            // The attribute names here are horizontalAlign and verticalAlign, not
            // horizontalAlignment and verticalAlignment as in SchemaValueGadget, so the two
            // gadgets' alignment attributes are not interchangeable.
            m_TextGadgetData.HorizontalAlignment = StringToHorizontalAlignment (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "horizontalAlign", string.Empty));
            m_TextGadgetData.VerticalAlignment = StringToVerticalAlignment (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "verticalAlign", string.Empty));
        }

        public override void WriteTo (IWriter writer)
        {
            base.WriteTo (writer);

            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "allowUserTextEdit", m_TextGadgetData.AllowUserTextEdit);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "letterRotation", m_TextGadgetData.LetterRotation);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "text", m_TextGadgetData.Text);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "textRotation", m_TextGadgetData.TextRotation);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "userText", m_TextGadgetData.UserText);
            // The alignment enums are converted back to text by the counterparts of the helpers
            // ReadFrom uses, under the same attribute names.
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "horizontalAlign", HorizontalAlignmentToString (m_TextGadgetData.HorizontalAlignment));
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "verticalAlign", VerticalAlignmentToString (m_TextGadgetData.VerticalAlignment));
        }

        #endregion
    }
}
