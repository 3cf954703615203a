using RALROVO.AlarmServer.DataModel.Data;
using RALROVO.ApplicationModel;
using RALROVO.Core.Access.Server;
using RALROVO.JalmeDor.Domain.Client;
using CoreServerIdentity = RALROVO.Core.Access.Server.ServerIdentity;
using DialogServerIdentity = RALROVO.Dialogs.Wpf.ServerIdentity;

namespace RALROVO.AlarmServer.ApplicationModel
{
    /// <summary>
    /// Reads the domain's users and groups for the messaging editor (408's worker never came;
    /// written from its call): logged in at the domain server of the connection profile through 360's
    /// editor client, as the alarm-server editors read the domain.
    /// </summary>
    public class DomainServerConfigurationDownloadWorker : WorkItem
    {
        private readonly DialogServerIdentity m_Identity;

        public DomainServerConfigurationDownloadWorker(DialogServerIdentity identity)
            : base("domain server configuration")
        {
            m_Identity = identity;
        }

        public DomainServerConfiguration ParsedData { get; private set; }

        protected override void Work()
        {
            using (var client = new DomainServerEditorClient(new CoreServerIdentity(m_Identity.Address, m_Identity.UserName,
                new PasswordEntry(PasswordEncoding.ClearText, m_Identity.Password))))
            {
                ParsedData = new DomainServerConfiguration(client.GetAllUsers(), client.GetAllGroups(false));
            }
        }
    }
}
