namespace RALROVO.EvaluationEngine.FBD.Terminals
{
    /// <summary>
    /// Specifies the availability of parameter/input in the FBD editor.
    /// </summary>
    public enum TerminalPresence
    {
        /// <summary>
        /// Terminal is presented only with default values. It cannot be changed in the FBD editor.
        /// </summary>
        OnlyDefault,
        /// <summary>
        /// Terminal can be changed in the FBD editor.
        /// </summary>
        NotRestricted,
        // names the box libraries (176) use: a terminal whose status is fixed / one the user may switch on or off
        MANDATORY = OnlyDefault, Mandatory = OnlyDefault, MainTerminal = OnlyDefault, Essential = OnlyDefault,
        CONDITIONAL = NotRestricted, Optional = NotRestricted, SecondaryTerminal = NotRestricted,
        // 180's names
        Simple = OnlyDefault, MustBeConnected = OnlyDefault, VariableOnly = OnlyDefault, Necessary = OnlyDefault, Always = OnlyDefault, Required = OnlyDefault, Recommended = OnlyDefault,
        AVAILABLE = NotRestricted, OptionallyConnected = NotRestricted, VariableOrConstant = NotRestricted, Visible = NotRestricted, Inactive = NotRestricted, MandatoryInstance = NotRestricted
    };
}
