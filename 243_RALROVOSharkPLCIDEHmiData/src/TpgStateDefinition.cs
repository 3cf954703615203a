/*
 * Generic state definition that adds a typed value to the inherited name and color, writes it as a
 * value attribute after them, and exposes it boxed through UncastedValue.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("C4293A4B-6362-45F6-83F8-D98A31029F50")]
    public class
        TpgStateDefinition<T>
        : TpgStateDefinitionBase
    {
        public const string XML_ATTRIBUTE_value = "value";

        public T Value { get; set; }

        public override object UncastedValue => Value;


        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute<T>(
                HmiNamespace.NAMESPACE,
                TpgStateDefinition<T>.XML_ATTRIBUTE_value,
                Value);
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // A missing value attribute yields default(T): 0 for float or short, false for bool,
            // and null for string.
            Value = reader.ReadValueAsAttribute<T>(
                HmiNamespace.NAMESPACE,
                TpgStateDefinition<T>.XML_ATTRIBUTE_value,
                default(T));
        }
    }
}
