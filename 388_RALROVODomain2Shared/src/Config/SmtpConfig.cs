/*
 * SMTP connection settings with no constructor defaults, so Port starts at 0 and every string,
 * SecureConnection included, starts null.
 */
namespace RALROVO.Domain2.Shared.Config
{
    public class SmtpConfig
    {
        public SmtpConfig()
        {
        }

        public string Host { set; get; }

        public int Port { set; get; }

        public string Sender { set; get; }

        public string Username { set; get; }

        public string Password { set; get; }

        public string SecureConnection { set; get; }
    }
}
