/*
 * Plain data holders: MailInfo carries one message's addressing, text and SMTP connection
 * settings, and QueuedMailInfo pairs such a message with a counter that starts at zero when built
 * empty.
 */
namespace RALROVO.AlvoTix.AlarmsRepository.Configuration {
	internal class MailInfo {		
		public string To;
		public string From;
		public string Subject;
		public string Text;

		public string SmtpUser;
        public string SmtpPassword;

		public string SmtpServer;
		public int SmtpPort;
        public bool SmtpEnableSsl;
		public System.Net.SecurityProtocolType SmtpSecurityProtocolType;
	}

	internal class QueuedMailInfo {
		public MailInfo Mail;
		public int Counter;

		public QueuedMailInfo() {
			Mail = new MailInfo();
			Counter = 0;
		}

		public QueuedMailInfo(MailInfo mail, int counter) {
			Mail = mail;
			Counter = counter;
		}
	}
}
