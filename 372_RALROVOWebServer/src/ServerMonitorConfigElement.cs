using System.Configuration;

namespace RALROVO.Core.ServerMonitor
{
    /// <summary>
    /// The "serverMonitoring" element: id of the monitored values store and the administrator
    /// credentials that may read it (what TransparentBumperHttpHandler and MonitoringStatusCallback read).
    /// </summary>
    public class ServerMonitorConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("monitorId", IsRequired = true)]
        public string MonitorId
        {
            get { return (string)this["monitorId"]; }
        }

        [ConfigurationProperty("userName", IsRequired = true)]
        public string UserName
        {
            get { return (string)this["userName"]; }
        }

        [ConfigurationProperty("password", IsRequired = true)]
        public string Password
        {
            get { return (string)this["password"]; }
        }
    }
}
