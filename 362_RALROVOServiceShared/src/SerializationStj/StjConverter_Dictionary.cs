using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.Service.Shared.SerializationStj
{
    #region Converter Implementation

    /// <summary>
    /// Converts string-keyed maps of T; keys are written as JSON property names, and each value
    /// goes through the object routines.
    /// </summary>
    public class StjConverter_Dictionary<T> : JsonConverter<Dictionary<string, T>>
         where T : IStjSerializable, new() {


        // Here you write things to the json stream - make sure things are well balanced
        // or you'll get exceptions.
        public override void Write(Utf8JsonWriter writer,
                                   Dictionary<string, T> value,
                                   JsonSerializerOptions options) {

            var wc = new StjWriteContext(null) { Options = options };

            // An empty name writes the map as a bare value; the serializer has already emitted the
            // property name.
            wc.WriteDictionaryOfObjects(writer, string.Empty, value);
        }
        // Here you read things of the json stream in pairs "property name/value".
        // You are expected to already have an instance assigned, unless you 
        // you may create a new instance. Create where needed for nested objects

        public override Dictionary<string, T> Read(
                                  ref Utf8JsonReader reader,
                                  System.Type type,
                                  JsonSerializerOptions options) {

            var rc = new StjReadContext(options);
            // The result is returned unwrapped, unlike the list converter.
            return rc.DeserializeDictionaryOfObjects<T>(ref reader);
        }
    }


    #endregion
}
