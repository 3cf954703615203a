/*
 * Relative paths of the SMS endpoints, appended to the base URI.
 */
namespace RALROVO.NotificationGate.ServerAccess.ModulesApi
{
    public static class SmsApiRoutes
    {
        public const string SmsSend = @"api/sms/send";
        public const string SmsSendBatch = @"api/sms/sendBatch";
    }
}
