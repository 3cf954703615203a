/*
 * Plain SMTP connection settings with no defaults, so Port stays 0 and every string stays null
 * until set.
 */
namespace RALROVO.Domain2.Shared.Config {
    public class SmtpConfig {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Sender { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string SecureConnection { get; set; }
    }
}
