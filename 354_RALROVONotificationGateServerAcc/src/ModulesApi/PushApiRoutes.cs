/*
 * Relative paths of the push endpoints, appended to the client's base URI.
 */
namespace RALROVO.NotificationGate.ServerAccess.ModulesApi
{
    public static class PushApiRoutes
    {
        public const string PushSend = @"api/push/send";
        public const string PushSendBatch = @"api/push/sendBatch";
    }
}
