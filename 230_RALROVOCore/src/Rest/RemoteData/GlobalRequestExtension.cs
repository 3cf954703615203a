/*
 * Turns a CommonRequest timeout in seconds into a TimeSpan, giving null for a missing request, a
 * missing timeout or 0; for example, 2.5 gives 2.5 seconds.
 */
using System;

namespace RALROVO.Core.Rest.RemoteData
{
    public static class GlobalRequestExtension
    {
        public static TimeSpan? GetTimeoutSpan(this CommonRequest commonRequest)
        {
            return commonRequest == null || commonRequest.Timeout == null || commonRequest.Timeout == 0 ? (TimeSpan?)null : TimeSpan.FromSeconds(commonRequest.Timeout.Value);
        }
    }
}
