using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
    /// <summary>
    /// struktura hodnoty promene ulozene v interni pameti driveru
    /// </summary>
    struct VariableValue
    {
        /// <summary>
        /// priznak chyby na prislusne adrese
        /// </summary>
        internal bool CommError;
        /// <summary>
        /// hodnota mrista paměti se serveru ulozeny jako primitivní hodnota SBus serveru (i v pripade retezcove promene jsou reprezentovány jiz převedenym obsahem ANSI)
        /// </summary>
        internal object Value;

        /// <summary>
        /// casova znacka ukladana ze serveru, urcena pro casove značeni promenny v PROMOK
        /// </summary>
        internal DateTime TimeStamp;
    }

}
