using System;
using System.Collections.Specialized;
using System.Web;


namespace RALROVO.StatServer.Shared
{
    public class StatServerSettings
    {
        public bool Enabled;
        public string Protocol;
        public string Host;
        public int Port;
        public string ServerName;
        public int MaxMessageSize;
        public int SocketSendTimeoutMs;

        public StatServerSettings(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                Enabled = false;
                return;
            }

            try
            {
                Uri uri = new Uri(url);
                NameValueCollection qrys = HttpUtility.ParseQueryString(uri.Query);

                // Only a case-insensitive "true" enables; a missing or different value disables,
                // but the rest of the URI is still parsed and validated.
                Enabled = String.Equals(qrys["Enabled"], "true", StringComparison.OrdinalIgnoreCase);
                ServerName = qrys["ServerName"];

                Protocol = uri.Scheme;
                // Thrown inside the try, so the caller sees it wrapped in the "Invalid StatServer
                // Uri" exception.
                if (!String.Equals(Protocol, "udp", StringComparison.OrdinalIgnoreCase))
                    throw new Exception("Unsupported protocol.");

                Host = uri.Host;
                // For a scheme with no default port, such as udp, the Port is -1 when the URI
                // gives none.
                Port = uri.Port;
                if (!Int32.TryParse(qrys["MaxMessageSize"], out MaxMessageSize))
                    MaxMessageSize = 1024;

                // A missing or non-numeric value first becomes 1024; the result is then clamped,
                // so 5000 becomes 1536 and 10 becomes 50.
                MaxMessageSize = Math.Max(50 /*message without any entry*/, Math.Min(MaxMessageSize, 1536));

                // The timeout is not clamped; any parsed integer is kept as given.
                if (!Int32.TryParse(qrys["SocketSendTimeoutMs"], out SocketSendTimeoutMs))
                    SocketSendTimeoutMs = 2000;
            }
            catch (Exception e)
            {
                throw new Exception($"Invalid StatServer Uri: {url}", e);
            }
        }

    }
}
