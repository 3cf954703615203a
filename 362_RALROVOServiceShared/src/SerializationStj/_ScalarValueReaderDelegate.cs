using System.Text.Json;

namespace RALROVO.Service.Shared.SerializationStj
{
    /// <summary>
    /// Delegate is used for <see cref="IStjSerializable"/> for deserialization with System.Text.Json
    /// </summary>
    public delegate T ScalarValueReaderDelegate<T>(ref Utf8JsonReader reader, StjReadContext context);
}
