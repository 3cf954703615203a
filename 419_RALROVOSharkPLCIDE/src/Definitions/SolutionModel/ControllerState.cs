namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	/// <summary>
	/// Controller HW state
	/// </summary>
	public enum ControllerState
	{
		/// <summary>
		/// Some uknown but unspecified (pending, whatever) state, but communication is enabled
		/// </summary>
		Idle,
		/// <summary>
		/// Unknown state, usually due to unexpected error code
		/// </summary>
		Unknown,
		/// <summary>
		/// Controller runs
		/// </summary>
		Running,
		/// <summary>
		/// Controller is stopped gracefully
		/// </summary>
		Stopped,
		/// <summary>
		/// Generated when evaluation mode not finished
		/// </summary>
		Evaluation,
		/// <summary>
		/// Generated in communication mode only. There should be nothing (or very low resource
		/// consumming code) run on such controller.
		/// </summary>
		Communication
	}
}
