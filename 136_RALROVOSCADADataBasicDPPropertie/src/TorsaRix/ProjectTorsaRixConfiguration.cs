/*
 * Holds one project's connection and buffering settings for the TorsaRix server and stores them as
 * XML in a project file. A new instance starts from the connection defaults set in the
 * constructor. LoadConfigurationAsync reads the stored file and passes it to the XML serializer
 * with this type's namespace and root name. ReadFrom and WriteTo map each setting to a named
 * element, with the project Id written as an attribute. The engine reads these properties when it
 * builds its client, and it may overwrite the two record limits on this same object.
 */
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;
using System;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
    /// <summary>
    /// Persisted per project as "torsarixconfig"; the element names written in WriteTo must match
    /// those read in ReadFrom, or saved settings fall back to defaults on load.
    /// </summary>
    [SerializationGuid("F703741F-7C7E-4C17-AE18-882A1F447D14")]
    [Obsolete("Postupne prejdeme na TorsaRixConfigurationProfile")]
    public class ProjectTorsaRixConfiguration : IRalrovoSerializable
    {
        /// <summary>
        /// Used by the constructor, and by ReadFrom as the fallback when the url element is absent.
        /// </summary>
        private const string DefaultTorsaRixServerUrl = "http://localhost:9876/TorsaRixAccess";

        //saves
        private Project m_Project;
        private string m_Url;
        private string m_UserName;
        private PasswordEntry m_Password;
        /// <summary>
        /// The constructor does not set this or MaxValueRecordsQueueLength, so a new instance
        /// starts with 0 in both. The engine constructor replaces a value of 50 or less here with
        /// 500, and a queue length of 500 or less with 5000.
        /// </summary>
        private int m_MaxValueRecordsInOneSave;
        private int m_MaxValueRecordsQueueLength;
        /// <summary>
        /// Overflow spilling happens only when this is true and PathForOverflowBuffers is
        /// non-empty. The engine then keeps the buffer in a per-project subfolder of that path.
        /// </summary>
        private bool m_FileOverflowBuffersEnabled;
        private string m_OverflowBuffersPath;
        /// <summary>
        /// Passed unchanged to the file buffer as its size limit. ReadFrom falls back to 50000.
        /// </summary>
        private int m_OverflowBuffersMaxSize;
        private TimeSpan m_CommunicationTimeout;
        /// <summary>
        /// When true, the engine registers no properties, so nothing is queued or sent for this
        /// project.
        /// </summary>
        private bool m_ReadOnly;

        private bool m_AsyncGetDataUnsupported;

        public Project Project { get { return m_Project; } }
        public string Url { get { return m_Url; } set { m_Url = value; } }
        public string UserName { get { return m_UserName; } set { m_UserName = value; } }
        public PasswordEntry Password { get { return m_Password; } set { m_Password = value; } }
        public int MaxValueRecordsInOneSave { get { return m_MaxValueRecordsInOneSave; } set { m_MaxValueRecordsInOneSave = value; } }
        public int MaxValueRecordsQueueLength { get { return m_MaxValueRecordsQueueLength; } set { m_MaxValueRecordsQueueLength = value; } }
        public bool FileOverflowBuffersEnabled { get { return m_FileOverflowBuffersEnabled; } set { m_FileOverflowBuffersEnabled = value; } }
        public string PathForOverflowBuffers { get { return m_OverflowBuffersPath; } set { m_OverflowBuffersPath = value; } }
        public int OverflowBuffersMaxSize { get { return m_OverflowBuffersMaxSize; } set { m_OverflowBuffersMaxSize = value; } }
        public TimeSpan CommunicationTimeout { get { return m_CommunicationTimeout; } set { m_CommunicationTimeout = value; } }
        public bool ReadOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }

        public bool AsyncGetDataUnsupported { get { return m_AsyncGetDataUnsupported; } set { m_AsyncGetDataUnsupported = value; } }


        public ProjectTorsaRixConfiguration(Project project) : this(project, null)
        {
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this 30-second value is already
        /// set when the constructor copies it into m_CommunicationTimeout. ReadFrom also uses it as
        /// the fallback for commTimeout.
        /// </summary>
        private TimeSpan m_DefaultCommTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Sets only the connection defaults: the default URL, a default user name, a plain-text
        /// default password and a 30 s timeout. The record limits and overflow settings stay at
        /// zero, false or null until ReadFrom or a setter changes them.
        /// </summary>
        public ProjectTorsaRixConfiguration(Project project, IServerEnvironment serverEnvironment)
        {
            m_Project = project;
            m_Url = DefaultTorsaRixServerUrl;
            m_UserName = "root";
            m_Password = new PasswordEntry(PasswordEncoding.PlainText, "root");
            m_CommunicationTimeout = m_DefaultCommTimeout;
        }

        /// <summary>
        /// Returns null when the project file is missing or empty, so callers need their own
        /// fallback in that case. Otherwise it deserializes the root element in this type's
        /// namespace and passes project and serverEnvironment to ReadRoot.
        /// </summary>
        public static async Task<ProjectTorsaRixConfiguration> LoadConfigurationAsync(Project project, IServerEnvironment serverEnvironment)
        {
            LoadFileResult dbConfigFileResult = await serverEnvironment.Storage.LoadFileAsync(ScadaDataId.ForProjectFile(project.Id, "torsarixconfig"));
            if (dbConfigFileResult.ExistsAndNotEmpty)
            {
                var reader = new RalrovoXmlSerializer(dbConfigFileResult.File.FileStream);
                return reader.ReadRoot<ProjectTorsaRixConfiguration>(ProjectTorsaRixConfigurationXmlNamespace, "projectTorsaRixConfig", project, serverEnvironment);
            }
            return null;
        }


        #region IRalrovoSerializable Members

        /// <summary>
        /// Taken from the SerializationGuid attribute on the runtime type, so the id does not
        /// depend on the class name.
        /// </summary>
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        public const string ProjectTorsaRixConfigurationXmlNamespace = "http://dev.jalmedor.eu/scada/torsarix-config";

        /// <summary>
        /// Same root element name that LoadConfigurationAsync passes to ReadRoot.
        /// </summary>
        public string DefaultName { get { return "projectTorsaRixConfig"; } }

        /// <summary>
        /// A missing element falls back to the value given here, not to the constructor defaults.
        /// For example, an absent userName yields "admin", an absent maxSaveCount yields 500 and an
        /// absent maxQueueLen yields 2000.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Guid projId = reader.ReadValueAsAttribute<Guid>(ProjectTorsaRixConfigurationXmlNamespace, "projId", Guid.Empty);
            // The stored project Id must equal the Id of the project this instance was built for.
            // A file that belongs to another project throws ArgumentException instead of loading.
            if(m_Project.Id != projId)
            {
                throw new ArgumentException("Bad projId in the hw configuration settings of the project: ", m_Project.Name);
            }

            m_Url = reader.ReadValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "url", DefaultTorsaRixServerUrl);
            m_UserName = reader.ReadValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "userName", "admin");
            // Unlike the other settings, the password is read as a nested object and is given no
            // fallback value.
            m_Password = reader.ReadObject<PasswordEntry>(ProjectTorsaRixConfigurationXmlNamespace, "password");
            m_MaxValueRecordsInOneSave = reader.ReadValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "maxSaveCount", 500);
            m_MaxValueRecordsQueueLength = reader.ReadValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "maxQueueLen", 2000);
            m_FileOverflowBuffersEnabled = reader.ReadValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersEnabled", false);
            m_OverflowBuffersPath = reader.ReadValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersPath", String.Empty);
            m_OverflowBuffersMaxSize = reader.ReadValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersMaxSize", 50000);
            // A missing commTimeout keeps the 30-second default.
            m_CommunicationTimeout = reader.ReadValueAsElement<TimeSpan>(ProjectTorsaRixConfigurationXmlNamespace, "commTimeout", m_DefaultCommTimeout);
            m_ReadOnly = reader.ReadValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "readOnly", false);

            m_AsyncGetDataUnsupported = reader.ReadValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "asyncGetDataUnsupported", false);
        }

        /// <summary>
        /// Writes every setting that ReadFrom reads, with the project Id as an attribute and the
        /// password as a nested object. When adding a setting, add it to both methods under the
        /// same element name.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>(ProjectTorsaRixConfigurationXmlNamespace, "projId", m_Project.Id);

            writer.WriteValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "url", m_Url);
            writer.WriteValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "userName", m_UserName);
            writer.WriteObject(ProjectTorsaRixConfigurationXmlNamespace, "password", m_Password);
            writer.WriteValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "maxSaveCount", m_MaxValueRecordsInOneSave);
            writer.WriteValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "maxQueueLen", m_MaxValueRecordsQueueLength);
            writer.WriteValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersEnabled", m_FileOverflowBuffersEnabled);
            writer.WriteValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersPath", m_OverflowBuffersPath);
            writer.WriteValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersMaxSize", m_OverflowBuffersMaxSize);
            writer.WriteValueAsElement<TimeSpan>(ProjectTorsaRixConfigurationXmlNamespace, "commTimeout", m_CommunicationTimeout);
            writer.WriteValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "readOnly", m_ReadOnly);

            writer.WriteValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "asyncGetDataUnsupported", m_AsyncGetDataUnsupported);
        }

        #endregion
    }
}
