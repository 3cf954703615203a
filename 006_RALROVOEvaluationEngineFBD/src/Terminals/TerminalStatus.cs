namespace RALROVO.EvaluationEngine.FBD.Terminals
{
	public enum TerminalStatus
	{
		/// <summary>
		/// Disabled is the first value, so it is the default.
		/// </summary>
		Disabled,
		Enabled,
		Used = Enabled,
		// names the box libraries (176) use: a terminal in use (must be connected) / left to its default value
		ENABLE = Enabled, NecessaryToSolve = Enabled, Required = Enabled, RequiredNotExternal = Enabled, Visible = Enabled, Good = Enabled, CreationLocked = Enabled,
		DISABLE = Disabled, OptionalForSolution = Disabled, NotRequired = Disabled, HiddenForever = Disabled, Unassigned = Disabled, None = Disabled,
		// 180's names (its rules test X of an input before using its value: X = Enabled)
		Editable = Enabled, AVAILABLE = Enabled, Essential = Enabled, UseProvisional = Enabled, Expected = Enabled, Configurable = Enabled, Default = Enabled, VariableMustBeUpToDate = Enabled, Mandatory = Enabled, Dynamic = Enabled, MUST = Enabled,
		Hidden = Disabled, NOTUSED = Disabled, Forbidden = Disabled, Specified = Disabled, Optional = Disabled, Unknown = Disabled, Normal = Disabled, Off = Disabled, EvaluationDependsOnVariable = Disabled, System = Disabled, Static = Disabled, SHOULD = Disabled
	}
}
