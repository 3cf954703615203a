/*
 * Four independent bit flags that combine with bitwise OR; zero means no flag set.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO;

[Flags]
public enum GroupFlags
{
    ReadBeforeWrite = 0x00_01,
    ExtendedCommand = 0x00_02,
    EnableCrcCheck = 0x00_04,
    SendAsBroadcast = 0x00_08
}
