/*
 * Implements the request call with DataContractJsonSerializer. It writes GlobalRequest<TReq> as
 * application/json into the base helper's stream and reads GlobalResponse<TResp> back from the
 * reply, creating new serializers for each call.
 */
using RALROVO.Core.Rest.RemoteData;
using System;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace RALROVO.Core.Rest.ClientAccess.Implementation {
    public class DataContractJsonSerializerHttpClient : HttpClientBase {
        public DataContractJsonSerializerHttpClient(Uri baseUri) : base(baseUri) { }

        public override Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath) {
            return ExecuteRequestAsync(
                stream => {
                    var serializer1 = new DataContractJsonSerializer(typeof(GlobalRequest<TReq>));
                    serializer1.WriteObject(stream, request);
                },
                "application/json",
                relativePath,
                stream => {
                    var serializer = new DataContractJsonSerializer(typeof(GlobalResponse<TResp>));
                    // The "as" cast gives null instead of throwing when the deserialized object is
                    // not a GlobalResponse<TResp>.
                    return serializer.ReadObject(stream) as GlobalResponse<TResp>;
                }
            );
        }

    }
}
