/*
 * Permission levels for an alarm point, numbered 0 to 5, where Nothing is 0, the default value.
 */
namespace RALROVO.AlarmServer.Shared.Data.Rights
{
    public enum AlarmPointPermission
    {
        Nothing = 0,
        View = 1,
        ChangeGenericState = 2,
        Acknowledge = 3,
        ResetMemory = 4,
        ChangeApplicationDependentData = 5
    }
}
