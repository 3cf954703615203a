/*
 * Shared limits; MaxUdpBufferLen sizes each UDP endpoint's receive buffer.
 */
namespace RALROVO.DataSpy.Server.Shared
{
    public static class Constants
    {
        public const int MaxUdpBufferLen = 72000;
    }

}
