namespace RALROVO.Db.Server.Engine.Variables
{
    /// <summary>
    /// Where VariableCache.PreselectVariablesByKeyValues starts in the filter parts: at the first, or
    /// past a leading "[user]" part that already chose the user.
    /// </summary>
    internal static class MatchLevel
    {
        internal const int None = 0;
        internal const int UserMatches = 1;
    }
}
