using System.Text.Json;

namespace RALROVO.Core.Persistence.Json.Stj
{
    #region 1. Naming Policy

    //
    // We replicate the well-known Newtonsoft.Json behavior: it does NOT convert class member name (i.e. JSON field name)
    // because we want to keep the same casing as in the C# class member.
    // This way, auto-serialized JSON file content always  contains PascalCase field names.
    //

    public class JsonPascalCaseNamingPolicy : JsonNamingPolicy
    {
        /// <summary>
        /// Returns the member name unchanged, so "MaxCount" stays "MaxCount" in JSON. A null or
        /// empty name comes back as is.
        /// </summary>
        public override string ConvertName(string name)
        {
            return name;
        }
    }

    #endregion 1. Naming Policy


    #region 2. Custom written Serializer class

    /// <summary>
    /// Thin wrapper that holds one options instance so a batch of calls reuses it; every overload
    /// passes the same Options to System.Text.Json.
    /// </summary>
    public class SystemTextJsonSerializer
    {
        internal JsonSerializerOptions Options;

        public SystemTextJsonSerializer(JsonSerializerOptions options)
        {
            Options = options;
        }


        public string Serialize<T>(T testData)
        {
            return JsonSerializer.Serialize(testData, Options);
        }

        public void Serialize<T>(Utf8JsonWriter jsonWriter, T data)
        {
            JsonSerializer.Serialize(jsonWriter, data, Options);
        }

        public T Deserialize<T>(string serialized)
        {
            return JsonSerializer.Deserialize<T>(serialized, Options);
        }

        /// <summary>
        /// The reader is passed by ref so it advances past the value it consumed, and the caller
        /// continues reading from there.
        /// </summary>
        public T Deserialize<T>(ref Utf8JsonReader serialized)
        {
            return JsonSerializer.Deserialize<T>(ref serialized, Options);
        }
    }

    #endregion 2. Custom written Serializer class
}
