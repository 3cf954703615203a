/*
 * A mail message held as plain string fields plus a PlainText flag, and a service that queues it
 * for sending.
 */
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Shared.Events
{
	public struct RALROVOMailMessage
	{
		public string To;
		public string From;
		public string Subject;
		public string BodyText;
		public bool PlainText;
		public string ToCc;
		public string ToBcc;
	}

	public interface INotificationServices
	{
		void QueueSendMail(RALROVOMailMessage message);
	}
}
