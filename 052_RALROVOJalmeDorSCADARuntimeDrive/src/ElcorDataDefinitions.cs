/*
 * Defines named Elcor group numbers, value encodings and variable kinds that each Elcor address
 * refers to. ElcorValueTypes and ElcorVariableTypes are stored by member name in the address XML.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94
{
    public enum ElcorGroupNumbers
    {
        /// <summary>
        /// These members carry explicit numbers, unlike the other two enums, which count up from
        /// zero.
        /// </summary>
        Archive = 13,
        DateTime=39,
        ArchiveIndex=56,
        TransformedVolume=63
    }

    public enum ElcorValueTypes
    {
        Byte, Int16, Int32,Real,DateTime,Archive
    }
    public enum ElcorVariableTypes
    {
        UserDefined,
        ImmediateFlow,
        ImmediateTemperature,
        ImmediatePressure,        
        RawVolume,        
        TransformedVolume,
        DigitTemperature,
        OffsetTemeprature,
        DigitPressure,
        ExpVolume,
        DesVolume,
        InputConst,
        ArchiveLast,
        ArchiveMax,
        Operation,
        BatteryStatus,
        MeterTime,
        ArchiveUpdateTime,

        LastMonthState,
        CurrentMonthState,
        LastDayState,
        CurrentDayState,
        LastHourState,
        CurrentHourState,
        LastMonthArchive,
        CurrentMonthArchive
    }
}
