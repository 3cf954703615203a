/*
 * Seven value kinds numbered 1 to 7; none is zero, so a default-initialised value matches no
 * member.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.AlvoTix1
{
    public enum AlvoTixValueType
    {
        DOUBLE = 0x0001,
        BOOL = 0x0002,
        INT64 = 0x0003,
        STRING = 0x0004,
        DATETIME = 0x0005,
        TPG = 0x0006,
        BYTEARRAY = 0x0007
    }
}
