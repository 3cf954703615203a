namespace RALROVO.Db.Server.Engine.Variables
{
    /// <summary>How a variable filter part joins the parts before it.</summary>
    internal enum FilterOperation
    {
        OR,
        AND
    }
}
