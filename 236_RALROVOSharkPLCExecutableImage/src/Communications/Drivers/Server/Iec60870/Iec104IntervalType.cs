namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870
{
    public enum Iec104IntervalType
    {
        Unknown = 0x0000,
        /// <summary>
        /// Switch (0x0C) includes the Button bit (0x04).
        /// </summary>
        Switch = 0x000C,
        Button = 0x0004
    }
}
