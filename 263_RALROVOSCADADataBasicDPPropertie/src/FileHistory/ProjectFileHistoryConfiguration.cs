/*
 * Holds a project's file-history settings and moves them to and from the project's stored XML
 * file. LoadConfiguration fetches the "filehistoryconfig" project file through the server storage
 * and has the XML serializer build an instance, which calls ReadFrom; WriteTo writes the same
 * element names back. ReadFrom checks that the stored project id matches the project the instance
 * was created for and fills missing elements with defaults. The resulting values then set up the
 * writer, the save interval and the overflow buffer in ProjectFileHistoryEngine.
 */
using System;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Persistence.Storage;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
    /// <summary>
    /// TypeId reads this GUID back through SerializationGuidAttribute.GetTypeGuid.
    /// </summary>
    [SerializationGuid("C83A07EA-88FC-4DC4-8DB6-2960406665E0")]
    public class ProjectFileHistoryConfiguration : IRalrovoSerializable
    {
        /// <summary>
        /// How much time a single history file covers; it decides the file name pattern and the
        /// range checked when reading.
        /// </summary>
        public enum FileCreationPeriod { Hour, Day, Month, Year }

        /// <summary>
        /// Namespace used for the root element and for every attribute and element that ReadFrom
        /// and WriteTo handle.
        /// </summary>
        public const string ProjectTorsaRixConfigurationXmlNamespace = "http://dev.vendor.example/scada/file-history-config";

        private Project m_Project;
        private string m_Path;
        private int m_MaxValueRecordsQueueLength;
        private bool m_FileOverflowBuffersEnabled;
        private string m_OverflowBuffersPath;
        private int m_OverflowBuffersMaxSize;
        private bool m_ForceUseLocalTime;
        private TimeSpan m_SaveInterval;
        private FileCreationPeriod m_SingleFilePeriod;
        private bool m_UseLegacyRcId;
        private bool m_ReadOnly;
        private IServerEnvironment m_ServerEnvironment;

        public Project Project => m_Project;
        public string Path { get => m_Path; set => m_Path = value; }
        public int MaxValueRecordsQueueLength { get => m_MaxValueRecordsQueueLength; set => m_MaxValueRecordsQueueLength = value; }
        public bool FileOverflowBuffersEnabled { get => m_FileOverflowBuffersEnabled; set => m_FileOverflowBuffersEnabled = value; }
        public string PathForOverflowBuffers { get => m_OverflowBuffersPath; set => m_OverflowBuffersPath = value; }
        public int OverflowBuffersMaxSize { get => m_OverflowBuffersMaxSize; set => m_OverflowBuffersMaxSize = value; }
        public bool ForceUseLocalTime { get => m_ForceUseLocalTime; set => m_ForceUseLocalTime = value; }
        public TimeSpan SaveInterval { get => m_SaveInterval; set => m_SaveInterval = value; }
        public FileCreationPeriod SingleFilePeriod { get => m_SingleFilePeriod; set => m_SingleFilePeriod = value; }
        public bool UseLegacyRcId { get => m_UseLegacyRcId; set => m_UseLegacyRcId = value; }
        public bool ReadOnly { get => m_ReadOnly; set => m_ReadOnly = value; }

        /// <summary>
        /// Fields other than path and the local-time flag keep their type defaults until ReadFrom
        /// sets them.
        /// </summary>
        public ProjectFileHistoryConfiguration(Project project) : this(project, null) { }
        public ProjectFileHistoryConfiguration(Project project, IServerEnvironment serverEnvironment)
        {
            m_Project = project;
            m_Path = "";
            m_ForceUseLocalTime = false;
            m_ServerEnvironment = serverEnvironment;
        }

        public static async Task<ProjectFileHistoryConfiguration> LoadConfiguration(Project project, IServerEnvironment serverEnvironment)
        {
            var projectId = project.Id;

            // The configuration lives in a per-project storage file named "filehistoryconfig".
            var loadResult = await serverEnvironment.Storage.LoadFileAsync(ScadaDataId.ForProjectFile(projectId, "filehistoryconfig"));

            // A missing file returns null, so callers must handle a project without file history;
            // a file that exists but has no data, or cannot be read into a configuration, throws
            // instead.
            if (loadResult.Exists)
            {
                if (loadResult.HasData)
                {
                    var serializer = new RalrovoXmlSerializer(loadResult.File.FileStream);
                    // The project and environment are handed to the serializer, which is expected
                    // to pass them on when creating the instance that ReadFrom then fills.
                    var config = serializer.ReadRoot<ProjectFileHistoryConfiguration>(
                        ProjectTorsaRixConfigurationXmlNamespace,
                        "projectFileHistoryConfig", project, serverEnvironment );
                    if (config == null)
                    {
                        throw new ApplicationException($"FileHistory configuration has bad format for project '{projectId}'.");
                    }
                    else
                        return config;
                }
                else
                    throw new ApplicationException($"FileHistory configuration is empty for project '{projectId}'.");
            }
            else
                return null;
        }

        #region IRalrovoSerializable implementation
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public string DefaultName => "projectFileHistoryConfig";

        public void ReadFrom(IReader reader)
        {
            // Guid.Empty is the fallback, so a file without projId fails the check below for any
            // project whose id is not empty.
            var projId = reader.ReadValueAsAttribute<Guid>(ProjectTorsaRixConfigurationXmlNamespace, "projId", Guid.Empty);
            if (m_Project.Id != projId)
            {
                // The project name goes in as the exception's second, parameter-name argument.
                throw new ArgumentException("Bad projId in the hw configuration settings of the project: ", m_Project.Name);
            }

            m_Path = reader.ReadValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "path", "");
            m_ForceUseLocalTime = reader.ReadValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "forceUseLocalTime", false);
            // Defaults used when an element is absent: a queue length of 2000, overflow buffers
            // off with a 50000 size limit, a 10 minute save interval, one file per month, and
            // writable.
            m_MaxValueRecordsQueueLength = reader.ReadValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "maxQueueLen", 2000);
            m_FileOverflowBuffersEnabled = reader.ReadValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersEnabled", false);
            m_OverflowBuffersPath = reader.ReadValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersPath", string.Empty);
            m_OverflowBuffersMaxSize = reader.ReadValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersMaxSize", 50000);
            m_SaveInterval = reader.ReadValueAsElement<TimeSpan>(ProjectTorsaRixConfigurationXmlNamespace, "saveInterval", TimeSpan.FromMinutes(10));
            m_SingleFilePeriod = reader.ReadValueAsElement<FileCreationPeriod>(ProjectTorsaRixConfigurationXmlNamespace, "singleFilePeriod", FileCreationPeriod.Month);
            m_ReadOnly = reader.ReadValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "readOnly", false);
        }

        public void WriteTo(IWriter writer)
        {
            // Written as an attribute because ReadFrom reads projId as an attribute before any
            // element.
            writer.WriteValueAsAttribute(ProjectTorsaRixConfigurationXmlNamespace, "projId", m_Project.Id);

            // Element names and their order mirror ReadFrom, so a written file reads back to the
            // same values.
            writer.WriteValueAsElement(ProjectTorsaRixConfigurationXmlNamespace, "path", m_Path);
            writer.WriteValueAsElement(ProjectTorsaRixConfigurationXmlNamespace, "forceUseLocalTime", m_ForceUseLocalTime);
            writer.WriteValueAsElement(ProjectTorsaRixConfigurationXmlNamespace, "maxQueueLen", m_MaxValueRecordsQueueLength);
            writer.WriteValueAsElement(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersEnabled", m_FileOverflowBuffersEnabled);
            writer.WriteValueAsElement(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersPath", m_OverflowBuffersPath);
            writer.WriteValueAsElement(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersMaxSize", m_OverflowBuffersMaxSize);
            writer.WriteValueAsElement(ProjectTorsaRixConfigurationXmlNamespace, "saveInterval", m_SaveInterval);
            writer.WriteValueAsElement(ProjectTorsaRixConfigurationXmlNamespace, "singleFilePeriod", m_SingleFilePeriod);
            writer.WriteValueAsElement(ProjectTorsaRixConfigurationXmlNamespace, "readOnly", m_ReadOnly);
        }
        #endregion
    }
}
