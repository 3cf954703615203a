namespace RALROVO.EvaluationEngine.FBD.Terminals
{
	public enum TerminalStatus
	{
		/// <summary>
		/// Disabled is the first value, so it is the default.
		/// </summary>
		Disabled,
		Enabled,
		Used = Enabled
	}
}
