using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    /// <summary>
    /// An LCD menu gadget with five variable references, a text, a string format and optional
    /// value-to-state mappings. ReadFrom lets the base read first, then loads the texts, the
    /// references and the mappings, each falling back to null, with an empty mapping list stored as
    /// null. WriteTo writes the same items in the same order, skipping null values and empty
    /// mappings, and writes the base part last.
    /// </summary>
    public class TpgEnum : LcdMenuGadget
    {
        /// <summary>
        /// Returned by DefaultName.
        /// </summary>
        public new const string XML_ELEMENT_tpgEnum = "tpgEnum";

        /// <summary>
        /// Element names for the four extra references; the first reference uses the variable
        /// element name not declared in this class.
        /// </summary>
        public new const string XML_ELEMENT_valueVariable = "valueVariable";

        public new const string XML_ELEMENT_exceptionsVariable = "exceptionsVariable";

        public new const string XML_ELEMENT_outputVariable = "outputVariable";

        public new const string XML_ELEMENT_defaultVariable = "defaultVariable";


        /// <summary>
        /// Read from and written to the variable element.
        /// </summary>
        public Uri VariableReference
        {
            get;
            set;
        }

        public Uri ValueVariableReference
        {
            get;
            set;
        }

        public Uri ExceptionsVariableReference
        {
            get;
            set;
        }

        public Uri OutputVariableReference
        {
            get;
            set;
        }

        public Uri DefaultVariableReference
        {
            get;
            set;
        }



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


        /// <summary>
        /// Null or, after ReadFrom, built from at least one mapping.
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
                return XML_ELEMENT_tpgEnum;
            }
        }

        /// <summary>
        /// Overwrites every property after the base has read; each missing reference gives null,
        /// and a missing or empty mapping list gives null.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            Text = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, null);
            StringFormat = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_stringFormat, null);

            VariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_variable, null);
            ValueVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_valueVariable, null);
            ExceptionsVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_exceptionsVariable, null);
            OutputVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_outputVariable, null);
            DefaultVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_defaultVariable, null);


            // OfType drops null entries and non-mapping objects before the emptiness test.
            IEnumerable<ValueStateMapping> valueStateMappings = reader.ReadListOfObjects<ValueStateMapping>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_valueStateMappings).OfType<ValueStateMapping>();
            // Storing null for an empty list keeps "no mappings" a single state.
            if (valueStateMappings.Any())
            {
                ValueStateMappings = new ValueStateMappings(valueStateMappings);
            }
            else
            {
                ValueStateMappings = null;
            }

        }


        /// <summary>
        /// Null references are skipped one by one, so any subset of the five may appear. The order
        /// of this class's elements matches ReadFrom; only the base part moves from first to last.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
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

            if (ValueVariableReference != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_valueVariable, ValueVariableReference);
            }

            if (ExceptionsVariableReference != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_exceptionsVariable, ExceptionsVariableReference);
            }

            if (OutputVariableReference != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_outputVariable, OutputVariableReference);
            }

            if (DefaultVariableReference != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_defaultVariable, DefaultVariableReference);
            }


            // Value state mappings
            if ((ValueStateMappings != null) && (ValueStateMappings.Count > 0))
            {
                writer.WriteListOfObjects(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_valueStateMappings, ValueStateMappings);
            }

            base.WriteTo(writer);
        }
    }
}
