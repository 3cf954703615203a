/*
 * Reads a sequence response, whose data object maps each request id to that request's raw response
 * JSON. SequenceResponseReader deserializes the whole stream into a result plus
 * SequenceResponseData, and the converter fills its dictionary by copying every property value as
 * a JsonElement. The typed getters then look up one id and deserialize its raw text again. They
 * build options around a converter for a single object, a collection or a dictionary of the
 * requested type.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.IO;
using System.Threading;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.Service.Shared.Rest.V3
{
    public class SequenceResponseDataConverter : JsonConverter<SequenceResponseData>
    {
        public override SequenceResponseData Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            SequenceResponseData ret = new SequenceResponseData();
            ret.Dict = new Dictionary<string, JsonElement>();

            // Anything but an object is rejected here.
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("Expected object.");
            }

            // Moves from StartObject to the first property name, or for an empty object to
            // EndObject, which ends the loop at once.
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                string propName = reader.GetString();
                
                reader.Read();
                // The reader sits on the value's first token; deserializing leaves it on the
                // value's last token, so nested objects and arrays are consumed whole.
                JsonElement element = JsonSerializer.Deserialize<JsonElement>(ref reader, options);

                // Steps to the next property name or to the closing EndObject, where the loop
                // stops and leaves the reader where the converter contract expects.
                reader.Read();
                // A repeated property name makes Dictionary.Add throw ArgumentException.
                ret.Dict.Add(propName, element);
            }
            return ret;
        }

        public override void Write(Utf8JsonWriter writer, SequenceResponseData value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }

    public class SequenceResponseData
    {
        public Dictionary<string, JsonElement> Dict;

        /// <summary>
        /// Throws ResponseExceptionV3 when Dict is null or when the id has no entry. Otherwise it
        /// returns the element's original JSON text for a second deserialization.
        /// </summary>
        private string GetCheckedResponseJson(string reqId)
        {
            if (Dict == null)
            {
                throw new ResponseExceptionV3($"Response was not properly read!");
            }
            if (!Dict.TryGetValue(reqId, out JsonElement element))
            {
                throw new ResponseExceptionV3($"Response for request with id '{reqId}' not found!");
            }
            return element.GetRawText();
        }

        /// <summary>
        /// Whitout validation
        /// </summary>
        public ResponseV3<TRespData> GetResponseObject<TRespData>(string reqId) where TRespData : IStjSerializable, new()
        {
            string respRawJson = GetCheckedResponseJson(reqId);
            var converter = new StjConverter_Object<TRespData>();
            var options = StjSerializer.CreateJsonOptions(converter);
            return JsonSerializer.Deserialize<ResponseV3<TRespData>>(respRawJson, options);
        }

        /// <summary>
        /// Whitout validation
        /// </summary>
        public ResponseV3CollectionStj<TRespData> GetResponseCollection<TRespData>(string reqId) where TRespData : IStjSerializable, new()
        {
            string respRawJson = GetCheckedResponseJson(reqId);
            var converter = new StjConverter_Collection<TRespData>();
            var options = StjSerializer.CreateJsonOptions(converter);
            return JsonSerializer.Deserialize<ResponseV3CollectionStj<TRespData>>(respRawJson, options);
        }

        /// <summary>
        /// Whitout validation
        /// </summary>
        public ResponseV3DictionaryStj<TRespData> GetResponseDictionary<TRespData>(string reqId) where TRespData : IStjSerializable, new()
        {
            string respRawJson = GetCheckedResponseJson(reqId);
            var converter = new StjConverter_Dictionary<TRespData>();
            var options = StjSerializer.CreateJsonOptions(converter);
            return JsonSerializer.Deserialize<ResponseV3DictionaryStj<TRespData>>(respRawJson, options);
        }
    }

    public class SequenceResponse
    {
        public ResultV3 Result { get; set; }
        public SequenceResponseData Data { get; set; }
    }

    public class SequenceResponseReader
    {
        private JsonSerializerOptions m_SerializerOptions;
        private Stream m_ResponseStream;
        private CancellationToken m_CancellationToken;

        public SequenceResponseReader(Stream responseStream, JsonSerializerOptions serializationOptions, CancellationToken cancellationToken)
        {
            m_ResponseStream = responseStream;
            m_CancellationToken = cancellationToken;
            m_SerializerOptions = serializationOptions;
        }

        public async Task<ResponseV3<SequenceResponseData>> Read()
        {
            // The whole stream is read asynchronously and can be cancelled through the token given
            // to the constructor.
            SequenceResponse respSeq = await JsonSerializer.DeserializeAsync<SequenceResponse>(m_ResponseStream, m_SerializerOptions, m_CancellationToken);
            return new ResponseV3<SequenceResponseData>(respSeq.Result, respSeq.Data);
        }
    }
}
