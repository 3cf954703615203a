/*
 * Enums naming the Daikin values a variable can address, the binary encodings the driver decodes
 * and encodes, and the two read frames a value is taken from.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Daikin
{
    public enum DaikinVariableKind
    {
        OnOff,
        OperationMode,
        VentilationMode,
        VentilationAmount,
        SetTemp,
        FanSpeed,
        FanDirection,
        Status,
        MalfunctionCode,
        EnableDisableTemp,
        RoomTemp,
        FilterSign,
        FilterReset,
        ShortName,
        LongName,
        Type,
        InnerType
    }

    public enum DaikinVariableType
    {
        Byte,
        Int16,
        Int32,
        Float,
        String,
        USC2String,
    }

    public enum DaikinFrameType
    {
        ACProperty,
        ACStatus
    }
}
