/*
 * Flags for the blocks currently active. Each member takes the numeric value of the
 * BlockConfiguration member with the same name, so a configured bit and its state bit are equal;
 * for example, ConditionalFunctionBlock is 0x20 in both enums.
 */
using System;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// The state - likeBlockingState.
    /// </summary>
    [Flags]
    public enum BlockState
    {
        NormalMode = 0,
        PermanentAlarmBlock = BlockConfiguration.PermanentAlarmBlock,
        ConditionalAlarmBlock = BlockConfiguration.ConditionalAlarmBlock,
        AlarmBlock = BlockConfiguration.AlarmBlock,
        PermanentFunctionBlock = BlockConfiguration.PermanentFunctionBlock,
        ConditionalFunctionBlock = BlockConfiguration.ConditionalFunctionBlock,
        FunctionBlock = BlockConfiguration.FunctionBlock,
    }
}
