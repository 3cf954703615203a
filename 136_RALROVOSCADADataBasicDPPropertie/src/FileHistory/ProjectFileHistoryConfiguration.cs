/*
 * Holds a project's file history settings and reads and writes them as XML through the
 * serialization framework. LoadConfiguration fetches the project's "filehistoryconfig" file from
 * server storage. When that file exists and is not empty, it deserializes a root
 * "projectFileHistoryConfig" element, and ReadFrom fills the fields. ReadFrom and WriteTo use the
 * same element names, and ReadFrom supplies a default for each element that is absent. The engine
 * and FileHistoryWriter consume the resulting object when they store and read history files.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Serialization;
using RALROVO.SCADA.Shared.Persistence.Storage;
using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
	/// <summary>
	/// This guid identifies the type to the serializer and is what TypeId returns.
	/// </summary>
	[SerializationGuid("C83A07EA-88FC-4DC4-8DB6-2960406665E0")]
	public class ProjectFileHistoryConfiguration : IRalrovoSerializable
	{
		public const string ProjectTorsaRixConfigurationXmlNamespace = "http://dev.jalmedor.eu/scada/file-history-config";

		/// <summary>
		/// Passed to FileHistoryWriter as SingleFilePeriod; ReadFrom uses Month when the file names
		/// none.
		/// </summary>
		public enum FileCreationPeriod
		{
			Hour,
			Day, 
			Month,
			Year
		};


		/// <summary>
		/// Fixed at construction; ReadFrom compares the file's projId to this project's id, so the
		/// object must be created for the project whose file is read.
		/// </summary>
		private readonly RALROVO.SCADA.Shared.Data.Project m_Project;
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
		private RALROVO.SCADA.Shared.Plugins.IServerEnvironment m_ServerEnvironment;

		public RALROVO.SCADA.Shared.Data.Project Project
		{
			get { return m_Project; }
		}

		/// <summary>
		/// Base location handed to FileHistoryWriter; ProjectFileHistoryEngine refuses a null
		/// configuration or an empty value here.
		/// </summary>
		public string Path
		{
			get { return m_Path; }
			set { m_Path = value; }
		}

		public int MaxValueRecordsQueueLength
		{
			get { return m_MaxValueRecordsQueueLength; }
			set { m_MaxValueRecordsQueueLength = value; }
		}

		/// <summary>
		/// Together with a non-empty PathForOverflowBuffers, this enables the engine's file buffer
		/// for batches that fail to save.
		/// </summary>
		public bool FileOverflowBuffersEnabled
		{
			get { return m_FileOverflowBuffersEnabled; }
			set { m_FileOverflowBuffersEnabled = value; }
		}

		public string PathForOverflowBuffers
		{
			get { return m_OverflowBuffersPath; }
			set { m_OverflowBuffersPath = value; }
		}

		public int OverflowBuffersMaxSize
		{
			get { return m_OverflowBuffersMaxSize; }
			set { m_OverflowBuffersMaxSize = value; }
		}

		public bool ForceUseLocalTime
		{
			get { return m_ForceUseLocalTime; }
			set { m_ForceUseLocalTime = value; }
		}

		/// <summary>
		/// Time between save rounds of a SaveGroup, also stored in each record as Interval in
		/// seconds, so 10 minutes gives 600.
		/// </summary>
		public TimeSpan SaveInterval
		{
			get { return m_SaveInterval; }
			set { m_SaveInterval = value; }
		}

		public FileCreationPeriod SingleFilePeriod
		{
			get { return m_SingleFilePeriod; }
			set { m_SingleFilePeriod = value; }
		}

		public bool UseLegacyRcId
		{
			get { return m_UseLegacyRcId; }
			set { m_UseLegacyRcId = value; }
		}

		/// <summary>
		/// When true the engine collects no properties, writes no header and reports every save as
		/// done, while GetHistoryAsync still reads the files.
		/// </summary>
		public bool ReadOnly
		{
			get { return m_ReadOnly; }
			set { m_ReadOnly = value; }
		}


		public ProjectFileHistoryConfiguration( RALROVO.SCADA.Shared.Data.Project project )
			: this( project, null )
		{
		}

		/// <summary>
		/// Sets only the project, an empty path and the environment; the other settings keep their
		/// type defaults (0, false, TimeSpan.Zero, FileCreationPeriod.Hour) until ReadFrom runs.
		/// </summary>
		public ProjectFileHistoryConfiguration(RALROVO.SCADA.Shared.Data.Project project, RALROVO.SCADA.Shared.Plugins.IServerEnvironment serverEnvironment)
		{
			m_Project = project;
			m_Path = "";
			m_ForceUseLocalTime = false;
			m_ServerEnvironment = serverEnvironment;
		}

		public static async System.Threading.Tasks.Task<ProjectFileHistoryConfiguration> LoadConfiguration(RALROVO.SCADA.Shared.Data.Project project, RALROVO.SCADA.Shared.Plugins.IServerEnvironment serverEnvironment)
		{
			// serverEnvironment must not be null, because its Storage is used directly.
			RALROVO.SCADA.Shared.Persistence.Storage.LoadFileResult configFile = 
				await serverEnvironment.Storage.LoadFileAsync(ScadaDataId.ForProjectFile(project.Id, "filehistoryconfig"));

            // A missing or empty file gives null, which BeforeProjectStarted treats as no file
            // history for the project.
            if (configFile.ExistsAndNotEmpty)
            {
                var xs = new RalrovoXmlSerializer(configFile.File.FileStream, null);
                return xs.ReadRoot<ProjectFileHistoryConfiguration>(
                    ProjectTorsaRixConfigurationXmlNamespace,
                    "projectFileHistoryConfig", project, serverEnvironment);
            }

			return null;
		}
		#region Serialization

		/// <summary>
		/// Read from the SerializationGuid attribute of the runtime type.
		/// </summary>
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public string DefaultName
		{
			get { return "projectFileHistoryConfig"; }
		}

		public void ReadFrom(IReader reader)
		{
			// A projId that differs from the project's id is rejected with ArgumentException
			// before any other element is read.
			Guid projId = reader.ReadValueAsAttribute<Guid>(ProjectTorsaRixConfigurationXmlNamespace, "projId", Guid.Empty);
			if (m_Project.Id != projId)
			{
				throw new ArgumentException("Bad projId in the hw configuration settings of the project: ", m_Project.Name);
			}

			// Missing elements fall back to defaults: an empty path, forceUseLocalTime false, a
			// queue length of 2000, overflow buffers off with an empty path and a maximum size of
			// 50000, a save every 10 minutes, one file period of a month, and readOnly false.
			m_Path = reader.ReadValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "path", "");
			m_ForceUseLocalTime = reader.ReadValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "forceUseLocalTime", false);
			m_MaxValueRecordsQueueLength = reader.ReadValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "maxQueueLen", 2000);
			m_FileOverflowBuffersEnabled = reader.ReadValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersEnabled", false);
			m_OverflowBuffersPath = reader.ReadValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersPath", string.Empty);
			m_OverflowBuffersMaxSize = reader.ReadValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersMaxSize", 50000);
			m_SaveInterval = reader.ReadValueAsElement<TimeSpan>(ProjectTorsaRixConfigurationXmlNamespace, "saveInterval", TimeSpan.FromMinutes(10.0));
			m_SingleFilePeriod = reader.ReadValueAsElement<FileCreationPeriod>(ProjectTorsaRixConfigurationXmlNamespace, "singleFilePeriod", FileCreationPeriod.Month);
			m_ReadOnly = reader.ReadValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "readOnly", false);
		}

		public void WriteTo(IWriter writer)
		{
			// Writes the same names as ReadFrom, so a written file loads back to the same values
			// for these settings.
			writer.WriteValueAsAttribute<Guid>(ProjectTorsaRixConfigurationXmlNamespace, "projId", m_Project.Id);
			writer.WriteValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "path", m_Path);
			writer.WriteValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "forceUseLocalTime", m_ForceUseLocalTime);
			writer.WriteValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "maxQueueLen", m_MaxValueRecordsQueueLength);
			writer.WriteValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersEnabled", m_FileOverflowBuffersEnabled);
			writer.WriteValueAsElement<string>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersPath", m_OverflowBuffersPath);
			writer.WriteValueAsElement<int>(ProjectTorsaRixConfigurationXmlNamespace, "overflowBuffersMaxSize", m_OverflowBuffersMaxSize);
			writer.WriteValueAsElement<TimeSpan>(ProjectTorsaRixConfigurationXmlNamespace, "saveInterval", m_SaveInterval);
			writer.WriteValueAsElement<FileCreationPeriod>(ProjectTorsaRixConfigurationXmlNamespace, "singleFilePeriod", m_SingleFilePeriod);
			writer.WriteValueAsElement<bool>(ProjectTorsaRixConfigurationXmlNamespace, "readOnly", m_ReadOnly);
		}
		#endregion
	}
}
