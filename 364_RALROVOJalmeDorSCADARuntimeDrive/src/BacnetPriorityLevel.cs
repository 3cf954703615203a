namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Bacnet Priority
    /// ((1-manual life aging,  2-automatic life aging,  3-3, 4-critical equipment control 
    /// manual,  5-critical equipment control automatic,  6-minimum on off,  7-manual 
    /// operator switch,  8-manual operator unit,  9-9, 10-10, 
    /// 11-11, 12-12, 13-13, 14-specific command control, 
    /// 15-program control,  16-system control)) resolved
    /// </summary>
    public enum BacnetPriorityLevel
    {
        /// <summary>
        /// None = 0 lies outside the 16 command priorities, where 1 is highest and 16 lowest.
        /// Levels 3 and 9 to 13 have no named role.
        /// </summary>
        None = 0,
        ManualLifeSafety = 1,
        AutomaticLifeSafety = 2,
        Prio3 = 3,
        CriticalEquipmentControlMan = 4,
        CriticalEquipmentControlAuto = 5,
        MinimumOnOff = 6,
        ManualOperatorSwitch = 7,
        ManualOperatorUnit = 8,
        Prio9 = 9,
        Prio10 = 10,
        Prio11 = 11,
        Prio12 = 12,
        Prio13 = 13,
        SpecificCommandControl = 14,
        ProgramControl = 15,
        SystemControl = 16
    }
}
