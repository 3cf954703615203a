/*
 * Callback type receiving a terminal and the status it changed to.
 */
namespace RALROVO.EvaluationEngine.FBD.Terminals
{
	#region Terminal status change
	public delegate void StatusChangedDelegate(Terminal terminal, TerminalStatus new_status);
	#endregion

}
