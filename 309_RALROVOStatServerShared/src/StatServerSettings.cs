using System;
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

        public StatServerSettings(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                Enabled = false;
                return;
            }

            try
            {
                var uri = new Uri(url);
                var httpUtility = HttpUtility.ParseQueryString(uri.Query);

                // Statistics stay off unless the query says Enabled=true, in any letter case.
                Enabled = string.Equals(httpUtility["Enabled"], "true", StringComparison.OrdinalIgnoreCase);
                ServerName = httpUtility["ServerName"];

                Protocol = uri.Scheme;
                if (!string.Equals(Protocol, "udp", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Unsupported protocol.");
                }

                Host = uri.Host;
                Port = uri.Port;

                if (!Int32.TryParse(httpUtility["MaxMessageSize"], out MaxMessageSize))
                {
                    MaxMessageSize = 1024;
                }

                // Clamps the size to 50..1536 bytes, with 1024 when the parameter is missing or
                // not a number; for example 2000 becomes 1536.
                MaxMessageSize = Math.Max(50, Math.Min(MaxMessageSize, 1536));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Invalid StatServer Uri: {0}", url), ex);
            }
        }   
    }
}
