/*
 * Request ids 1–5 plus bit flags 128 and 64; ResponseMessage combines both flags, giving 192.
 */
namespace RALROVO.DataSpy.Server.Shared
{
    public enum SignalingFunction : byte
    { 
        Ping = 1,
        GetChannelType,
        CreateConnection,
        UseChannelId,
        SetClientConfiguration,

        ResponseMask = 128,
        ErrorMask = 64,

        ResponseMessage = ErrorMask | ResponseMask
    }
}
