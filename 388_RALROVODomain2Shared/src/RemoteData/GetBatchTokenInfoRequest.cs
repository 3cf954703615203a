/*
 * Batch request carrying one single-token request for each token looked up, with a constructor
 * that copies another request.
 */
namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetBatchTokenInfoRequest : RequestMessageBase
    {
        /// <summary>
        /// Jednotlive requesty pro jednotlive zjistovane tokeny
        /// </summary>
        public GetTokenInfoRequest[] GetTokenInfoRequests { set; get; }

        public GetBatchTokenInfoRequest() : base()
        {

        }

        public GetBatchTokenInfoRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            // Only a batch source has inner requests to copy; for any other request type the array
            // stays null. Each element becomes a new GetTokenInfoRequest built from the source
            // element.
            if (otherReq is GetBatchTokenInfoRequest otherBatchRequest)
            {
                GetTokenInfoRequests = new GetTokenInfoRequest[otherBatchRequest.GetTokenInfoRequests.Length];
                for (int i = 0; i < otherBatchRequest.GetTokenInfoRequests.Length; i++)
                {
                    GetTokenInfoRequests[i] = new GetTokenInfoRequest(otherBatchRequest.GetTokenInfoRequests[i]);
                }
            }
        }
    }
}
