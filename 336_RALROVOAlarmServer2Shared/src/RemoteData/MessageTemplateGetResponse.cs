/*
 * Lists message templates; the list starts empty rather than null.
 */
using System.Collections.Generic;
using RALROVO.AlarmServer2.Shared.Data;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class MessageTemplateGetResponse
    {
        public List<MessageTemplate> MessageTemplates { get; set; }

        public MessageTemplateGetResponse()
        {
            MessageTemplates = new List<MessageTemplate>();
        }
    }
}
