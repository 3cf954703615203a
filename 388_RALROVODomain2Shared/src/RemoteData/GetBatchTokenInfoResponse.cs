/*
 * Batch response holding an array of single-token responses. The copy constructor leaves the array
 * null for a null source; otherwise it builds a new array of new GetTokenInfoResponse objects from
 * the source elements.
 */
using RALROVO.Domain2.Shared.Extensions;
using Newtonsoft.Json.Linq;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetBatchTokenInfoResponse : ResponseMessageBase
    {
        public GetTokenInfoResponse[] GetTokenInfoResponses { get; set; }

        public GetBatchTokenInfoResponse() : base()
        {

        }

        public GetBatchTokenInfoResponse(GetBatchTokenInfoResponse otherResp) : base(otherResp)
        {
            if (otherResp != null)
            {
                GetTokenInfoResponses = new GetTokenInfoResponse[otherResp.GetTokenInfoResponses.Length];
                for (int i = 0; i < otherResp.GetTokenInfoResponses.Length; i++)
                {
                    GetTokenInfoResponses[i] = new GetTokenInfoResponse(otherResp.GetTokenInfoResponses[i]);
                }
            }
        }

        /// <summary>
        /// Builds a single GetTokenInfoResponse from the JSON object, not a batch, using the
        /// JsonToObjectConverter extension from the Extensions namespace.
        /// </summary>
        public override ResponseMessageBase DeserializeInsideResponse(JObject insideResponse)
        {
            return insideResponse.JsonToObjectConverter<GetTokenInfoResponse>(null);
        }
    }
}
