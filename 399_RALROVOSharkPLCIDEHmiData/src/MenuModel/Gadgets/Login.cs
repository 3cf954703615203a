/*
 * An LCD menu gadget with a text, a pin string and an integer timeout. The constructor sets the
 * pin and timeout defaults, and ReadFrom uses the same defaults as fallbacks after the base has
 * read. WriteTo writes the text and pin when non-null, always writes the timeout, and ends with
 * the base part.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    public class Login : LcdMenuGadget
    {
        /// <summary>
        /// Element names for the gadget, its pin and its timeout.
        /// </summary>
        public new const string XML_ELEMENT_login = "login";

        public new const string XML_ELEMENT_pin = "pin";

        public new const string XML_ELEMENT_timeout = "timeout";


        /// <summary>
        /// Used both by the constructor and as ReadFrom fallbacks, so a document without pin or
        /// timeout loads Pin "0000" and Timeout 10.
        /// </summary>
        public new const string DEFAULT_Pin = "0000";

        public new const int DEFAULT_Timeout = 10;


        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// Held as a string, so leading zeros such as those in "0000" are kept.
        /// </summary>
        public string Pin
        {
            get;
            set;
        }

        public int Timeout
        {
            get;
            set;
        }


        public Login()
        {
            Pin = DEFAULT_Pin;
            Timeout = DEFAULT_Timeout;
        }

        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_login;
            }
        }

        /// <summary>
        /// Text falls back to null, unlike Pin and Timeout, which fall back to their defaults.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            Text = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, null);
            Pin = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_pin, DEFAULT_Pin);
            Timeout = reader.ReadValueAsElement<int>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_timeout, DEFAULT_Timeout);
        }

        /// <summary>
        /// Timeout is an int and always written; Pin is written only when non-null, and a null Pin
        /// reads back as "0000".
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            if (Text != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, Text);
            }

            if (Pin != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_pin, Pin);
            }

            writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_timeout, Timeout);

            base.WriteTo(writer);
        }
    }
}
