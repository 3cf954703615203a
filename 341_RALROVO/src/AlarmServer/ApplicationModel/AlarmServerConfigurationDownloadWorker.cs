using RALROVO.AlarmServer.ServerAccess;
using RALROVO.AlarmServer.Shared.Configuration;

namespace RALROVO.AlarmServer.ApplicationModel
{
    /// <summary>
    /// Downloads the alarm server's configuration (alarm points and trees), as the messaging host's loader
    /// (347 AsConfigLoader) does (written from the messaging editor 408's calls).
    /// </summary>
    public class AlarmServerConfigurationDownloadWorker : AlarmServerWorker
    {
        public AlarmServerConfigurationDownloadWorker(AlarmServerClient client)
            : base(client, "alarm server configuration")
        {
        }

        public ServerConfiguration Data { get; private set; }

        protected override void Work()
        {
            Data = Client.DownloadConfiguration();
        }
    }
}
