/*
 * Wraps one MessageTemplate to insert or update.
 */
using RALROVO.AlarmServer2.Shared.Data;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class MessageTemplateSetRequest
    {
        public MessageTemplate MessageTemplate { get; set; }
    }
}
