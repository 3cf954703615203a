/*
 * Notify types. Alarm, 0, is the only member and also default(NotifyType).
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    public enum NotifyType
    {
        Alarm = 0,
    }
}
