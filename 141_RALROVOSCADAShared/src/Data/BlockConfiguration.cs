/*
 * Flags for which blocks are configured on a data point. The alarm bits use 0x1 and 0x2, the
 * function bits use 0x10 and 0x20, and each combined member ORs one pair.
 */
using System;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Configuration of the blocks.
    /// </summary>
    [Flags]
    public enum BlockConfiguration
    {
        NoBlocks = 0,
        PermanentAlarmBlock = 0x1,
        ConditionalAlarmBlock = 0x2,
        AlarmBlock = PermanentAlarmBlock | ConditionalAlarmBlock,
        PermanentFunctionBlock = 0x10,
        ConditionalFunctionBlock = 0x20,
        FunctionBlock = PermanentFunctionBlock | ConditionalFunctionBlock,
    }
}
