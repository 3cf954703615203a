namespace RALROVO.WebServer.Protection
{
    /// <summary>
    /// Delegate determines handler for the count changed notify events.
    /// </summary>
    /// <param name="stampUtc">Time stamp of counter changed.</param>
    /// <param name="count">Updated value of counter.</param>
    internal delegate void CountChangedHandler(System.DateTime stampUtc, int count);
}
