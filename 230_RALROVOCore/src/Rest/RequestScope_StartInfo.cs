/*
 * Holds one public counter, ConcurrentRequests, which starts at zero.
 */
namespace RALROVO.Core.Rest
{
    public class RequestScope_StartInfo
    {
        public int ConcurrentRequests;

        public RequestScope_StartInfo()
        {
        }
    }
}
