using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Describes a linear transformation of the input value, defined by an input range, a slope and an offset.
    /// </summary>
    [SerializationGuid("055FBC5C-EAB6-4CF4-A1F3-A7F436D0E6CE")]
    public class LinearTransform : TransformBase
    {
        private const string XML_ELEMENT_linearTransform = "linearTransform";
        private const string XML_ATTRIBUTE_min = "min";
        private const string XML_ATTRIBUTE_max = "max";
        private const string XML_ATTRIBUTE_k = "k";
        private const string XML_ATTRIBUTE_q = "q";

        /// <summary>
        /// Gets or sets the minimum value of the input value.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// Gets or sets the maximum value of the input value.
        /// </summary>
        public double Max { get; set; }

        /// <summary>
        /// Gets or sets the slope (gradient) of the transformation function
        /// </summary>
        public double K { get; set; }

        /// <summary>
        /// Gets or sets the y-intercept of the transformation function (e.g. a constant linear offset)
        /// </summary>
        public double Q { get; set; }

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_linearTransform;

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // These defaults apply only when an attribute is missing. They give an input range of
            // 0 to 100 with K = 1 and Q = 0, which is the identity mapping, for example an input
            // of 42 gives 42.
            Min = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_min, 0.0D);
            // The default Max of 100 differs from the 0 that a missing attribute would give for
            // the other doubles, so a file lacking max still loads with a non-empty range.
            Max = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_max, 100.0);
            // K defaults to 1 rather than 0. A zero slope would map every input to Q, for example
            // 0 × 42 + 0 = 0.
            K = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_k, 1.0);
            Q = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_q, 0.0);
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // All four values are always written, so a saved transform never relies on the read
            // defaults.
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_min, Min);
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_max, Max);
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_k, K);
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_q, Q);
        }
    }
}
