/*
 * Declares an asynchronous callback and its result struct; the callback takes a request, one
 * ScadaServerAccess and the response accumulated so far, and returns that response together with
 * two integers, an offset and an item count.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Xml.XPath;
using System.Web;
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.RemoteAccess.Client;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.ServerAccess;

namespace RALROVO.SCADA.Extensions.Iis
{
    /// <summary>
    /// The constraint limits TREQ to OffsetAndCountRequest or types deriving from it.
    /// </summary>
    public delegate Task<OffsetAndCountDataRetrievalResult<TRES>> OffsetAndCountDataRetrievalAndCompletionCallback<TREQ, TRES>(TREQ request, 
                                                                                                                                ScadaServerAccess currentDistribution,
                                                                                                                                TRES completeResponse) where TREQ : OffsetAndCountRequest;

    public struct OffsetAndCountDataRetrievalResult<TRES>
    {
        public TRES CompleteResult;
        public int NextOffset;
        public int RequestItemCount;
    }
}
