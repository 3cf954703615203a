namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public enum BreakpointAction
    {
        /// <summary>
        /// 
        /// </summary>
        Add = 0,
        /// <summary>
        /// 
        /// </summary>
        Delete = 1,
        /// <summary>
        /// 
        /// </summary>
        DeleteAll = 2,
        /// <summary>
        /// 
        /// </summary>
        Modify = 3,
    }
}
