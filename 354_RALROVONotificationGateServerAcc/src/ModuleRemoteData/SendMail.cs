/*
 * Request bodies for the mail endpoints: one message with its SMTP configuration, recipients,
 * subject and body format, and a batch wrapper that holds an array of such messages.
 */
using RALROVO.NotificationGate.Shared.RemoteData;

namespace RALROVO.NotificationGate.ServerAccess.ModuleRemoteData
{
    public class SendMailRequest: SendNotificationRequestBase
    {
        public string SmtpConfigId { get; set; }
        public string AddrTo { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public MailContentType MessageType { get; set; }
        public string AddrToCc { get; set; }
        public string AddrToBcc { get; set; }
        public string AddrFromDisplayName { get; set; }
    }

    public class SendMailBatchRequest
    {
        public SendMailRequest[] Mails { get; set; }
    }
}
