/*
 * Turns CommonRequest.Timeout seconds into a TimeSpan, giving null for a null request, a missing
 * value or zero.
 */
using System;

namespace RALROVO.Core.Rest.RemoteData {
    public static class GlobalRequestExtension {
        public static TimeSpan? GetTimeoutSpan( this CommonRequest commonRequest ) {
            if (commonRequest == null || !commonRequest.Timeout.HasValue || commonRequest.Timeout.Value == 0) return null;
            return TimeSpan.FromSeconds(commonRequest.Timeout.Value);
        }
    }
}
