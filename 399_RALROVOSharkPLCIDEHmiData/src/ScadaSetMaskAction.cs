/*
 * A mask action that also keeps a property name, stored in the apName attribute alongside
 * everything SetMaskAction serializes.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("160D6C3D-D045-4E01-A06D-1C0FE2A317C5")]
    public class ScadaSetMaskAction : SetMaskAction
    {
        public new const string XML_ELEMENT_scadaSetMaskAction = "scadaSetMaskAction";

        public const string XML_ELEMENT_apName = "apName";

        public String ActionPropertyName { get; set; }

        public override string DefaultName => XML_ELEMENT_scadaSetMaskAction;

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Read after the base attributes, with null as the default.
            ActionPropertyName = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ELEMENT_apName, defaultValue: (String)null);
        }

        public override void WriteTo(IWriter writer)
        {
            // Here apName is written before the base attributes, while ReadFrom reads it after
            // them.
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ELEMENT_apName, ActionPropertyName);
            base.WriteTo(writer);
        }
    }
}
