/*
 * Streams a sequence request as JSON. The constructor opens the root object, writes credentials
 * and options, and opens the requests array; each AddRequest appends one request object to that
 * array; Done closes the array and the object and flushes. Calls must follow that order, with Done
 * called once at the end, and until then the stream holds incomplete JSON.
 */
using System.IO;
using System.Text.Json;

namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Writes sequence request json (credentials, options, requests) to the stream.
    /// </summary>
    public class SequenceRequestBuilder
    {
        private Utf8JsonWriter m_Writer;
        private ServerCredentialsV3 m_SharedCredentials;
        private JsonSerializerOptions m_SerializationOptions;
        private SequenceRequestOptions m_Options;

        public SequenceRequestBuilder(Stream utf8ResponseStream, ServerCredentialsV3 sharedCredentials, JsonSerializerOptions serializationOptions, SequenceRequestOptions options)
        {
            m_SharedCredentials = sharedCredentials;
            m_SerializationOptions = serializationOptions;
            m_Options = options;
            m_Writer = new Utf8JsonWriter(utf8ResponseStream);

            m_Writer.WriteStartObject();
            m_Writer.WritePropertyName("credentials");
            JsonSerializer.Serialize(m_Writer, m_SharedCredentials, m_SerializationOptions);
            m_Writer.WritePropertyName("options");
            JsonSerializer.Serialize(m_Writer, m_Options, m_SerializationOptions);
            m_Writer.WritePropertyName("requests");
            m_Writer.WriteStartArray();
        }

        /// <summary>
        /// Each request's body is the serialized RequestV3 envelope, written in place with the
        /// shared serializer options.
        /// </summary>
        public void AddRequest<TReq>(string id, string relativeUri, string httpMethod, RequestV3<TReq> request)
        {
            m_Writer.WriteStartObject();
            m_Writer.WriteString("id", id);
            m_Writer.WriteString("relativeUri", relativeUri);
            m_Writer.WriteString("httpMethod", httpMethod);
            m_Writer.WritePropertyName("body");
            JsonSerializer.Serialize(m_Writer, request, m_SerializationOptions);
            m_Writer.WriteEndObject();
        }

        public void Done()
        {
            m_Writer.WriteEndArray();
            m_Writer.WriteEndObject();
            // Without this flush the buffered bytes never reach the stream.
            m_Writer.Flush();
        }
    }
}
