using System;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Restriction of the enabled blocks.
    /// </summary>
    [Flags]
    public enum BlockRestrictions
    {
        Undefined = 0,

        /// <summary>
        /// The data point alarm can be always blocked.
        /// </summary>
        PermanentAlarmBlockAllowed = 0x1,
        /// <summary>
        /// The data point alarm can be always blocked, but during the BlockCondition being true only.
        /// </summary>
        ConditionalAlarmBlockAllowed = 0x2,
        /// <summary>
        /// The data point alarm can be always or conditionally blocked.
        /// </summary>
        AlarmBlockAllowed = PermanentAlarmBlockAllowed | ConditionalAlarmBlockAllowed,

        /// <summary>
        /// The data point function (transfer of data to the HW in the set/force data case/transfer of HW data to the wb_status data) can be always blocked.
        /// </summary>
        PermanentFunctionBlockAllowed = 0x10,
        /// <summary>
        /// The data point function (transfer of data to the HW in the set/force data case/transfer of HW data to the wb_status data) can be always blocked, but during the BlockCondition being true only.
        /// </summary>
        ConditionalFunctionBlockAllowed = 0x20,
        /// <summary>
        /// The data point function (transfer of data to the HW in the set/force data case/transfer of HW data to the wb_status data) can be always or conditionally blocked.
        /// </summary>
        FunctionBlockAllowed = PermanentFunctionBlockAllowed | ConditionalFunctionBlockAllowed,
    }
}
