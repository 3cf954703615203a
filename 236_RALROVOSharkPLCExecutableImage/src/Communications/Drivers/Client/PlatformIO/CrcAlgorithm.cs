/*
 * Only one algorithm, at value zero, which is also the enum's default.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO
{
    public enum CrcAlgorithm
    {
        OneWire = 0x0000
    }
}
