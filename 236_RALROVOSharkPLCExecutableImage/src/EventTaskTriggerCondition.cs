using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
	/// <summary>
	/// Specifies which condition the given variable has to meet.
	/// If defined for a struct or struct element
	/// it works on a bitwise basis, i.e. the bits are
	/// checked for the corresponding condition.
	/// </summary>
	public enum EventTaskTriggerCondition
	{
		/// <summary>
		/// Event get fired when variables changes
		/// from 0 to 1.
		/// </summary>
		RisingEdge = 0,

		/// <summary>
		/// Event get fired when variables changes
		/// from 1 to 0.
		/// </summary>
		FallingEdge,

		/// <summary>
		/// Event get fired when variables are 1 (only values > 0 and type is
		/// a BOOL are considered).
		/// </summary>
		HighLevel,

		/// <summary>
		/// Event get fired when variables are 0 (only values > 0 and type is
		/// a BOOL are considered).
		/// </summary>
		LowLevel,

		/// <summary>
		/// Event get fired when values is changed by a communication task except
		/// the written value is the same as the already set value.
		/// </summary>
		ChangedByCommunication,

		/// <summary>
		/// Fired on both edges, the one condition 340's deploy check allows with more than one
		/// variable; a new value, the next free one (no reader names it).
		/// </summary>
		EdgeBoth
	}
}
