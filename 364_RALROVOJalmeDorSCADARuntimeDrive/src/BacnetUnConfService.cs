/*
 * Unconfirmed service numbers, with gaps. Unknown is -1, which no packet byte can equal.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Unconfirmed service
    /// </summary>
    public enum BacnetUnConfService
    {
        Unknown = -1,
        IAm = 0,
        COVNotification = 2,
        TimeSync = 6,
        WhoHas = 7,
        WhoIs = 8,
    }
}
