namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    /// <summary>
    /// enumerace kodu chyb driveru RCLink
    /// </summary>
    public enum RcLinkErrorCodes
    {
        /// <summary>
        /// neznama
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// chyba spojení, nepřišla žádná odpověď od zařízení
        /// </summary>
        NoResponse,
        /// <summary>
        /// špatná odpověď se zařízení, je chybný datový offset nebo zpráva obsahuje příliš mnoho nebo málo bytů
        /// </summary>
        BadResponse,
        /// <summary>
        /// chyba komunikace
        /// </summary>
        ProtocolFault,
        /// <summary>
        /// nesprávná ID zařízení
        /// </summary>
        WrongId,
        /// <summary>
        /// nepodporovaný typ interface
        /// </summary>
        UnsupportedInterfaceType,
        /// <summary>
        /// chyby parsovani ocekavanych dat
        /// </summary>
        ParsingError,
    }
}
