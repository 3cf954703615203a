/*
 * Typed state definition that adds a value attribute to the base's name and color. It also exposes
 * the value boxed through UncastedValue for code that does not know T.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("C4293A4B-6362-45F6-83F8-D98A31029F50")]
    public class TpgStateDefinition<T> : TpgStateDefinitionBase
    {
        public const string XML_ATTRIBUTE_value = "value";

        public T Value { get; set; }

        public override object UncastedValue => Value;

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_value, Value);
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // A missing value reads as default(T), for example 0 for float.
            Value = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_value, default(T));
        }
    }
}
