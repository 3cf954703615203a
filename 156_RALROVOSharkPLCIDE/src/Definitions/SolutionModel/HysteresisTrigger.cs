namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// What change of a value a history profile with hysteresis records (never came; written
    /// from its callers: the history profile's Hysteresis property, AnyChange by default, and its display names).
    /// </summary>
    public enum HysteresisTrigger
    {
        AnyChange,
        AbsoluteChange,
        PercentualChange
    }
}
