namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
    /// <summary>
    /// enumerace bitoveho typu adresace SBus s prislusnym nazvem SCADA
    /// </summary>
    public enum ElementType
    {
        /// <summary>
        /// registr R typ ESO
        /// </summary>
        R,
        /// <summary>
        /// priznak F typ ESO nazev SCADA je FLAG
        /// </summary>
        F,
        /// <summary>
        /// vstup I typ ESO nazev SCADA je VSTUP
        /// </summary>
        I,
        /// <summary>
        /// vystup O typ ESO nazev SCADA je VYSTUP
        /// </summary>
        O,
        /// <summary>
        /// timer T typ ESO nazev SCADA je TIMER
        /// </summary>
        T,
        /// <summary>
        /// konstanta K typ ESO nazev SCADA je KONSTANTA
        /// </summary>
        K,
        /// <summary>
        /// citac C typ ESO nazev SCADA je CITAC
        /// </summary>
        C
    }
}
