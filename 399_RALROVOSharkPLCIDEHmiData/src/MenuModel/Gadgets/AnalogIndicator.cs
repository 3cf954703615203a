/*
 * An LCD menu gadget carrying a text, a string format and one variable reference, all optional.
 * ReadFrom calls the base first and then takes each property from an esglcd element, falling back
 * to null. WriteTo writes the non-null ones and lets the base write last.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    public class AnalogIndicator : LcdMenuGadget
    {
        /// <summary>
        /// Returned by DefaultName.
        /// </summary>
        public new const string XML_ELEMENT_analogIndicator = "analogIndicator";


        public string Text
        {
            get;
            set;
        }


        public string StringFormat
        {
            get;
            set;
        }


        public Uri VariableReference
        {
            get;
            set;
        }


        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_analogIndicator;
            }
        }


        /// <summary>
        /// Overwrites all three properties, so a missing element resets a previously set value to
        /// null.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            // First base class
            base.ReadFrom(reader);


            // Text(s)
            Text = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, null);

            StringFormat = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_stringFormat, null);


            // Variable
            VariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_variable, null);
        }

        /// <summary>
        /// Null properties produce no element; since ReadFrom falls back to null for each, a null
        /// value reads back as null and the round trip is stable.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            // Text(s)
            if (Text != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, Text);
            }

            if (StringFormat != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_stringFormat, StringFormat);
            }


            // Variable
            if (VariableReference != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_variable, VariableReference);
            }

            // The base part is written last, after the text, format and variable elements.
            base.WriteTo(writer);
        }
    }
}
