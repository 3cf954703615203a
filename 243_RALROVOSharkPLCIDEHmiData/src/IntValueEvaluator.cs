using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Evaluates the content of the target variable and calculates the result with the added
    /// <see cref="TransformBase"/> element. The result is stored in a property named specified in the 
    /// <see cref="PropertyValueEvaluatorBase.TargetPropertyName"/> property.
    /// </summary>
    [SerializationGuid("B1D9DAD3-AFAE-40F4-9706-FB079409150B")]
    public class IntValueEvaluator : PropertyValueEvaluatorBase
    {
        private const string XML_ELEMENT_intValueEvaluator = "intValueEvaluator";
        private const string XML_ELEMENT_transform = "transform";
        private const string XML_ATTRIBUTE_roundingMode = "roundingMode";

        /// <summary>
        /// Gets or sets the transformation to be used when evaluating the value from the input variable.
        /// </summary>
        public TransformBase Transform { get; set; }

        /// <summary>
        /// Gets or sets the rounding mode for the result value
        /// </summary>
        public RoundingMode RoundingMode { get; set; }

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_intValueEvaluator;

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // A missing roundingMode attribute falls back to Truncate, the first enum member, so
            // older files keep the rounding they had before the attribute existed.
            RoundingMode = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_roundingMode, RoundingMode.Truncate);
            // The transform is read as an abstract object, and anything that is not a
            // TransformBase becomes null through the as cast. A missing element also yields null.
            Transform = reader.ReadAbstractObjectProperty(HmiNamespaces.HMI_NS, XML_ELEMENT_transform) as TransformBase;
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // RoundingMode is always written, even when it has the default value.
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_roundingMode, RoundingMode);
            // A null Transform writes no element, which reads back as null.
            if (Transform != null) writer.WriteAbstractObjectProperty(HmiNamespaces.HMI_NS, XML_ELEMENT_transform, Transform);
        }
    }
}
