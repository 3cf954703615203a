using System;

namespace RALROVO.WebServer.Protection
{
    /// <summary>
    /// Interface of callback for run oroper for duty firewall server part.
    /// </summary>
    public interface IProtectionCallback
    {
        /// <summary>
        /// Counters the type of the periodIt changed.
        /// </summary>
        /// <param name="stampUtc">Tfte stamp UTC.</param>
        void CounterPeriodChanged(DateTime stampUtc, TimeSpan period);

        /// <summary>
        /// Httpes the get requests count changed.
        /// </summary>
        /// <param name="stampUtc">Tfte stamp UTC.</param>
        /// <param name="count">The count.</param>
        void HttpGetRequestsCountChanged(DateTime stampUtc, int count);

        /// <summary>
        /// Httpes the get requests count total changed.
        /// </summary>
        /// <param name="stampUtc">Tfte stamp UTC.</param>
        /// <param name="count">The count.</param>
        void HttpGetRequestsCountTotalChanged(DateTime stampUtc, int count);

        /// <summary>
        /// Httpes the post requests count changed.
        /// </summary>
        /// <param name="stampUtc">Tfte stamp UTC.</param>
        /// <param name="count">The count.</param>
        void HttpPostRequestsCountChanged(DateTime stampUtc, int count);

        /// <summary>
        /// Httpes the post requests count total changed.
        /// </summary>
        /// <param name="stampUtc">Tfte stamp UTC.</param>
        /// <param name="count">The count.</param>
        void HttpPostRequestsCountTotalChanged(DateTime stampUtc, int count);

        /// <summary>
        /// IP address is blocked/unblocked.
        /// </summary>
        /// <param name="stampUtc">The time stamp.</param>
        /// <param name="blocked">Block/Unblock.</param>
        /// <param name="ipAddress">The ipAddress.</param>
        /// <param name="count">The count.</param>
        void BlockedIpAddressesChanged(DateTime stampUtc, bool blocked, string ipAddress, int count);

        /// <summary>
        /// Loginesses the name is blocked/unblocked.
        /// </summary>
        /// <param name="stampUtc">The time stamp.</param>
        /// <param name="blocked">Block/Unblock.</param>
        /// <param name="loginName">The login name.</param>
        /// <param name="count">The count.</param>
        void BlockedLoginNamesChanged(DateTime stampUtc, bool blocked, string loginName, int count);
    }
}
