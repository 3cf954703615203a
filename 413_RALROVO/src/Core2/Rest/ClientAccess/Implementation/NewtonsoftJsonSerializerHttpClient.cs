using System;
using System.Threading.Tasks;

namespace RALROVO.Core2.Rest.ClientAccess.Implementation
{
    /// <summary>
    /// Represents an implementation of HttpClientBaseV3 client class
    /// uses Newtonsoft Json serializer.
    /// </summary>
    public class NewtonsoftJsonSerializerHttpClient : HttpClientBaseV3
    {
        /// <summary>
        /// Initializes the client instance.
        /// </summary>
        /// <param name="baseUri">The base address to use for the request</param>
        public NewtonsoftJsonSerializerHttpClient(Uri baseUri)
            : base(baseUri)
        {
        }

        /// <summary>
        /// Executes a asynchronous request.
        /// </summary>
        /// <typeparam name="TResp">Response data type</typeparam>
        /// <typeparam name="TReq">Request data type</typeparam>
        /// <param name="request">RequestV3&lt;TReqDataV3&gt; that encapsulates the request parameters</param>
        /// <param name="relativePath">Relative path of the request</param>
        /// <returns>Returns an instance of ResponseV3&lt;TRespDataV3&gt;.</returns>
        public override Task<ResponseV3<TResp>> ExecuteRequestAsync<TResp, TReq>(RequestV3<TReq> request,
                                                                                string relativePath)
        {
            // The whole RequestV3 wrapper is sent as the JSON body using the default helper
            // settings.
            return ExecuteRequestAsync<TResp>(
                stream =>
                {
                    NewtonsoftHelper.SerializeToStream(request, stream);
                },
                "application/json",
                relativePath,
                stream =>
                {
                    // The helper closes the memory stream here (leaveOpen is false); the enclosing
                    // using in the base class disposes it again, which is harmless for
                    // MemoryStream.
                    return NewtonsoftHelper.DeserializeFromStream<ResponseV3<TResp>>(stream);
                });
        }
    }
}
