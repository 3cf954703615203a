namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870
{
    public enum Iec104IntervalType
    {
        Unknown = 0x0000,
        /// <summary>
        /// Switch (0x0C) includes the Button bit (0x04).
        /// </summary>
        Switch = 0x000C,
        Button = 0x0004,
        // The names 332's server editor, import and export give the default interval of a command point
        // (written as its byte, read back as it is): not set is Unknown; the others are new values after these
        Undefined = Unknown,
        Default = 0x0010,
        Aperiodic = 0x0011,
        Type1_5 = 0x0012,
        Type2_5 = 0x0013,
        Type3_5 = 0x0014,
        Type4_0 = 0x0015,
        Type5_0 = 0x0016,
        Type6_5 = 0x0017,
        Type7_5 = 0x0018,
        Type8_0 = 0x0019,
        Irregular = 0x001A
    }
}
