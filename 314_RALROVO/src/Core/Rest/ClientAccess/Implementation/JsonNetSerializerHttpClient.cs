/*
 * Implements the request call with Json.NET, using the serializer settings supplied at
 * construction for both directions. The request is written as UTF-8 JSON without a byte-order
 * mark, and the reply is parsed into the response envelope.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Core.Rest.RemoteData;


namespace RALROVO.Core.Rest.ClientAccess.Implementation
{
  using Newtonsoft.Json;


  public class JsonNetSerializerHttpClient
    : HttpClientBase
  {
    /// <summary>
    /// Stored as given and applied through JsonSerializer.Create on every call, so one instance
    /// always uses the same settings.
    /// </summary>
    private JsonSerializerSettings _Settings;



    public JsonNetSerializerHttpClient (Uri baseUri, JsonSerializerSettings settings)
      : base (baseUri)
    {
      _Settings = settings;
    }



    public override Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath)
    {
      return ExecuteRequestAsync<TResp>(
        stream =>
        {
          // leaveOpen is true, so disposing the writers flushes into the buffer without closing
          // it, because the base helper still clears and refills it with the response.
          using (var sw = new StreamWriter (stream, UTF8NoBOMEncoding, 1024, true))
          using (var jw = new JsonTextWriter (sw))
            JsonSerializer.Create (_Settings).Serialize (jw, request);
        },
        "application/json",
        relativePath,
        stream =>
        {
          var serializer = JsonSerializer.Create (_Settings);
          // UTF-8 is the default, but a byte-order mark in the reply overrides it; the stream is
          // left open for the base helper to dispose.
          using (var sr = new StreamReader (stream, Encoding.UTF8, true, 1024, true))
          using (JsonReader reader = new JsonTextReader (sr))
            return serializer.Deserialize<GlobalResponse<TResp>> (reader);
        }
      );
    }
  }
}
