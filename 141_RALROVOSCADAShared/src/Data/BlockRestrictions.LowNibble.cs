using System;

namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Current block restrictions.
	/// </summary>
	[Flags]
	public enum BlockRestrictions
	{
		/// <summary>
		/// No block allowed - do not block this DP - ignore possible block requests.
		/// </summary>
		NoBlocksAllowed = 0,

		/// <summary>
		/// Function blocking (value writing) is allowed.
		/// </summary>
		PermanentFunctionBlockAllowed = 1,

		/// <summary>
		/// Alarm blocking is allowed.
		/// </summary>
		PermanentAlarmBlockAllowed = 2,

		/// <summary>
		/// Function blocking on condition is allowed.
		/// </summary>
		ConditionalFunctionBlockAllowed = 4,

		/// <summary>
		/// Alarm blocking on condition is allowed.
		/// </summary>
		ConditionalAlarmBlockAllowed = 8,

		/// <summary>
		/// All blocks are allowed.
		/// </summary>
		AllBlocksAllowed = 15,
	}
}
