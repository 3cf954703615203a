/*
 * Holds a project's alarm server settings: URL, credentials, maximum queue length, optional file
 * overflow buffers and their path and size, communication timeout and a tree root path.
 * LoadConfigurationAsync reads them from the project's "alrsvrconfig" file through the server
 * environment's storage. It returns null when the file is absent and throws when the file is
 * empty, cannot be read as this root, or holds a URL that Uri rejects. ReadFrom first checks the
 * saved project id against the one given at construction, then reads each element, falling back to
 * the constructor's default when it is missing. WriteTo emits the same names in the same order, so
 * the two methods must change together.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Persistence.Storage;
using System;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
	[SerializationGuidAttribute("2CCB7DFA-3AD2-4A6A-91D5-4A7DB7C7CB64")]
	public class ProjectAlarmServerConfiguration : IRalrovoSerializable
	{
		/// <summary>
		/// Namespace of the root, the projId attribute and every element except the credentials
		/// object, which uses its own auth namespace.
		/// </summary>
		public const string ProjectAlarmServerConfigurationXmlNamespace = "http://dev.jalmedor.eu/scada/alarm-server-config";

		/// <summary>
		/// Default URL, used both by the constructor and as the fallback when ReadFrom finds no url
		/// element.
		/// </summary>
		private const string DefaultAlarmServerUrl = "http://localhost:8511/JalmeDorAlarmServer";

		/// <summary>
		/// Fixed at construction with no setter, so ReadFrom can only compare against it, never
		/// change it.
		/// </summary>
		private Guid m_ProjectId;

		private string m_Url;

		private ServerCredentials m_Credentials;

		/// <summary>
		/// 2000 by default, both in the constructor and on read.
		/// </summary>
		private int m_MaxAlarmQueueLength;

		private bool m_FileOverflowBuffersEnabled;

		private string m_OverflowBuffersPath;

		/// <summary>
		/// 50000 by default, both in the constructor and on read.
		/// </summary>
		private int m_FileOverflowBuffersMaxSize;

		private TimeSpan m_CommunicationTimeout;

		private string m_AlarmServerTreeRootPath;

		/// <summary>
		/// Given only through the two-argument constructor and never saved; the one-argument
		/// constructor leaves it null.
		/// </summary>
		private IServerEnvironment m_ServerEnvironment;

		public Guid ProjectId
		{
			get
			{
				return m_ProjectId;
			}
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
		/// An instance field initializer runs before any constructor body, so it is already 30
		/// seconds when the constructor and ReadFrom use it.
		/// </summary>
		TimeSpan m_DefaultCommTimeout = TimeSpan.FromSeconds(30);

		public ProjectAlarmServerConfiguration(Guid projectId, IServerEnvironment serverEnvironment)
		{
			m_ProjectId = projectId;

			m_Url = DefaultAlarmServerUrl;
			m_Credentials = new ServerCredentials("admin", new PasswordEntry(PasswordEncoding.ClearText, "<password>"));
			m_ServerEnvironment = serverEnvironment;
			m_MaxAlarmQueueLength = 2000;
			m_FileOverflowBuffersEnabled = false;
			m_OverflowBuffersPath = String.Empty;
			m_CommunicationTimeout = m_DefaultCommTimeout;
			m_FileOverflowBuffersMaxSize = 50000;
			m_AlarmServerTreeRootPath = String.Empty;
		}

		public static async Task<ProjectAlarmServerConfiguration> LoadConfigurationAsync(Guid projectId, IServerEnvironment serverEnvironment)
		{
			// The file is addressed by project id plus the fixed name "alrsvrconfig"; this method
			// uses that same name to load a project's settings.
			LoadFileResult loadFileResult = await serverEnvironment.Storage.LoadFileAsync(ScadaDataId.ForProjectFile(projectId, "alrsvrconfig"));
			if (loadFileResult.Exists)
			{
				if (loadFileResult.HasData)
				{
					RalrovoXmlSerializer reader = new RalrovoXmlSerializer(loadFileResult.File.FileStream);
					// Passes projectId and serverEnvironment along with the namespace and root
					// name. A null result is reported as bad format.
					var configuration = reader.ReadRoot<ProjectAlarmServerConfiguration>(ProjectAlarmServerConfigurationXmlNamespace, "projectAlrSvrConfig", projectId, serverEnvironment);
					if (configuration == null)
					{
						throw new ApplicationException(String.Format("AlarmServer configuration has bad format for project '{0}'.", projectId));
					}

					try
					{
						// The Uri is built only to validate: a malformed, relative or null URL
						// throws and is rewrapped with the project id. For example,
						// "server/alarms" fails because it has no scheme.
						var uri = new Uri(configuration.Url);
					}
					catch (Exception exc)
					{
						throw new ApplicationException(String.Format("AlarmServer configuration for project '{0}' contains invalid URL '{1}'.", projectId, configuration.Url), exc);
					}

					return configuration;
				}
				else
				{
					// An existing but empty file is an error rather than a reason to use defaults.
					throw new ApplicationException(String.Format("AlarmServer configuration is empty for project '{0}'.", projectId));
				}
			}

			// A missing file yields null, not a default configuration; callers must handle that.
			return null;
		}

		#region IRalrovoSerializable Members

		/// <summary>
		/// Taken from the SerializationGuid attribute on the runtime type, so a subclass reports
		/// its own id if it carries the attribute.
		/// </summary>
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public string DefaultName
		{
			get { return "projectAlrSvrConfig"; }
		}

		public void ReadFrom(IReader reader)
		{
			// A project id that does not match aborts the read before any other field is changed.
			Guid xProjId = reader.ReadValueAsAttribute<Guid>(ProjectAlarmServerConfigurationXmlNamespace, "projId", Guid.Empty);
			if (m_ProjectId != xProjId)
			{
				throw new ArgumentException("Bad projId in the hw configuration settings of the project: ", m_ProjectId.ToString());
			}

			m_Url = reader.ReadValueAsElement<string>(ProjectAlarmServerConfigurationXmlNamespace, "url", DefaultAlarmServerUrl);
			m_Credentials = reader.ReadObject<ServerCredentials>("http://dev.jalmedor.eu/auth", "cred");
			m_MaxAlarmQueueLength = reader.ReadValueAsElement<int>(ProjectAlarmServerConfigurationXmlNamespace, "maxQueueLen", 2000);
			m_FileOverflowBuffersEnabled = reader.ReadValueAsElement<bool>(ProjectAlarmServerConfigurationXmlNamespace, "overflowBuffersEnabled", false);
			m_OverflowBuffersPath = reader.ReadValueAsElement<string>(ProjectAlarmServerConfigurationXmlNamespace, "overflowBuffersPath", String.Empty);
			m_FileOverflowBuffersMaxSize = reader.ReadValueAsElement<int>(ProjectAlarmServerConfigurationXmlNamespace, "overflowBuffersMaxSize", 50000);
			// A missing element gives the 30-second default.
			m_CommunicationTimeout = reader.ReadValueAsElement<TimeSpan>(ProjectAlarmServerConfigurationXmlNamespace, "commTimeout", m_DefaultCommTimeout);
			m_AlarmServerTreeRootPath = reader.ReadValueAsElement<string>(ProjectAlarmServerConfigurationXmlNamespace, "alarmServerTreeRootPath", String.Empty);
		}

		public void WriteTo(IWriter writer)
		{
			// projId is written first as an attribute because ReadFrom checks it before anything
			// else.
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
		#endregion
	}
}
