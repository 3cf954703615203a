/*
 * Encodes requests and decodes responses as JSON with Json.NET. The settings given to the
 * constructor are applied in both directions, and both steps plug into the base class's POST
 * routine.
 */
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Core.Rest.RemoteData;
using Newtonsoft.Json;

namespace RALROVO.Core.Rest.ClientAccess.Implementation
{
    public class JsonNetSerializerHttpClient : HttpClientBase
    {
        /// <summary>
        /// Used to create a fresh JsonSerializer for every request and for every response.
        /// </summary>
        private JsonSerializerSettings m_Settings;

        public JsonNetSerializerHttpClient(System.Uri baseUri, JsonSerializerSettings settings) : base(baseUri)
        {
            m_Settings = settings;
        }

        public override Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath)
        {
            return base.ExecuteRequestAsync<TResp>(
                stream =>
                {
                    // leaveOpen keeps the memory stream usable, because the base class still needs
                    // to call ToArray on it. Leaving the using blocks disposes the writers, which
                    // flushes the buffered text into the stream before the base reads it. The body
                    // is written without a byte order mark.
                    using (var textWriter = new StreamWriter(stream, UTF8NoBOMEncoding, 1024, leaveOpen: true))
                    using (var jsonWriter = new JsonTextWriter(textWriter))
                    {
                        var serializer = JsonSerializer.Create(m_Settings);

                        serializer.Serialize(jsonWriter, request);
                    }
                },                
                "application/json",
                relativePath,
                stream =>
                {
                    var serializer = JsonSerializer.Create(m_Settings);

                    // UTF-8 is assumed unless a byte order mark says otherwise. leaveOpen leaves
                    // the stream to be disposed by the base class.
                    using (var textReader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, 1024, leaveOpen: true))
                    using (var jsonReader = new JsonTextReader(textReader))
                    { 
                        return serializer.Deserialize<GlobalResponse<TResp>>(jsonReader);
                    }
                });
        }
    }
}
