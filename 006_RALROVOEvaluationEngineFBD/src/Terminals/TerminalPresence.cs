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
        AVAILABLE = NotRestricted, OptionallyConnected = NotRestricted, VariableOrConstant = NotRestricted, Visible = NotRestricted, Inactive = NotRestricted, MandatoryInstance = NotRestricted,
        // 178's names (a name paired in a box with one known takes the other value; else by its sense)
        AlwaysOn = OnlyDefault, Compulsory = OnlyDefault, Defined = OnlyDefault, Manual = OnlyDefault, MustExist = OnlyDefault, NotVisible = OnlyDefault, Obligatory = OnlyDefault, Present = OnlyDefault, Static = OnlyDefault, PERM = OnlyDefault, Persistent = OnlyDefault, Forced = OnlyDefault, REQUIRED_IMMEDIATE_ACTIVATION = OnlyDefault, OBLIGATED = OnlyDefault, Disabled = OnlyDefault, MandatoryConstant = OnlyDefault, Permanent = OnlyDefault, Explicit = OnlyDefault, NO = OnlyDefault, AlwaysVisible = OnlyDefault, none = OnlyDefault, Single = OnlyDefault,
        Batchable = NotRestricted, Fixed = NotRestricted, Hidden = NotRestricted, Ignored = NotRestricted, None = NotRestricted, NotPresent = NotRestricted, OPTIONAL = NotRestricted, Permitted = NotRestricted, Quasistatic = NotRestricted, SOLE = NotRestricted, Physical = NotRestricted, Strong = NotRestricted, ANY = NotRestricted, YES = NotRestricted, RESERVED = NotRestricted, uninitialized = NotRestricted, visible = NotRestricted, Enabled = NotRestricted, OptionalVariable = NotRestricted, Deletable = NotRestricted, NotUsed = NotRestricted, AutoVisible = NotRestricted, optional = NotRestricted, ManuallyEnterable = NotRestricted, Multiple = NotRestricted,
        // the IDE's (205) name: a terminal whose presence the FBD editor may not change
        RealTerminal = OnlyDefault
    };
}
