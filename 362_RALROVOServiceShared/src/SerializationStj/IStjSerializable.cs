using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.Service.Shared.SerializationStj
{
    /// <summary>
    /// Interface for Serialization & Deserialization (System.Text.Json)
    /// </summary>
    public interface IStjSerializable
    {
        /// <summary>
        /// Name of property in json
        /// </summary>
        /// <returns>name</returns>
        string GetAlias();
        /// <summary>
        /// List of properties in serialization order
        /// </summary>
        /// <returns>map of fields to value</returns>
        ReadOnlyDictionary<string, int> GetDefinition();
        /// <summary>
        /// Deserialization
        /// </summary>
        /// <param name="reader">json reader</param>
        /// <param name="context">deserialization context</param>
        void Read(ref Utf8JsonReader reader, StjReadContext context);
        /// <summary>
        /// Serialization
        /// </summary>
        /// <param name="writer">json writer</param>
        /// <param name="context">serialization context</param>
        void Write(Utf8JsonWriter writer, StjWriteContext context);
    }
}
