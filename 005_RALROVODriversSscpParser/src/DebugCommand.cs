namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public enum DebugCommand
    {
        /// <summary>
        /// 
        /// </summary>
        StepInto = 0,
        /// <summary>
        /// 
        /// </summary>
        StepOver = 1,
        /// <summary>
        /// 
        /// </summary>
        RunUntilReturn = 2,
        /// <summary>
        /// 
        /// </summary>
        Run = 3,
        /// <summary>
        /// 
        /// </summary>
        Enable = 4,
        /// <summary>
        /// 
        /// </summary>
        Disable = 5,
        /// <summary>
        /// 
        /// </summary>
        Break = 6,
        /// <summary>
        /// 
        /// </summary>
        GetStack = 7,
        /// <summary>
        /// 
        /// </summary>
        Halt = 8,
        /// <summary>
        /// 
        /// </summary>
        ResumeNormalTasks = 9
    };
}
