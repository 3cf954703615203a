namespace RALROVO.Core.Rest.RemoteData
{
    using System;

    /// <summary>
    /// Helper functions for <see cref="CommonRequest"/>.
    /// </summary>
    public static class GlobalRequestExtension
    {
        /// <summary>
        /// Provides timeout converted to <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="commonRequest">Request which can (or not) contain timeout information.</param>
        /// <returns>Timeout specified by the requester or {null} if not specified.</returns>
        public static TimeSpan? GetTimeoutSpan(this CommonRequest commonRequest)
        {
            // Null request, null timeout and 0 all mean "no timeout" and return null.
            if (commonRequest == null || commonRequest.Timeout == null || commonRequest.Timeout.Value == 0)
            {
                return null;
            }

            // The stored value is in seconds; for example 2.5 becomes 2.5 seconds.
            return TimeSpan.FromSeconds(commonRequest.Timeout.Value);
        }
    }
}
