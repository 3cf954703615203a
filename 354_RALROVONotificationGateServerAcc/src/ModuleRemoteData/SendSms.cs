/*
 * Request bodies for the SMS endpoints: one text message with its phone number and modem
 * configuration, and a batch wrapper that holds an array of them.
 */
using RALROVO.NotificationGate.Shared.RemoteData;

namespace RALROVO.NotificationGate.ServerAccess.ModuleRemoteData
{
    public class SendSmsRequest: SendNotificationRequestBase
    {
        public string ModemConfigId { get; set; }
        public string PhoneNumber { get; set; }
        public string Text { get; set; }
    }

    public class SendSmsBatchRequest
    {
        public SendSmsRequest[] Sms { get; set; }
    }
}
