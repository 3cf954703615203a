namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Order of items in result
    /// </summary>
    public enum RequestOrderDirection
    {
        /// <summary>
        /// Ascending order
        /// </summary>
        Asc,
        /// <summary>
        /// Descending order; as the second member its value is 1.
        /// </summary>
        Desc
    }
}
