/*
 * Float variant of the Tpg set-value action. It stores its min, max and step as three named state
 * definitions and adds a stringFormat attribute. The Min, Max and Step properties read and write
 * StateDefinitions by position, so they always match the serialized state list. The constructor
 * fills in those three entries and the format. ReadFrom keeps them when the stateDefinitions list
 * comes back null and replaces them otherwise.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    // Created dedicated classes for deriving from a generic type, due to serialization issues.

    [SerializationGuid("6575A617-2283-46EA-AD4C-1AD73D6D0D28")]
    public class TpgRealSetValueAction : TpgSetValueActionBase<TpgStateDefinition<float>>
    {
        public const string XML_ELEMENT_tpgRealSetValueAction = "tpgRealSetValueAction";
        public const string XML_ELEMENT_tpgRealStateDefinition = "tpgRealStateDefinition";

        public const string XML_ATTRIBUTE_stringFormat = "stringFormat";

        public const string DEFAULT_StringFormat = "%3.0f";

        /// <summary>
        /// Indexes 0, 1 and 2 hold min, max and step, in the order set up by
        /// InitializeDefaultValues. If the array read from XML has fewer than three entries, these
        /// accessors throw.
        /// </summary>
        public float Min
        {
            get { return StateDefinitions[0].Value; }
            set { StateDefinitions[0].Value = value; }
        }
        public float Max
        {
            get { return StateDefinitions[1].Value; }
            set { StateDefinitions[1].Value = value; }
        }
        public float Step
        {
            get { return StateDefinitions[2].Value; }
            set { StateDefinitions[2].Value = value; }
        }

        private string m_StringFormat;
        public string StringFormat
        {
            get { return m_StringFormat; }
            set { m_StringFormat = value; }
        }

        public TpgRealSetValueAction()
        {
            InitializeDefaultValues();
        }

        public override string DefaultName => XML_ELEMENT_tpgRealSetValueAction;
        public override string ElementKeyName => XML_ELEMENT_tpgRealStateDefinition;

        private void InitializeDefaultValues()
        {
            // Defaults: min 0, max 100, step 0.1, each colored "FF000000".
            StateDefinitions = new TpgStateDefinition<float>[]
            {
                new TpgStateDefinition<float>() { Name = "min", Value = 0, Color = "FF000000" },
                new TpgStateDefinition<float>() { Name = "max", Value = 100, Color = "FF000000" },
                new TpgStateDefinition<float>() { Name = "step", Value = 0.1f, Color = "FF000000" }
            };

            StringFormat = DEFAULT_StringFormat;
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Falls back to "%3.0f" when the attribute is missing.
            StringFormat = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_stringFormat, DEFAULT_StringFormat);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_stringFormat, StringFormat);
        }
    }
}
