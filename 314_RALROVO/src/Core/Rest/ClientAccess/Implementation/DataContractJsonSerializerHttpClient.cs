/*
 * Implements the request call with DataContractJsonSerializer: the request envelope is written as
 * JSON into the base helper's buffer, posted as application/json, and the reply is read back as
 * the response envelope.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using RALROVO.Core.Rest.RemoteData;



namespace RALROVO.Core.Rest.ClientAccess.Implementation
{
  public class DataContractJsonSerializerHttpClient
    : HttpClientBase
  {
    public DataContractJsonSerializerHttpClient (Uri baseUri)
      : base (baseUri)
    { }



    public override Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath)
    {
      // Because of the `as` cast, a deserialized object of another type yields null instead of an
      // exception.
      return ExecuteRequestAsync<TResp>(
        stream => { new DataContractJsonSerializer (typeof (GlobalRequest<TReq>)).WriteObject (stream, request); },
        "application/json",
        relativePath,
        stream => { return new DataContractJsonSerializer (typeof (GlobalResponse<TResp>)).ReadObject (stream) as GlobalResponse<TResp>; }
      );
    }
  }
}
