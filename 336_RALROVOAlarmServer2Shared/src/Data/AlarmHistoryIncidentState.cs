/*
 * Stored as uint from 1, so default value 0 names no state.
 */
namespace RALROVO.AlarmServer2.Shared.Data
{
    public enum AlarmHistoryIncidentState : uint
    {
        Opened = 1,
        Closed = 2,
    }
}
