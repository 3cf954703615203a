using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.Service.Shared.SerializationStj
{
    #region Converter Implementation

    /// <summary>
    /// Converts any sequence of T through the shared write context, so lists follow the same rules
    /// as single objects. T needs a parameterless constructor for reading.
    /// </summary>
    public class StjConverter_Collection<T> : JsonConverter<IEnumerable<T>>
         where T : IStjSerializable, new() {


        // Here you write things to the json stream - make sure things are well balanced
        // or you'll get exceptions.
        public override void Write(Utf8JsonWriter writer,
                                   IEnumerable<T> value,
                                   JsonSerializerOptions options) {

            var wc = new StjWriteContext(null) { Options = options };

            // An empty name means the array is written as a bare value, since the serializer has
            // already written any property name.
            wc.WriteCollectionOfObjects(writer, string.Empty, value);
        }
        // Here you read things of the json stream in pairs "property name/value".
        // You are expected to already have an instance assigned, unless you 
        // you may create a new instance. Create where needed for nested objects

        public override IEnumerable<T> Read(
                                  ref Utf8JsonReader reader,
                                  System.Type type,
                                  JsonSerializerOptions options) {

            var rc = new StjReadContext(options);
            // A missing or unreadable list comes back as the default value rather than throwing,
            // so callers may receive null.
            return rc.DeserializeListOfObjects<T>(ref reader)
                     .ValueOrDefault;
        }
    }


    #endregion
}
