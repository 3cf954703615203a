/*
 * Defines alarm operations and flag-based alarm states, where Ok is zero, meaning no flags set.
 */
using System;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    public enum NotificationsAlarmOperation : int
    {
        Nothing = 0,
        Acknowledge = 1,
        Reset = 2
    }



    [Flags]
    public enum NotificationsAlarmState : int
    {
        Ok = 0,
        Active = 1,
        Acknowledged = 2,
        Memory = 4
    }
}
