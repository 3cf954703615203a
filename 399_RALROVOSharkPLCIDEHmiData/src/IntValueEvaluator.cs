/*
 * A property value evaluator that adds a rounding mode and an optional polymorphic transform to
 * the inherited varRef and targetPropertyName attributes.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("B1D9DAD3-AFAE-40F4-9706-FB079409150B")]
    public class IntValueEvaluator : PropertyValueEvaluatorBase
    {
        private const string XML_ELEMENT_intValueEvaluator = "intValueEvaluator";

        private const string XML_ELEMENT_transform = "transform";

        private const string XML_ATTRIBUTE_roundingMode = "roundingMode";

        public TransformBase Transform { get; set; }

        public RoundingMode RoundingMode { get; set; }

        public override string DefaultName
        {
            get { return XML_ELEMENT_intValueEvaluator; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Truncate is used when the roundingMode attribute is absent, but WriteTo always
            // writes the current mode.
            RoundingMode = reader.ReadValueAsAttribute<RoundingMode>(NsHmi.NamespaceName, XML_ATTRIBUTE_roundingMode, RoundingMode.Truncate);
            // The transform is read as an abstract object and cast with as, so a stored object of
            // another type leaves Transform null instead of throwing.
            Transform = reader.ReadAbstractObjectProperty(NsHmi.NamespaceName, XML_ELEMENT_transform) as TransformBase;
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_roundingMode, RoundingMode);

            // Only a set transform is written, so null leaves no transform element.
            if (Transform != null)
            {
                writer.WriteAbstractObjectProperty(NsHmi.NamespaceName, XML_ELEMENT_transform, Transform);
            }
        }
    }
}
