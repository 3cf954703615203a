namespace RALROVO.Core.Logging
{
    /// <summary>
    /// Represents the scope level. How deep you want to log available informations. NOTE: Use the <see cref="FullInfo"/> level wisely. Caution about performance.
    /// </summary>
    public enum LogScopeLevel
    {
        /// <summary>
        /// Main informations of the object.
        /// </summary>
        MainInfo,

        /// <summary>
        /// Detailed informations of the object.
        /// </summary>
        FullInfo,

        /// <summary>Also the items only customization needs (e.g. a request timeout).</summary>
        Customization,

        // the names the SCADA storage contracts (356) test
        Detail = FullInfo,
        Debug = FullInfo,
        FullWithSecretes = Customization
    }
}
