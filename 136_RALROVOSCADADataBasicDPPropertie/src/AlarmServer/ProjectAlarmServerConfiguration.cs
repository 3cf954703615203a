/*
 * Holds a project's alarm server connection settings and persists them as XML: URL, credentials,
 * queue length, overflow buffer options, communication timeout and tree root path.
 * LoadConfigurationAsync reads the project's "alrsvrconfig" file from server storage and
 * deserializes it through ReadFrom, and it returns null when the file is missing or empty.
 * ReadFrom refuses data whose stored project Id differs from the instance's Id. WriteTo uses the
 * same names as ReadFrom, and ReadFrom's fallbacks match the constructor defaults, so missing
 * elements read back as a fresh instance would have them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
    [SerializationGuidAttribute("2CCB7DFA-3AD2-4A6A-91D5-4A7DB7C7CB64")]
    public class ProjectAlarmServerConfiguration : IRalrovoSerializable
    {
        /// <summary>
        /// Used both by the constructor and as ReadFrom's fallback when the url element is missing.
        /// </summary>
        private const string DefaultAlarmServerUrl = "http://localhost:8511/JalmeDorAlarmServer";

        /// <summary>
        /// Namespace for every item except the credentials, which use the separate auth namespace.
        /// </summary>
        public const string ProjectAlarmServerConfigurationXmlNamespace = @"http://dev.jalmedor.eu/scada/alarm-server-config";

        private Guid m_ProjectId;
        private string m_Url;
        private ServerCredentials m_Credentials;
        private int m_MaxAlarmQueueLength;
        private bool m_FileOverflowBuffersEnabled;
        private string m_OverflowBuffersPath;
        private int m_FileOverflowBuffersMaxSize;
        private TimeSpan m_CommunicationTimeout;
        private string m_AlarmServerTreeRootPath;
        /// <summary>
        /// Set only by the constructor, and null when the single-argument constructor is used.
        /// </summary>
        private IServerEnvironment m_ServerEnvironment;

        public Guid ProjectId
        {
            get { return m_ProjectId; }
        }

        public string Url
        {
            get { return m_Url; }
            set { m_Url = value; }
        }

        public ServerCredentials Credentials
        {
            get { return m_Credentials; }
            set { m_Credentials = value; }
        }

        public int MaxAlarmQueueLength
        {
            get { return m_MaxAlarmQueueLength; }
            set { m_MaxAlarmQueueLength = value; }
        }

        public bool FileOverflowBuffersEnabled
        {
            get { return m_FileOverflowBuffersEnabled; }
            set { m_FileOverflowBuffersEnabled = value; }
        }

        public string OverflowBuffersPath
        {
            get { return m_OverflowBuffersPath; }
            set { m_OverflowBuffersPath = value; }
        }

        public int FileOverflowBuffersMaxSize
        {
            get { return m_FileOverflowBuffersMaxSize; }
            set { m_FileOverflowBuffersMaxSize = value; }
        }

        public TimeSpan CommunicationTimeout
        {
            get { return m_CommunicationTimeout; }
            set { m_CommunicationTimeout = value; }
        }

        public string AlarmServerTreeRootPath
        {
            get { return m_AlarmServerTreeRootPath; }
            set { m_AlarmServerTreeRootPath = value; }
        }

        public ProjectAlarmServerConfiguration(Guid projectId)
            : this(projectId, null)
        {
        }

        /// <summary>
        /// Field initializers run before any constructor body, so this is already 30 seconds when
        /// the constructor and ReadFrom use it as the timeout default.
        /// </summary>
        private TimeSpan m_DefaultCommTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Defaults: a queue length of 2000, file overflow buffers disabled, a buffer size of
        /// 50000, a 30-second timeout, and empty buffer and tree root paths. These match ReadFrom's
        /// fallback values.
        /// </summary>
        public ProjectAlarmServerConfiguration(Guid projectId, IServerEnvironment serverEnvironment)
        {
            m_ProjectId = projectId;
            m_Url = DefaultAlarmServerUrl;
            m_Credentials = new ServerCredentials("admin", new PasswordEntry(PasswordEncoding.Plain, "rw"));
            m_ServerEnvironment = serverEnvironment;
            m_MaxAlarmQueueLength = 2000;
            m_FileOverflowBuffersEnabled = false;
            m_OverflowBuffersPath = string.Empty;
            m_CommunicationTimeout = m_DefaultCommTimeout;
            m_FileOverflowBuffersMaxSize = 50000;
            m_AlarmServerTreeRootPath = string.Empty;
        }

        public static async Task<ProjectAlarmServerConfiguration> LoadConfigurationAsync(Guid projectId, IServerEnvironment serverEnvironment)
        {
            // The storage id is built from the project Id and the fixed file name "alrsvrconfig",
            // so each project has at most one such file.
            var loadResult = await serverEnvironment.Storage.LoadFileAsync(ScadaDataId.ForProjectFile(projectId, "alrsvrconfig"), default(LoadFileOptions));
            if (loadResult.ExistsAndNotEmpty)
            {
                var reader = new RalrovoXmlSerializer(loadResult.File.FileStream, null);
                // The root name "projectAlrSvrConfig" matches DefaultName. The project Id and
                // environment are passed along to ReadRoot.
                return reader.ReadRoot<ProjectAlarmServerConfiguration>(ProjectAlarmServerConfigurationXmlNamespace, "projectAlrSvrConfig", projectId, serverEnvironment);
            }

            // Null means no stored configuration, and the caller has to decide on defaults.
            return null;
        }

        #region Implementation of IRalrovoSerializable
        /// <summary>
        /// Read from the SerializationGuid attribute of the runtime type.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public string DefaultName
        {
            get { return "projectAlrSvrConfig"; }
        }

        /// <summary>
        /// The projId attribute is read first and defaults to Guid.Empty. A missing attribute
        /// therefore fails the check below unless the instance's Id is also empty. On a mismatch,
        /// for example data for project A read into an instance for project B, the method throws
        /// before any field is changed.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Guid projId = reader.ReadValueAsAttribute<Guid>(ProjectAlarmServerConfigurationXmlNamespace, "projId", Guid.Empty);
            if (m_ProjectId != projId)
            {
                throw new ArgumentException("Bad projId in the hw configuration settings of the project: ", m_ProjectId.ToString());
            }
            // Each element below falls back to its constructor default when it is absent.
            m_Url = reader.ReadValueAsElement<string>(ProjectAlarmServerConfigurationXmlNamespace, "url", DefaultAlarmServerUrl);
            // Credentials have no fallback and come from the separate auth namespace.
            m_Credentials = reader.ReadObject<ServerCredentials>("http://dev.jalmedor.eu/auth", "cred");
            m_MaxAlarmQueueLength = reader.ReadValueAsElement<int>(ProjectAlarmServerConfigurationXmlNamespace, "maxQueueLen", 2000);
            m_FileOverflowBuffersEnabled = reader.ReadValueAsElement<bool>(ProjectAlarmServerConfigurationXmlNamespace, "overflowBuffersEnabled", false);
            m_OverflowBuffersPath = reader.ReadValueAsElement<string>(ProjectAlarmServerConfigurationXmlNamespace, "overflowBuffersPath", string.Empty);
            m_FileOverflowBuffersMaxSize = reader.ReadValueAsElement<int>(ProjectAlarmServerConfigurationXmlNamespace, "overflowBuffersMaxSize", 50000);
            m_CommunicationTimeout = reader.ReadValueAsElement<TimeSpan>(ProjectAlarmServerConfigurationXmlNamespace, "commTimeout", m_DefaultCommTimeout);
            m_AlarmServerTreeRootPath = reader.ReadValueAsElement<string>(ProjectAlarmServerConfigurationXmlNamespace, "alarmServerTreeRootPath", string.Empty);
        }

        /// <summary>
        /// Writes projId as an attribute and then each setting as an element, under the same names
        /// ReadFrom expects, so a written configuration reads back unchanged.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ProjectAlarmServerConfigurationXmlNamespace, "projId", m_ProjectId);
            writer.WriteValueAsElement(ProjectAlarmServerConfigurationXmlNamespace, "url", m_Url);
            writer.WriteObject("http://dev.jalmedor.eu/auth", "cred", m_Credentials);
            writer.WriteValueAsElement(ProjectAlarmServerConfigurationXmlNamespace, "maxQueueLen", m_MaxAlarmQueueLength);
            writer.WriteValueAsElement(ProjectAlarmServerConfigurationXmlNamespace, "overflowBuffersEnabled", m_FileOverflowBuffersEnabled);
            writer.WriteValueAsElement(ProjectAlarmServerConfigurationXmlNamespace, "overflowBuffersPath", m_OverflowBuffersPath);
            writer.WriteValueAsElement(ProjectAlarmServerConfigurationXmlNamespace, "overflowBuffersMaxSize", m_FileOverflowBuffersMaxSize);
            writer.WriteValueAsElement(ProjectAlarmServerConfigurationXmlNamespace, "commTimeout", m_CommunicationTimeout);
            writer.WriteValueAsElement(ProjectAlarmServerConfigurationXmlNamespace, "alarmServerTreeRootPath", m_AlarmServerTreeRootPath);
        }
        #endregion // Implementation of IRalrovoSerializable
    }
}
