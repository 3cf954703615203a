using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    /// <summary>
    /// struktura hodnoty promene ulozene v interni pameti driveru
    /// </summary>
    struct VariableValue
    {
        /// <summary>
        /// cas zajisteni hodnoty na zarizeni
        /// </summary>
        internal DateTime Timestamp;
        /// <summary>
        /// posledni hlasena hodnota promene
        /// </summary>
        internal object Value;
        /// <summary>
        /// priznak chyby na prislusne adrese
        /// </summary>
        internal bool CommError;
    }
}
