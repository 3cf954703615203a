using System.Text.Json;
using System.Text.Json.Serialization;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.Service.Shared.SerializationStj
{
    #region Converter Implementation

    /// <summary>
    /// Converts a single T by handing reading to T's own Read method.
    /// </summary>
    public class StjConverter_Object<T> : JsonConverter<T> where T : IStjSerializable, new() {
        
        
        // Here you write things to the json stream - make sure things are well balanced
        // or you'll get exceptions.
        public override void Write(Utf8JsonWriter writer,
                                   T value,
                                   JsonSerializerOptions options) {

            var wc = new StjWriteContext(null) { Options = options };

            // An empty name writes the object as a bare value, because the serializer writes the
            // property name itself.
            wc.WriteObject(writer, string.Empty, value);
        }
        // Here you read things of the json stream in pairs "property name/value".
        // You are expected to already have an instance assigned, unless you 
        // you may create a new instance. Create where needed for nested objects

        public override T Read(
                                  ref Utf8JsonReader reader,
                                  System.Type type,
                                  JsonSerializerOptions options) {

            // A JSON null yields default(T) without building an instance, so a null property stays
            // null.
            if (reader.TokenType == JsonTokenType.Null) {
                return default(T);
            }

            var rc = new StjReadContext(options);
            
            // this means you tell it how to create a new instance
            T newInstance = new T();

            // The reader is passed by ref so it ends past this object and the serializer can
            // continue with the next token.
            newInstance.Read(ref reader, rc);

            return newInstance;
        }
    }


    #endregion
}
