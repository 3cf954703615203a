/*
 * Lists the delivery channels, with implicit values Mail 0, Sms 1, Push 2.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    public enum MessageRecordType
    {
        Mail,
        Sms,
        Push
    }
}
