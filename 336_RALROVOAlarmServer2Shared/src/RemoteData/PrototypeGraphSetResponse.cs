/*
 * Empty reply body; setting a graph returns no data.
 */
namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class PrototypeGraphSetResponse
    {
    }
}
