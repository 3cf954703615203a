/*
 * Four single-bit mode flags that can be ORed, e.g. SyncMode | WdtEnable = 0x5.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Profibus
{
    [Flags]
    public enum ProfibusDeviceCfgMode : int
    {
        SyncMode = 0x1,
        FreezeMode = 0x2,
        WdtEnable = 0x4,
        MasterLock = 0x8
    };
}
