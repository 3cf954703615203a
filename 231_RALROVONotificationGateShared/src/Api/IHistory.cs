/*
 * Declares the storage contract for message history, the send queue and identifiers. Every
 * operation except InitializeForRatingsStore is asynchronous and takes a cancellation token. Queue
 * and identifier inserts return a uint id, which the matching update and delete members take back.
 */
namespace RALROVO.NotificationGate.Shared.Api
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Model;

    public interface IHistory
    {
        void InitializeForRatingsStore(INotificationGate notificationGate);
        Task<bool> Ping(CancellationToken cancellationToken);
        Task InsertMessageHistory(HistoryData mailData, CancellationToken cancellationToken);
        /// <summary>
        /// Returns the matching history records paired with an int. Count and offset are nullable,
        /// so either may be left unset.
        /// </summary>
        Task<Tuple<HistoryData[], int>> GetMessageHistory(HistoryDataFilter filter, int? count, int? offset, CancellationToken cancellationToken);
        /// <summary>
        /// The returned id is the key later passed to UpdateQueue and DeleteQueue.
        /// </summary>
        Task<uint /* id */> InsertQueue(QueueData queueData, CancellationToken cancellationToken);
        Task<QueueData[]> GetQueueData(CancellationToken cancellationToken);
        Task UpdateQueue(uint id, QueueData queueData, CancellationToken cancellationToken);
        Task DeleteQueue(uint id, CancellationToken cancellationToken);
        /// <summary>
        /// Cleanup takes a time border and a type and returns the count of deleted records. Here
        /// the token comes first, unlike the other members. History cleanup is keyed by
        /// HistoryDataType, while queue cleanup uses MessageRecordType.
        /// </summary>
        Task<int /* count of deleted records*/> DeleteHistoricalRecords_MessageHistory(CancellationToken cancellationToken, TimeSpan timeBorder, HistoryDataType type);
        Task<int /* count of deleted records*/> DeleteHistoricalRecords_Queue(CancellationToken cancellationToken, TimeSpan timeBorder, RemoteData.MessageRecordType type); 
        Task<uint /* id */> InsertIdentifier(IdentifierData identifierData, CancellationToken cancellationToken);
        Task<IdentifierData[]> GetIdentifierData(string group, string identifier, CancellationToken cancellationToken);
        Task DeleteIdentifier(uint id, CancellationToken cancellationToken);
        /// <summary>
        /// This overload deletes by the group and identifier pair instead of by the numeric id from
        /// InsertIdentifier.
        /// </summary>
        Task DeleteIdentifier(string group, string identifier, CancellationToken cancellationToken);
        Task DeleteAllInvalidIdentifiers(CancellationToken cancellationToken);
    }
}
