/*
 * Declares one delivery channel plugged into the gate. A module reports its MessageRecordType and
 * the history types it writes, validates incoming requests, sends single messages, turns requests
 * into HistoryData records and exposes its config.
 */
namespace RALROVO.NotificationGate.Shared.Api
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Core.Rest.RemoteData;
    using Model;
    using Config;
    using RemoteData;

    public interface INotificationModule : IDisposable
    {
        Task<GlobalResponse<PingResponse>> Ping(GlobalRequest<PingRequest> request);
        MessageRecordType GetMessageRecordType();
        HistoryDataType[] GetHistoryDataTypes();

        
        /// <summary>
        /// Takes the whole set of requests and returns a single response wrapper for all of them.
        /// </summary>
        GlobalResponse<SendNotificationResponse> ValidateAndExtendInputData(IEnumerable<SendNotificationRequest> messages);

        /// <summary>
        /// parallelQueueIndex carries the index of the calling parallel queue task.
        /// </summary>
        Task<HistoryData> SendMessage(SendNotificationRequest message, int parallelQueueIndex, CancellationToken cancellationToken);
        HistoryData ConvertMessageToHistoryData(SendNotificationRequest message);

        ModuleConfigBase GetConfig();
        Task<Dictionary<string, Dictionary<string, string>>> GetPublicConfiguration();
    }
}
