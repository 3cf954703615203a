/*
 * Confirmed BACnet services with their service-choice numbers, which have gaps. Unknown is -1, a
 * value no packet byte can equal, so it can mark an unidentified service.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    public enum BacnetConfService
    {
        Unknown = -1,
        AckAlarm = 0,
        ConfCOVNotify = 1,
        ConfEvNotify = 2,
        GetAlarmSummary = 3,
        EnrollSummary = 4,
        SubscribeCOV = 5,
        Choice = 8,
        CreateObject = 10,
        DeleteObject = 11,
        ReadProperty = 12,
        ReadPropCond = 13,
        ReadPropertyMultiple = 14,
        WriteProperty = 15,
        WritePropertyMultiple = 16,
        GetEventInformation = 29,
    }
}
