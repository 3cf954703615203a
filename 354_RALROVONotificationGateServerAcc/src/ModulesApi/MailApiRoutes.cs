/*
 * Relative paths of the mail endpoints, appended to the client's base URI.
 */
namespace RALROVO.NotificationGate.ServerAccess.ModulesApi 
{
    public static class MailApiRoutes
    {
        public const string MailSend = @"api/mail/send";
        public const string MailSendBatch = @"api/mail/sendBatch";
    }
}
