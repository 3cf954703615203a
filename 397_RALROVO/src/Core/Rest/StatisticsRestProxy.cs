/*
 * Holds per-request statistics data: a concurrent request count and optional request and response
 * lengths.
 */
using RALROVO.StatServer.Shared;

namespace RALROVO.Core.Rest
{
    public class RequestScope_StartInfo
    {
        public int ConcurrentRequests;
    }

    public class RequestScope_Rating
    {
        public long? RequestLength;
        public long? ResponseLength;
    }
}
