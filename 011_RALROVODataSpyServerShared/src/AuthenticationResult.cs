/*
 * Byte-sized results of an authentication attempt, with OK as zero.
 */
namespace RALROVO.DataSpy.Server.Shared
{
    public enum AuthenticationResult : byte
    { 
        OK = 0,
        InvalidChannelId,
        InvalidCredentials,
        TargetNotAvailable
    }

}
