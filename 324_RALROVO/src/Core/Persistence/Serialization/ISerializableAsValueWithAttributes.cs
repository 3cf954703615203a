namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// All classes which can be serialized that have to be entirely stored as value in serialization file implement this interface. 
    /// </summary>
    public interface ISerializableAsValueWithAttributes : IRalrovoSerializable
    {
        /// <summary>
        /// Set before writing or reading to tell the object whether its content is stored entirely
        /// as a value.
        /// </summary>
        bool SerializingAsValue { set; } 
    }
}
