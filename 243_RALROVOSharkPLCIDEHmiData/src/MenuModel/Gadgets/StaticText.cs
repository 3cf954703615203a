/*
 * Gadget that adds one text element in the LCD XML namespace to the data the base class stores.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    public class StaticText : LcdMenuGadget
    {
        public string Text { get; set; }

        public const string XML_ELEMENT_staticText = "staticText";

        public override string DefaultName { get { return XML_ELEMENT_staticText; } }

        public override void ReadFrom( IReader reader )
        {
            // The base data is read before Text, while WriteTo writes Text before the base data.
            base.ReadFrom( reader );

            Text = reader.ReadValueAsElement<string>( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text );
        }

        public override void WriteTo( IWriter writer )
        {
            // A null Text writes no element, so only the base class data is saved.
            if ( Text != null )
            {
                writer.WriteValueAsElement( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, Text );
            }

            base.WriteTo( writer );
        }
    }
}
