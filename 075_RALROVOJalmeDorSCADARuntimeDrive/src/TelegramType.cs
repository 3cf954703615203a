namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Landis
{
    /// <summary>
    /// Enum to define the available telegram types to learn
    /// </summary>
    public enum TelegramType
    {
        /// <summary>
        /// Values run from 0 upward, so KL_DTIMLONG is 4.
        /// </summary>
        PA = 0,
        KL,
        PA_DTIM,
        KL_DTIM,
        KL_DTIMLONG,
        // The names the Landis device tool (195) gives them when it reads a meter's listing: PAValue
        // first, KLValue first, either with DELTATIME, and DELTATIMELONG.
        None = PA, ValueOnly = KL, DeltaTimeRelative = PA_DTIM, ValueRelative = KL_DTIM, DeltaTimeLong = KL_DTIMLONG
    }
}
