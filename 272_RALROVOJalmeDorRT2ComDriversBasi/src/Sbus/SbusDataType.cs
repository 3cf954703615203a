namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
    /// <summary>
    /// datové typy položek čtených ze serveru 
    /// </summary>
    public enum SbusDataType
    {
        /// <summary>
        /// základní typ 
        /// </summary>
        BasicDataType,
        /// <summary>
        /// datový typ REAL/FLOAT32/SINGLE
        /// </summary>
        Float32,

        /// <summary>
        /// casovy systemovi retezec serveru
        /// </summary>
        SystemTime,

        /// <summary>
        /// server adresa s priponou ".TPG" vykresli 2 prechody serveru za den
        /// </summary>
        TPG_TwoTransitionsPerDay,

        /// <summary>
        /// server adresa s priponou ".TPG" vykresli 4 prechody serveru za den
        /// </summary>
        TPG_FourTransitionsPerDay
    }
}
