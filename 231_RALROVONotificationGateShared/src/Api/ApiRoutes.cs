/*
 * Holds the route strings of the gate's HTTP API as compile-time constants, grouped as ping,
 * identifiers, job history and queue, notification sending and public configuration.
 */
namespace RALROVO.NotificationGate.Shared.Api
{
    public static class ApiRoutes
    {
        public const string Ping = "/api/ping";
        
        public const string IdentifierGet = "api/identifier/get";
        public const string IdentifierRemove = "api/identifier/remove";

        /// <summary>
        /// History and queue routes sit under job/ rather than api/.
        /// </summary>
        public const string HistoryGet = "job/history/get";
        public const string QueueGet = "job/queue/get";

        public const string NotificationSend = "api/notification/send";
        public const string NotificationSendBatch = "api/notification/sendBatch";

        public const string GetPublicConfiguration = "api/publicConfiguration/get";
    }
}
