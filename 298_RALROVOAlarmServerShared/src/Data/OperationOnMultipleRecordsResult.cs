using System.Runtime.Serialization;

namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// The result type of IHistoryService's Acknowledge and Reset methods.
    /// </summary>
    [DataContract]
    public struct OperationOnMultipleRecordsResult
    {
        /// <summary>
        /// Gets/sets the unauthorized access indicator.
        /// </summary>
        [DataMember]
        public bool UnauthorizedAccess;
        
        /// <summary>
        /// Gets/sets the number of successfully processed records.
        /// </summary>
        [DataMember]
        public int SuccessCount;
    }
}
