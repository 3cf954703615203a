/*
 * Message template record whose id, creation time and last change time are nullable, so an
 * instance can exist before any is set.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.Data
{
    public class MessageTemplate
    {
        public Nullable<Guid> MessageTemplateId { get; set; }
        public Nullable<DateTime> LastChange { get; set; }
        public Nullable<DateTime> Created { get; set; }

        public string Name { get; set; }
        public string Template { get; set; }
        public string Description { get; set; }
    }
}
