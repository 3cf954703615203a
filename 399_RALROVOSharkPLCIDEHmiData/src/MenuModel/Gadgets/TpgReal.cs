using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    /// <summary>
    /// An LCD menu gadget with five variable references, a text, a string format and a numeric
    /// range of Min, Max and Step. ReadFrom lets the base read first, loads format and text, then
    /// the references with a null fallback, then the range with a fallback of 0. WriteTo writes
    /// text, format and non-null references, always writes the three doubles, and ends with the
    /// base part.
    /// </summary>
    public class TpgReal : LcdMenuGadget
    {
        /// <summary>
        /// Returned by DefaultName.
        /// </summary>
        public new const string XML_ELEMENT_tpgReal = "tpgReal";

        /// <summary>
        /// Element names for the four extra references; the first reference uses the variable
        /// element name not declared in this class.
        /// </summary>
        public new const string XML_ELEMENT_valueVariable = "valueVariable";

        public new const string XML_ELEMENT_exceptionsVariable = "exceptionsVariable";

        public new const string XML_ELEMENT_outputVariable = "outputVariable";

        public new const string XML_ELEMENT_defaultVariable = "defaultVariable";

        /// <summary>
        /// Range element names, public here, with the same values as the private ones of the analog
        /// setter.
        /// </summary>
        public new const string XML_ELEMENT_min = "min";

        public new const string XML_ELEMENT_max = "max";

        public new const string XML_ELEMENT_step = "step";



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
        /// Min, Max and Step are stored as given, with no check between them.
        /// </summary>
        public double Min
        {
            get;
            set;
        }

        public double Max
        {
            get;
            set;
        }

        public double Step
        {
            get;
            set;
        }


        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_tpgReal;
            }
        }

        /// <summary>
        /// After the base, every property of this class is reassigned, so values set before the
        /// call are replaced even when their element is missing.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);


            // StringFormat is read before Text here, while WriteTo writes text first.
            StringFormat = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_stringFormat, null);
            Text = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, null);

            VariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_variable, null);
            ValueVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_valueVariable, null);
            ExceptionsVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_exceptionsVariable, null);
            OutputVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_outputVariable, null);
            DefaultVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_defaultVariable, null);



            // Each missing range element gives 0; a document with min = 5 and no max therefore
            // loads Min 5 and Max 0, so Max ends up below Min.
            Min = reader.ReadValueAsElement<double>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_min, 0d);
            Max = reader.ReadValueAsElement<double>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_max, 0d);
            Step = reader.ReadValueAsElement<double>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_step, 0d);
        }

        /// <summary>
        /// Reference types are written only when non-null; the three doubles are always written, so
        /// a saved gadget always carries min, max and step elements.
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


            // Setup
            writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_min, Min);
            writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_max, Max);
            writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_step, Step);

            // The base part is written after all of this gadget's own elements.
            base.WriteTo(writer);
        }
    }
}
