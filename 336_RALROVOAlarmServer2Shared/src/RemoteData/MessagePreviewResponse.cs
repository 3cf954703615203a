/*
 * Carries only the previewed message text.
 */
namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class MessagePreviewResponse
    {
        public string Message { get; set; }
    }
}
