/*
 * Encodes requests and decodes responses as JSON with DataContractJsonSerializer, plugging both
 * steps into the base class's POST routine.
 */
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.Core.Rest.ClientAccess.Implementation
{
    public class DataContractJsonSerializerHttpClient : HttpClientBase
    {
        public DataContractJsonSerializerHttpClient(System.Uri baseUri) : base(baseUri)
        {
        }

        public override Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath)
        {
            return base.ExecuteRequestAsync<TResp>(
                stream =>
                {
                    // A new serializer is built on each call for the closed type
                    // GlobalRequest<TReq>.
                    var serializer = new DataContractJsonSerializer(typeof(GlobalRequest<TReq>));

                    serializer.WriteObject(stream, request);
                },
                "application/json",
                relativePath,
                stream =>
                {
                    var serializer = new DataContractJsonSerializer(typeof(GlobalResponse<TResp>));

                    // The "as" cast yields null instead of throwing if the object read is not a
                    // GlobalResponse<TResp>.
                    return serializer.ReadObject(stream) as GlobalResponse<TResp>;
                });
        }       
    }
}
