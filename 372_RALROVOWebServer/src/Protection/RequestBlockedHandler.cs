namespace RALROVO.WebServer.Protection
{
    /// <summary>
    /// Handler for blocked requests.
    /// </summary>
    /// <param name="stampUtc">The time stamp.</param>
    /// <param name="blocked">Block / Unlocked.</param>
    /// <param name="name">login name / IP Address.</param>
    /// <param name="count">The count requests.</param>
    internal delegate void RequestBlockedHandler(System.DateTime stampUtc, bool blocked, string name, int count);
}
