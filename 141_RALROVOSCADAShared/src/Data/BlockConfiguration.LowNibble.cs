using System;

namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Current block preferences.
	/// </summary>
	[Flags]
	public enum BlockConfiguration
	{
		/// <summary>
		/// No blocks.
		/// </summary>
		NoBlocks = 0,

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
		/// </summary>
        ConditionalFunctionBlock = 4,

		/// <summary>
		/// Alarm blocking on condition.
		/// </summary>
        ConditionalAlarmBlock = 8
	}
}
