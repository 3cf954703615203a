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
        KL_DTIMLONG
    }
}
