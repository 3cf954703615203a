/*
 * Empty request body; public configuration needs no parameters.
 */
namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class PublicConfigRequest 
    {
    }
}
