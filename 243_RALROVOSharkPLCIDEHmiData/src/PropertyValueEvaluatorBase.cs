using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Base class of the value evaluators that store their result in a named target property.
    /// </summary>
    public abstract class PropertyValueEvaluatorBase : ValueEvaluatorBase
    {
        private const string XML_ATTRIBUTE_targetPropertyName = "targetPropertyName";

        /// <summary>
        /// Gets or set the name of the target property that will receive the result of this evaluator.
        /// </summary>
        public string TargetPropertyName { get; set; }

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // A missing attribute gives null, matching the skipped write below.
            TargetPropertyName = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_targetPropertyName, default(string));
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // A null name writes no attribute, so after loading it is null again. An empty string
            // is still written.
            if (TargetPropertyName != null) writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_targetPropertyName, TargetPropertyName);
        }
    }
}
