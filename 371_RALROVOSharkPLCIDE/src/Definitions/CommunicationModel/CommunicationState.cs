namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
    /// <summary>
    /// Defines communication state for opened channel handles.
    /// </summary>
    public enum CommunicationState
    {
        /// <summary>
        /// Indicates that some channel has now successfully communicating handle
        /// </summary>
        Running = 0,
        /// <summary>
        /// Indicates that some channel has paused communicating handle
        /// </summary>
        Paused = 1,
        /// <summary>
        /// Indicates that all opened channel handles are now closed for base and slaves
        /// </summary>
        Closed = 2,
        /// <summary>
        /// Indicates that some channel has faulted communcation handle
        /// </summary>
        Faulted = 3,
        /// <summary>
        /// A started channel, as 375's state checks spell a running one
        /// </summary>
        Started = Running,
    }
}
