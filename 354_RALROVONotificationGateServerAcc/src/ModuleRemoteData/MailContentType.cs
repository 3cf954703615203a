/*
 * Selects whether a mail message body is plain text or HTML.
 */
namespace RALROVO.NotificationGate.ServerAccess.ModuleRemoteData
{
    public enum MailContentType
    {
        PlainText,
        Html
    }
}
