using System;

namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Current block state.
	/// </summary>
    [Flags]
    public enum BlockState
	{
		/// <summary>
		/// No block.
		/// </summary>
        NoBlock = 0,

		/// <summary>
		/// Function blocking (value writing).
		/// </summary>
		PermanentFunctionBlock = 1,

		/// <summary>
		/// Alarm blocking.
		/// </summary>
        PermanentAlarmBlock = 2,

		/// <summary>
		/// Function blocking on condition.
		/// (allow function if condition is true, block alarm function if condition is false. If alarm is blocked, the function blocking is also applied)
		/// </summary>
        ConditionalFunctionBlock = 4,

		/// <summary>
		/// Alarm blocking on condition.
		/// (block alarm if condition is true, allow alarm if condition is false)
		/// </summary>
        ConditionalAlarmBlock = 8,
	}
}
