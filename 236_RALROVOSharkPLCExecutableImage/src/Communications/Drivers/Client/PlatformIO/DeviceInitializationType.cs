/*
 * Values 0 to 2; StartupOnly is zero, so it is the default.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO;

public enum DeviceInitializationType
{
    StartupOnly = 0x0000,
    StartupAndEveryAccess = 0x0001,
    EveryAccessOnly = 0x0002
}
