/*
 * Extends the value evaluator with the name of a target property; DefaultName is not overridden,
 * so it keeps the inherited valueEvaluator element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class PropertyValueEvaluatorBase : ValueEvaluatorBase
    {
        private const string XML_ATTRIBUTE_targetPropertyName = "targetPropertyName";

        public string TargetPropertyName { get; set; }


        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            TargetPropertyName = reader.ReadValueAsAttribute<string>(NsHmi.NamespaceName, XML_ATTRIBUTE_targetPropertyName);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // A null name is omitted on write, so an unset target leaves no attribute behind.
            if (TargetPropertyName != null)
            {
                writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_targetPropertyName, TargetPropertyName);
            }
        }
    }
}
