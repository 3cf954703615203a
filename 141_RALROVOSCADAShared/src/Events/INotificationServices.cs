using RALROVO.SCADA.Shared.Events;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Events
{
    /// <summary>
    /// Provides a connection between the Events and the RALROVO SCADA Notification kernel.
    /// </summary>
    public interface INotificationServices
    {
        /// <summary>
        /// Queue the e-mail message. Later the mail will be sent via SMTP.
        /// </summary>
        void QueueSendMail(RALROVOMailMessage message);
    }
}
