/*
 * Enums naming variable origins, hardware platforms, detection modes, and serial and TCP driver
 * kinds.
 */
namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    internal enum GeneratedVariableOrigin : byte { Normal, HW, HWBlock, HWCommError, HWDependent };

    public enum MiniPlcHwPlatform { X86, PPC, ARM };

    /// <summary>
    /// ForceMiniPLC is zero, so default or unset values mean ForceMiniPLC, not Automatic.
    /// </summary>
    internal enum PlatformDetectionMode { Automatic = 1, ForceMiniPLC = 0, ForceMXPLC = 2 }

    internal enum SerialDriverType { NotSupported, Modbus, MBus, JESY, Buderus, Strike }
    internal enum TCPDriverType { NotSupported, DALI }

}
