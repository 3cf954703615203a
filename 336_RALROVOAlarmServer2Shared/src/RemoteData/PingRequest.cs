/*
 * Empty request body; a ping needs no input.
 */
namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class PingRequest
    {
    }
}
