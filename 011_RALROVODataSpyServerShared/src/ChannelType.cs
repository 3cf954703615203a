/*
 * Byte-sized channel kinds, UnknownYet, Signaling and Data, numbered 0 to 2.
 */
namespace RALROVO.DataSpy.Server.Shared
{
    public enum ChannelType : byte
    {
        UnknownYet = 0,
        Signaling = 1,
        Data = 2,
    }

}
