/*
 * Two enumerations for this driver's variable addresses: AccessType says whether a variable is
 * read from or written to the unit, and ValueKind names the seven device values, whose numbers
 * (0–6) index the device's value cache.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.LG_PI485
{
    //===============================================================
    public enum AccessType
    {
        WriteOnly,
        ReadOnly
    }

    //===============================================================
    public enum ValueKind
    {
        UnitRun = 0,
        AutoSwing = 1,
        FanSpeed = 2,
        Mode = 3,
        SetTemperature = 4,
        RoomTemperature = 5,
        ErrorCode = 6
    }
}
