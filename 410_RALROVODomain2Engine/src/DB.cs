namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// The operation kinds SetDomainAsync checks in a request's OperType, numbered as 261's
    /// DeterminePermissionType reads an operType (0 create, 1 update).
    /// </summary>
    internal static class DB
    {
        internal enum OperType
        {
            CreateUpdate = 0,
            Update = 1,
        }
    }
}
