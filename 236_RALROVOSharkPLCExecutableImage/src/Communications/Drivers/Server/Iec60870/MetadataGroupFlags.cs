/*
 * Three combinable bit flags; e.g. Spontaneous | TimeStampPresent = 0x5.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870
{
    [Flags]
    public enum MetadataGroupFlags
    {
        Spontaneous = 0x00_01,
        CommErrorPresent = 0x00_02,
        TimeStampPresent = 0x00_04
    }
}
