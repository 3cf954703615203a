/*
 * Sends one fixed server configuration to the alarm server. The constructor keeps the
 * configuration and hands the client, with a label, to the AlarmServerWorker base. Work uploads
 * the kept configuration through the base's Client.
 */
using RALROVO.AlarmServer.ServerAccess;
using RALROVO.AlarmServer.Shared.Configuration;

namespace RALROVO.AlarmServer.ApplicationModel
{
    /// <summary>Uploads the alarm server's configuration (written from 408's calls).</summary>
    public class AlarmServerConfigurationUploadWorker : AlarmServerWorker
    {
        private readonly ServerConfiguration m_Configuration;

        public AlarmServerConfigurationUploadWorker(AlarmServerClient client, ServerConfiguration configuration)
            : base(client, "alarm server configuration")
        {
            m_Configuration = configuration;
        }

        protected override void Work()
        {
            Client.UploadConfiguration(m_Configuration);
        }
    }
}
