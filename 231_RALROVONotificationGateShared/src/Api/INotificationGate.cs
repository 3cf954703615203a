/*
 * Declares the gate that holds notification modules and accepts send requests. Modules are
 * registered and then looked up by MessageRecordType. Single and batch requests are queued
 * asynchronously, and each reply comes back in a GlobalResponse wrapper.
 */
namespace RALROVO.NotificationGate.Shared.Api
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;
    using Core.Rest.RemoteData;
    using RemoteData;

    public interface INotificationGate : IDisposable
    {
        Task<GlobalResponse<PingResponse>> Ping(GlobalRequest<PingRequest> request);

        void Register(INotificationModule module);

        INotificationModule GetModule(MessageRecordType recordType);
        Task<GlobalResponse<SendNotificationResponse>> AddToQueue(SendNotificationRequest request);
        Task<GlobalResponse<SendNotificationBatchResponse>> AddToQueue(SendNotificationBatchRequest request);

        Task<GlobalResponse<GetPublicConfigurationResponse>> GetPublicConfig(GetPublicConfigurationRequest request);

        /// <summary>
        /// Runs the given asynchronous gate operation under a method name for statistics and
        /// returns its result.
        /// </summary>
        Task<T> DoNotificationGateMethodWithStatistics<T>(string methodName, Func<Task<T>> notiGateMethod);
    }
}
