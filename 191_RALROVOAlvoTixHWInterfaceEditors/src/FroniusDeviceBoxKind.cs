using System;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Fronius
{
    /// <summary>
    /// The device boxes a Fronius variable definition belongs to; the definitions OR kinds together
    /// and the forms test them with HasFlag.
    /// </summary>
    [Flags]
    public enum FroniusDeviceBoxKind
    {
        Inverter1Phase = 0x01,
        Inverter3Phase = 0x02,
        SensorCard = 0x04
    }
}
