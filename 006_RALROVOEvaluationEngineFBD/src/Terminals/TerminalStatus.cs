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
		Hidden = Disabled, NOTUSED = Disabled, Forbidden = Disabled, Specified = Disabled, Optional = Disabled, Unknown = Disabled, Normal = Disabled, Off = Disabled, EvaluationDependsOnVariable = Disabled, System = Disabled, Static = Disabled, SHOULD = Disabled,
		// 178's names (the same evidence; a name paired in a box with one known takes the other value)
		Connected = Enabled, YES = Enabled, VARIABLE = Enabled, TerminalOn = Enabled, Secure = Enabled, Relevant = Enabled, MustExist = Enabled, Active = Enabled, Provided = Enabled, MANDATORY = Enabled, Evaluated = Enabled, NotSent = Enabled, Defined = Enabled, SodStatus = Enabled, VALID = Enabled, goodnessVisible = Enabled, actual = Enabled, ShowAndEnable = Enabled, CanConnect = Enabled, required = Enabled,
		NotConnected = Disabled, NotThere = Disabled, Bad = Disabled, CONST = Disabled, Found = Disabled, Inactive = Disabled, Invisible = Disabled, Irrelevant = Disabled, MustNotExist = Disabled, NO = Disabled, NoMatter = Disabled, NoStatus = Disabled, NotEvaluated = Disabled, NotUsed = Disabled, OPTIONAL = Disabled, TerminalOff = Disabled, Unconnected = Disabled, Unused = Disabled, UnDefined = Disabled, NormalStatus = Disabled, UNDEFINED = Disabled, uninitialized = Disabled, notdefined = Disabled, Hide = Disabled, Insecure = Disabled, CanEdit = Disabled, none = Disabled,
		// 179's names (a terminal shown outside the box to connect / kept inside as a value)
		Outside = Enabled, OUTSIDE = Enabled, Inside = Disabled, INSIDE = Disabled,
		NotVisible = Disabled, // 181's name (the pair of Visible)
		// the IDE's (205): a terminal still being designed
		DESIGN = 2
	}
}
