using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace RALROVO.StatServer.Shared;

/// <summary>
/// Data pro nastavení služby <see cref="IStatisticsService"/>.
/// </summary>
public class StatisticsServiceSettings
{
        // The original URI string.
        // Is parsed for individual properties on Uri change.
        private string m_OriginalUri;

        // Defaults are applied on usage only to keep track
        // of originalities and care for consistency.
        private bool? m_Enabled;

        /// <summary>
        /// The URI initializing all other values.
        /// URI: "udp://localhost:6000?Enabled=true&amp;Protocol=udp
        /// &amp;ServerName=Production&amp;MaxMessageSize=1024
        /// &amp;SocketSendTimeoutMs=2000"
        /// </summary>
        public string Uri
        {
            get { return m_OriginalUri; }
            set { SetUri(value); }
        }

        /// <summary>
        /// Zda je statistika povolená.
        /// </summary>
        public bool Enabled
        {
            // A null backing field means "not configured"; the getter reports that as disabled.
            get { return m_Enabled ?? false; }
            set { m_Enabled = value; }
        }

        private string m_Protocol;
        /// <summary>
        /// Only "udp" is now supported.
        /// </summary>
        public string Protocol
        {
            get { return m_Protocol ?? "udp"; }
            set { m_Protocol = value; }
        }

        /// <summary>
        /// Host name.
        /// </summary>
        public string Host
        {
            get { return m_Host ?? ""; }
            set { m_Host = value; }
        }
        private string m_Host;

        /// <summary>
        /// Host port.
        /// </summary>
        public int Port
        {
            get { return m_Port ?? 6000; }
            set { m_Port = value; }
        }
        private int? m_Port;

        /// <summary>
        /// Application name and ID string, e.g. "App 1 (Production)".
        /// </summary>
        public string ApplicationNameAndId
        {
            get { return m_ApplicationNameAndId ?? ""; }
            set { m_ApplicationNameAndId = value; }
        }

        /// <summary>
        /// + deprecated
        /// Server name and ID string, e.g. "App 1 (Production)".
        /// </summary>
        [Obsolete("Pouziva se " + nameof(ApplicationNameAndId))]
        public string ServerName
        {
            get { return m_ApplicationNameAndId ?? ""; }
            set { m_ApplicationNameAndId = value; }
        }
        private string m_ApplicationNameAndId;

        /// <summary>
        /// Limits how big the message can be.
        /// Should be between 50 and 1536 bytes.
        /// Setting smaller max size than transferred
        /// messages is not allowed.
        /// Does not include UDP/TCP header size.
        /// </summary>
        public int MaxMessageSize
        {
            get { return m_MaxMessageSize ?? 1024; }
            // Values are clamped to the range 50..1536, so 20 becomes 50 and 4000 becomes 1536.
            set { m_MaxMessageSize = Math.Max(50, Math.Min(value, 1536)); }
        }
        private int? m_MaxMessageSize;

        /// <summary>
        /// Celkový timeout pro jedno volání <see cref="System.Net.Sockets.Socket.Send(byte[])"/>,
        /// výchozí je 2000 ms.
        /// </summary>
        public int SocketSendTimeoutMs
        {
            get { return m_SocketSendTimeoutMs ?? 2000; }
            set { m_SocketSendTimeoutMs = value; }
        }
        private int? m_SocketSendTimeoutMs;

        private void SetUri(string value)
        {
            // The raw string is stored before parsing, so Uri returns it even when parsing later
            // throws.
            m_OriginalUri = value;
            // Check whether this change can result in
            // changing enabled status, only if not already set.
            if (!m_Enabled.HasValue 
                && string.IsNullOrWhiteSpace(m_OriginalUri))
            {
                Enabled = false;
                return;
            }

            // Go on and parse
            try
            {
                var uri = new Uri(m_OriginalUri);
                Protocol = uri.Scheme;
                Host = uri.Host;
                // Uri.Port gives the scheme default, or -1 when the scheme has none; -1 clears
                // Port so that its default applies.
                m_Port = uri.Port != -1 ? uri.Port : (int?)null;

                NameValueCollection queryP = HttpUtility.ParseQueryString(uri.Query);
                for (int i = 0; i < queryP.Count; i++)
                {
                    var key = queryP.GetKey(i);
                    var values = queryP.GetValues(i);
                    if (values == null || values.Length == 0)
                    {
                        continue;
                    }
                    // With a repeated key, the last value wins, for example
                    // "Enabled=false&Enabled=true" gives true.
                    var val = values[values.Length - 1];
                    // Empty values leave the current setting as it was, rather than resetting it.
                    if (string.IsNullOrWhiteSpace(val))
                    {
                        continue;
                    }

                    switch (key)
                    {
                        case nameof(Enabled):
                            // Any value other than "true", in any case, disables statistics.
                            Enabled = string.Equals(val, "true", StringComparison.OrdinalIgnoreCase);
                            break;
                        case nameof(ServerName):
                        case nameof(ApplicationNameAndId):
                            ApplicationNameAndId = val;
                            break;
                        case nameof(Protocol):
                            Protocol = val;
                            // Protocol is assigned before the check, so an unsupported value stays
                            // stored when the exception is raised.
                            if (!string.Equals(Protocol, "udp", StringComparison.OrdinalIgnoreCase))
                            {
                                throw new Exception("Unsupported protocol.");
                            }
                            break;
                        case nameof(MaxMessageSize):
                            int size;
                            // Numbers that cannot be parsed are ignored silently, and the default
                            // still applies.
                            if (int.TryParse(val, out size))
                            {
                                MaxMessageSize = size;
                            }
                            break;
                        case nameof(SocketSendTimeoutMs):
                            int socketSize;
                            if (int.TryParse(val, out socketSize))
                            {
                                SocketSendTimeoutMs = socketSize;
                            }
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                // Every parse failure, including a malformed URI or an unsupported protocol, is
                // wrapped in one exception type. Properties set before the failure keep their new
                // values.
                throw new Exception(
                    "Invalid settings for " + nameof(StatisticsService) + ".", ex);
            }
        }
}
