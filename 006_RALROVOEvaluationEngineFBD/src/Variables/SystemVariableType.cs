namespace RALROVO.EvaluationEngine.FBD.Variables
{
    /// <summary>
    /// This enum defines types of evaluation-wide variables (such as system time).
    /// </summary>
    public enum SystemVariableType
    {
        /// <summary>
        /// Not a registered system variable
        /// </summary>
        None,
        Regular = None,
        /// <summary>
        /// Software system time
        /// </summary>
        SW,
        /// <summary>
        /// HW Communication error flag
        /// </summary>
        HWCommError,
        /// <summary>
        /// HW dependent system time
        /// </summary>
        HWDependent,
        // The channel variables the AlvoTix channels (175) add.
        SystemChannelCommunicationError = HWCommError, SystemChannelPriorityRefresh = HWDependent
    }
}
