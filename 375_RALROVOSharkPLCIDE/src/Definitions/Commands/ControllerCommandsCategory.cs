/*
 * Holds the category that marks commands which change the controller's run state, both as one
 * string and as a one-element array.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	public static class ControllerCommandsCategory
	{
		public const string StateChange = "ControllerCommandsCategory.StateChange";

		public static readonly string[] SetStateChange = new string[1] { "ControllerCommandsCategory.StateChange" };
	}
}
