/*
 * An LCD menu gadget holding a single optional text, read after the base part and written before
 * it; a null text is not written and reads back as null.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    public class StaticText : LcdMenuGadget
    {
        /// <summary>
        /// Returned by DefaultName.
        /// </summary>
        public new const string XML_ELEMENT_staticText = "staticText";


        public string Text
        {
            get;
            set;
        }


        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_staticText;
            }
        }


        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            Text = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, null);
        }

        public override void WriteTo(IWriter writer)
        {
            if (Text != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, Text);
            }

            base.WriteTo(writer);
        }
    }
}
