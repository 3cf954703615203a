using System;

namespace RALROVO.NetCore.SCADA.Server.Configuration
{
    /// <summary>
    /// Settings for reaching the notification service; the constructor gives every property a
    /// default, so a freshly built instance is usable without further setup.
    /// </summary>
    public class NotificationGateConfig
    {
        public NotificationGateConfig()
        {
            // Null means no default SMTP channel is chosen.
            this.DefaultSmtpChannel = null;
            this.Uri = "http://localhost:18512/";
            this.Timeout = TimeSpan.FromMinutes(1);
        }
        /// <summary>
        /// SMTP channel.
        /// </summary>
        public string DefaultSmtpChannel { get; set; }

        /// <summary>
        /// Service uri.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Timeout of service connect.
        /// </summary>
        public TimeSpan Timeout { get; set; }
    }
}
