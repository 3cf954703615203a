/*
 * Login gadget that holds display text, a PIN string and an integer timeout, stored as elements in
 * the LCD XML namespace. The constructor and ReadFrom use the same defaults. A new object
 * therefore matches one read from XML that has no pin or timeout element.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    public class Login : LcdMenuGadget
    {
        public const string XML_ELEMENT_login = "login";
        public const string XML_ELEMENT_pin = "pin";
        public const string XML_ELEMENT_timeout = "timeout";

        public const string DEFAULT_Pin = "0000";
        public const int DEFAULT_Timeout = 10;

        public string Text { get; set; }

        public string Pin { get; set; }

        public int Timeout { get; set; }

        public Login()
        {
            Pin = DEFAULT_Pin;
            Timeout = DEFAULT_Timeout;
        }

        public override string DefaultName { get { return XML_ELEMENT_login; } }

        public override void ReadFrom( IReader reader )
        {
            base.ReadFrom( reader );

            Text = reader.ReadValueAsElement<string>( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text );

            // A missing pin element gives DEFAULT_Pin, "0000", the same value the constructor
            // sets.
            Pin = reader.ReadValueAsElement<string>( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_pin, DEFAULT_Pin );

            Timeout = reader.ReadValueAsElement<int>( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_timeout, DEFAULT_Timeout );
        }

        public override void WriteTo( IWriter writer )
        {
            if ( Text != null )
            {
                writer.WriteValueAsElement( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, Text );
            }

            // A Pin set to null is not written, so the next read falls back to DEFAULT_Pin.
            if ( Pin != null )
            {
                writer.WriteValueAsElement( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_pin, Pin );
            }

            // Timeout is an int and can't be null, so it is always written, even when it still
            // equals DEFAULT_Timeout of 10.
            writer.WriteValueAsElement( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_timeout, Timeout );

            base.WriteTo( writer );
        }
    }
}
