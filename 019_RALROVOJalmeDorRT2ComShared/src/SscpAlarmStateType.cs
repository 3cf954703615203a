/*
 * Lists five alarm states. Normal is first, so it is the default value.
 */
namespace RALROVO.JalmeDor.RT2Com.Shared
{
    public enum SscpAlarmStateType
    {
        Normal,
        Active,
        ActiveAcked,
        AckedMemory,
        Memory
    }
}
