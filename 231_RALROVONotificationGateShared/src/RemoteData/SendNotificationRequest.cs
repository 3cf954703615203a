namespace RALROVO.NotificationGate.Shared.RemoteData
{
    public class SendNotificationRequest : SendNotificationRequestBase
    {
        public MessageRecordType MessageRecordType { get; set; }

        //z configu News (Subject je Newsletter nebo Message je newsletter, podle konfigu modulu v NG)
        public string ConfigId { get; set; }

        public string Recipient { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }

        //z identifikatoru co jsou v historii z MessageType
        public string MessageInternalType { get; set; }
    }
}
