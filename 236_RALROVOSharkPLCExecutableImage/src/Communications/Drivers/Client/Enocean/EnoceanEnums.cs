/*
 * Names fixed integer codes for packet types, radio choices and repeat settings. Every member has
 * an explicit value, so reordering the members keeps the numbers. Values missing from a list, such
 * as 0x08 among packet types, have no name.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean
{
    public enum EnoceanPacketType : int
    {
        Radio = 0x01,
        Response = 0x02,
        RadioSubTel = 0x03,
        Event = 0x04,
        CommonCommand = 0x05,
        SmartAckCommand = 0x06,
        RemoteManCommand = 0x07,
        RadioMessage = 0x09,
        RadioErp2 = 0x0A,
        Radio_802_15_4 = 0x10,
        Command_2_4 = 0x11
    }

    public enum EnoceanRadioChoice : int
    {
        Rps = 0xF6,
        Onebs = 0xD5,
        Fourbs = 0xA5,
        vld = 0xD2
    }

    public enum EnoceanRepeatEnable : int
    {
        Off = 0,
        On = 1,
        Selective = 2
    }

    public enum EnoceanRepeatLevel : int
    {
        Off = 0,
        L1 = 1,
        L2 = 2
    }
}
