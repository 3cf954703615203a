namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    /// <summary>
    /// typy ladících informací pro RCLink
    /// </summary>
    public enum DebugInfoType
    {
        /// <summary>
        /// příjem
        /// </summary>
        RX,
        /// <summary>
        /// odeslání
        /// </summary>
        TX,
        /// <summary>
        /// chyba
        /// </summary>
        Error,
    }
}
