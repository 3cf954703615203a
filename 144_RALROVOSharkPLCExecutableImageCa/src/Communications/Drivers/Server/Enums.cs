/*
 * Byte-backed enums giving a CAN device's direction and protocol type, so each serializes as one
 * byte.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server
{
    public enum CanDeviceMode : byte
    {
        Sending = 0x00,
        Receiving = 0x01
    }

    public enum CanDeviceType : byte
    {
        Can = 0x00,
        CanOpen = 0x01,
        J1939 = 0x02,
        FenteVoCan = 0x80
    }
}
