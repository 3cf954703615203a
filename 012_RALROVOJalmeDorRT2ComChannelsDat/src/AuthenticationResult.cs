/*
 * Outcome codes a tunnel server reports for a use-channel-id request, stored as a byte.
 */
namespace RALROVO.JalmeDor.RT2Com.Channels.DataSpy
{
    public enum AuthenticationResult : byte
    {
        OK = 0,
        InvalidChannelId = 1,
        InvalidCredentials = 2,
        TargetNotAvailable = 3,
    }
}
