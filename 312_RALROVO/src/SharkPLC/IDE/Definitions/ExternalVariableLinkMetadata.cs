/*
 * Holds a string key paired with a serializable value so the pair can be saved and restored as one
 * item. The generic base reads and writes the value as an abstract object and the key as an
 * attribute, both under the same namespace. It reports its type identity from the serialization
 * GUID attribute on the runtime subclass. The StateMappings subclass fixes the value type and
 * carries its own GUID, so a saved item can be mapped back to that concrete class.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    [SerializationGuid("B9D69DFC-0349-4972-8001-40DF7E657531")]
    public class ExternalVariableLinkMetadata_StateMappings : ExternalVariableLinkMetadata<StateMappings>
    {
        public ExternalVariableLinkMetadata_StateMappings(string key, StateMappings value)
            : base(key, value) { }
        /// <summary>
        /// The parameterless constructor leaves key and value null until ReadFrom fills them.
        /// </summary>
        public ExternalVariableLinkMetadata_StateMappings() { }
    }

    [SerializationGuid("D29E4536-8858-491F-A253-13DBF9D88DED")]
    public abstract class ExternalVariableLinkMetadata<T> : IExternalVariableLinkMetadata
        where T : class, IRalrovoSerializable
    {
        public string Key => m_Key;

        public T Value => m_Value;

        /// <summary>
        /// Uses the runtime subclass name, so an instance of the StateMappings subclass reports
        /// "ExternalVariableLinkMetadata_StateMappings".
        /// </summary>
        public string DefaultName => GetType().Name;

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public ExternalVariableLinkMetadata(string key, T value) { m_Key = key; m_Value = value; }
        public ExternalVariableLinkMetadata() { }

        public void ReadFrom(IReader reader)
        {
            // The "as T" cast leaves the value null if the stored object is not a T, rather than
            // throwing.
            m_Value = reader.ReadAbstractObject("http://dev.jalmedor.eu/shark-ide-2", "Value") as T;
            m_Key = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "Key");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteAbstractObject("http://dev.jalmedor.eu/shark-ide-2", "Value", m_Value);
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "Key", m_Key);
        }

        private string m_Key;

        private T m_Value;
    }
}
