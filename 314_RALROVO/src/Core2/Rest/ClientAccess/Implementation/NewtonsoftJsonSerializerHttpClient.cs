/*
 * Implements the V3 request call by delegating both directions to NewtonsoftHelper: it writes the
 * request into the base helper's buffer, the body is posted as application/json, and the reply
 * stream is read back as the response envelope.
 */
using System;
using System.Threading.Tasks;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Utils;



namespace RALROVO.Core2.Rest.ClientAccess.Implementation
{
  public class NewtonsoftJsonSerializerHttpClient
    : HttpClientBaseV3
  {
    public NewtonsoftJsonSerializerHttpClient (Uri baseUri)
      : base (baseUri)
    { }



    public override Task<ResponseV3<TResp>> ExecuteRequestAsync<TResp, TReq>(RequestV3<TReq> request, string relativePath)
    {
      return ExecuteRequestAsync<TResp>(
        stream => { NewtonsoftHelper.SerializeToStream (request, stream); },
        "application/json",
        relativePath,
        stream => { return NewtonsoftHelper.DeserializeFromStream<ResponseV3<TResp>> (stream); }
      );
    }
  }
}
