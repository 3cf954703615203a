namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public enum ConnectionRights
    {
        /// <summary>
        /// 
        /// </summary>
        Nothing = 0,
        /// <summary>
        /// 
        /// </summary>
        ReadOnly = 0x10,
        /// <summary>
        /// 
        /// </summary>
        FullControl = 0x80,
        /// <summary>
        /// 
        /// </summary>
        Engineering = 0xff
    };
}
