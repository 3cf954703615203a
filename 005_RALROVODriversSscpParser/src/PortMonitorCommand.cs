namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public enum PortMonitorCommand
    {
        /// <summary>
        /// 
        /// </summary>
        Enable = 0,
        /// <summary>
        /// 
        /// </summary>
        Disable = 1,
        /// <summary>
        /// 
        /// </summary>
        Clear = 2,
        /// <summary>
        /// 
        /// </summary>
        GetStatus = 3,
    }
}
