/*
 * Reads the smtpConfig section of the application configuration and exposes host, port, sender,
 * credentials and a secure-connection setting as properties. GetConfiguration never returns null;
 * when no matching section is registered, it returns a fresh empty section.
 */
using System.Configuration;

namespace RALROVO.Domain2.Shared.Config
{
    /// <summary>
    /// Configuration of service section
    /// </summary>
    public class SmtpConfigSection : ConfigurationSection
    {
        /// <summary>
        /// Get configuration
        /// </summary>
        /// <returns></returns>
        public static SmtpConfigSection GetConfiguration()
        {
            // The as-cast gives null both when the section is absent and when it is registered
            // with another type, and both cases fall through to the empty section.
            var config = ConfigurationManager.GetSection("smtpConfig") as SmtpConfigSection;
            if (config != null)
                return config;

            return new SmtpConfigSection();
        }

        /// <summary>
        /// Host
        /// </summary>
        [ConfigurationProperty("host", IsRequired = true)]
        public string Host { get { return this["host"] as string; } }

        /// <summary>
        /// Port
        /// </summary>
        [ConfigurationProperty("port", IsRequired = true)]
        public int Port { get { return int.Parse(this["port"].ToString()); } }

        [ConfigurationProperty("sender", IsRequired = true)]
        public string Sender { get { return this["sender"] as string; } }

        [ConfigurationProperty("username", IsRequired = true)]
        public string Username { get { return this["username"] as string; } }

        [ConfigurationProperty("password", IsRequired = true)]
        public string Password { get { return this["password"] as string; } }

        /// <summary>
        /// Kept as a string rather than a bool, so callers must interpret the text themselves.
        /// </summary>
        [ConfigurationProperty("secureConnection", IsRequired = true)]
        public string SecureConnection { get { return this["secureConnection"] as string; } }
    }
}
