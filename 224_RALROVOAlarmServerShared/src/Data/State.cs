/*
 * Alarm states as bit flags that can be combined; for example, Active | Acknowledged is 6.
 */
using System;

namespace RALROVO.AlarmServer.Shared.Data
{
    [Flags]
    public enum State
    {
        Unknown = 0,
        Ok = 1,
        Active = 2,
        Acknowledged = 4,
        Memory = 8
    }
}
