/*
 * Models a text element: its string, font name, size, bold and italic flags and colour, stored as
 * attributes after the shared element data.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("689CD840-A4F4-4080-AC2B-E7E912693B6B")]
    public class TextBlock : HmiElement
    {
        public const string XML_ELEMENT_textBlock = "textBlock";

        public override string DefaultName { get { return XML_ELEMENT_textBlock; } }

        /// <summary>
        /// Text, Font and Color are plain strings; nothing here checks their content.
        /// </summary>
        public string Text; //text
        public const string XML_ATTRIBUTE_text = "text";

        public string Font; // font type
        public const string XML_ATTRIBUTE_font = "font";

        public bool Bold; // bold?
        public bool Italic; //italic?

        public const string XML_ATTRIBUTE_bold = "bold";
        public const string XML_ATTRIBUTE_italic = "italic";

        public int FontSize; // fontsize

        public const string XML_ATTRIBUTE_fontSize = "fontSize";

        public string Color; // Color

        public const string XML_ATTRIBUTE_color = "color";

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
 
            // The fallbacks passed are null text, Arial, size 10, not bold, not italic and the
            // colour string shown. A new instance does not get them: Font is null and FontSize 0
            // until ReadFrom runs.
            Text = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_text, (string)null);
            Font = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_font, "Arial");
            // The order in which attributes are read does not matter here; each call names its
            // attribute.
            FontSize = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_fontSize, 10);
            Bold = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_bold, false);
            Italic = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_italic, false);
            Color = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_color, "#FF000000");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // Every attribute is passed to the writer unconditionally, including Text when it is
            // null.
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_text, Text);
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_font, Font);
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_fontSize, FontSize);
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_bold, Bold);
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_italic, Italic);
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_color, Color);
        }
    }
}
