/*
 * An LCD menu gadget holding a text, a string format, a variable reference and an optional set of
 * value-to-state mappings. ReadFrom runs the base first and then loads each property, turning an
 * empty mapping list into null. WriteTo treats null and empty mappings alike and writes no list
 * for either. The base is written last.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    public class DigitalIndicator : LcdMenuGadget
    {
        /// <summary>
        /// Returned by DefaultName.
        /// </summary>
        private const string XML_ELEMENT_digitalIndicator = "digitalIndicator";
        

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
        /// Either null or, after ReadFrom, built from at least one mapping; a caller may still
        /// assign an empty collection.
        /// </summary>
        public ValueStateMappings ValueStateMappings
        {
            get;
            set;
        }


        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_digitalIndicator;
            }
        }


        /// <summary>
        /// Overwrites every property after the base has read, so missing elements clear earlier
        /// values to null.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            // First base class
            base.ReadFrom(reader);


            // Text(s)
            Text = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, null);

            StringFormat = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_stringFormat, null);


            // OfType keeps only ValueStateMapping instances and also drops null entries from what
            // the reader returns.
            IEnumerable<ValueStateMapping> valueStateMappings = reader.ReadListOfObjects<ValueStateMapping>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_valueStateMappings).OfType<ValueStateMapping>();

            // An empty list becomes null rather than an empty collection.
            if (valueStateMappings.Any())
            {
                ValueStateMappings = new ValueStateMappings(valueStateMappings);
            }
            else
            {
                ValueStateMappings = null;
            }


            // Variable
            VariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_variable, null);
        }

        /// <summary>
        /// Writes text, format, mappings and variable in the same order ReadFrom reads them, then
        /// the base.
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


            // Value state mappings
            if ((ValueStateMappings != null) && (ValueStateMappings.Count > 0))
            {
                writer.WriteListOfObjects(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_valueStateMappings, ValueStateMappings);
            }


            // Variable
            if (VariableReference != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_variable, VariableReference);
            }

            base.WriteTo(writer);
        }
    }
}
