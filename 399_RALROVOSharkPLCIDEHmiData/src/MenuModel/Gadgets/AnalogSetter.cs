/*
 * An LCD menu gadget that holds a text, a string format, a variable reference and a numeric range
 * made of Min, Max and Step. The reference types are optional and written only when set. The three
 * doubles are written unconditionally and read with a fallback of 0. ReadFrom runs the base first;
 * WriteTo runs it last.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    public class AnalogSetter : LcdMenuGadget
    {
        /// <summary>
        /// These element names are private, so only this class can use them.
        /// </summary>
        private const string XML_ELEMENT_analogSetter = "analogSetter";

        private const string XML_ELEMENT_min = "min";

        private const string XML_ELEMENT_max = "max";

        private const string XML_ELEMENT_step = "step";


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


        /// <summary>
        /// Step, Max and Min are stored as given; nothing in this class relates them to each other
        /// or to the variable.
        /// </summary>
        public double Step
        {
            get;
            set;
        }


        public double Max
        {
            get;
            set;
        }


        public double Min
        {
            get;
            set;
        }


        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_analogSetter;
            }
        }


        /// <summary>
        /// Reads the base, then text and format, then the variable, then the range. A missing min,
        /// max or step element gives 0, so a document with only max = 100 loads as Min 0, Max 100,
        /// Step 0.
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


            // Setup
            Min = reader.ReadValueAsElement<double>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_min, 0d);
            Max = reader.ReadValueAsElement<double>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_max, 0d);
            Step = reader.ReadValueAsElement<double>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_step, 0d);
        }

        /// <summary>
        /// Text, StringFormat and VariableReference are skipped when null, but the three doubles
        /// are always written. Every saved setter therefore carries explicit min, max and step
        /// elements, even when they are 0.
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


            // Setup
            writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_min, Min);
            writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_max, Max);
            writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_step, Step);

            // The base part follows the range elements.
            base.WriteTo(writer);
        }
    }
}
