/*
 * Tpg action over float states that models a numeric range. The constructor seeds three state
 * definitions named min, max and step, and the Min, Max and Step properties read and write their
 * values by position. It also persists a StringFormat attribute after the inherited
 * state-definition list, defaulting to "%3.0f".
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("6575A617-2283-46EA-AD4C-1AD73D6D0D28")]
    public class TpgRealSetValueAction : TpgSetValueActionBase<TpgStateDefinition<float>>
    {
        public const string XML_ELEMENT_tpgRealSetValueAction = "tpgRealSetValueAction";
        public const string XML_ELEMENT_tpgRealStateDefinition = "tpgRealStateDefinition";
        public const string XML_ATTRIBUTE_stringFormat = "stringFormat";

        public const string DEFAULT_StringFormat = "%3.0f";

        private string m_StringFormat = null;

        private void InitializeDefaultValues()
        {
            // The defaults run from 0 to 100 in steps of 0.1, each with color "FF000000".
            this.StateDefinitions = new[] {
                new TpgStateDefinition<float>() { Name = "min", Value = 0, Color = "FF000000" },
                new TpgStateDefinition<float>() { Name = "max", Value = 100, Color = "FF000000" },
                new TpgStateDefinition<float>() { Name = "step", Value = 0.1f, Color = "FF000000" }
            };
            this.StringFormat = TpgRealSetValueAction.DEFAULT_StringFormat;
        }

        public TpgRealSetValueAction()
        {
            this.InitializeDefaultValues();
        }

        /// <summary>
        /// Min, Max and Step use indexes 0, 1 and 2 and ignore the Name fields, so they rely on
        /// StateDefinitions holding at least three entries in that order. A file whose
        /// stateDefinitions list has fewer entries replaces the array in ReadFrom, and these
        /// accessors then throw IndexOutOfRangeException.
        /// </summary>
        public float Min { 
            get => this.StateDefinitions[0].Value;
            set => this.StateDefinitions[0].Value = value;
        }
        public float Max { 
            get => this.StateDefinitions[1].Value;
            set => this.StateDefinitions[1].Value = value;
        }
        public float Step { 
            get => this.StateDefinitions[2].Value;
            set => this.StateDefinitions[2].Value = value;
        }

        public string StringFormat
        {
            get => m_StringFormat;
            set => m_StringFormat = value;
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // A missing stringFormat attribute falls back to the default. If the stateDefinitions
            // list is missing, base.ReadFrom keeps the three seeded entries.
            this.StringFormat = reader.ReadValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                TpgRealSetValueAction.XML_ATTRIBUTE_stringFormat,
                TpgRealSetValueAction.DEFAULT_StringFormat);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                TpgRealSetValueAction.XML_ATTRIBUTE_stringFormat,
                this.StringFormat);
        }

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_tpgRealSetValueAction;

        public override string ElementKeyName => XML_ELEMENT_tpgRealStateDefinition;

        #endregion IRalrovoSerializable Members
    }
}
