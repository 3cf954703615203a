/*
 * Holds one project's channel configuration and persists it as XML. LoadConfiguration fetches the
 * project's "hwconfig" file from server storage and hands it to the serializer, passing the
 * project and environment along. ReadFrom then checks that the stored project id matches before it
 * replaces the channels. WriteTo emits the same projId attribute and channels element that
 * ReadFrom reads.
 */
using System;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    [SerializationGuid("385E645D-0167-4568-85D0-269664BB6735")]
    public class ProjectHWConfiguration : IRalrovoSerializable
    {
        /// <summary>
        /// Every attribute and element this class reads or writes uses this namespace.
        /// </summary>
        public const string ProjectHWConfigurationXmlNamespace = "http://dev.vendor.example/scada/comm-project-hw-config";

        private RALROVO.SCADA.Shared.Data.Project m_Project;
        private Channels m_Channels;
        private IServerEnvironment m_ServerEnvironment;

        public RALROVO.SCADA.Shared.Data.Project Project
        {
            get { return m_Project; }
        }

        public Channels Channels
        {
            get { return m_Channels; }
        }

        /// <summary>
        /// Leaves the server environment null; the Channels object receives that null as well.
        /// </summary>
        public ProjectHWConfiguration(RALROVO.SCADA.Shared.Data.Project project) : this(project, null)
        {
        }

        public ProjectHWConfiguration(RALROVO.SCADA.Shared.Data.Project project, IServerEnvironment serverEnvironment)
        {
            m_Project = project;
            m_ServerEnvironment = serverEnvironment;
            // Starts with channels built for the project; ReadFrom replaces them with the
            // deserialized ones.
            m_Channels = new Channels(project, serverEnvironment);
        }

        /// <summary>
        /// Returns null when storage has no data for the file, so callers must handle a missing
        /// configuration.
        /// </summary>
        public static async Task<ProjectHWConfiguration> LoadConfiguration(RALROVO.SCADA.Shared.Data.Project project, IServerEnvironment serverEnvironment)
        {
            var loadResult = await serverEnvironment.Storage.LoadFileAsync(ScadaDataId.ForProjectFile(project.Id, "hwconfig"));
            if (loadResult.HasData)
            {
                var serializer = new RalrovoXmlSerializer(loadResult.File.FileStream);
                return serializer.ReadRoot<ProjectHWConfiguration>(ProjectHWConfigurationXmlNamespace, "projectHwConfig", project, serverEnvironment);
            }
            return null;
        }

        /// <summary>
        /// Taken from the SerializationGuid attribute on the runtime type.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public string DefaultName
        {
            get { return "projectHwConfig"; }
        }

        /// <summary>
        /// Requires m_Project to be set already, since the id check and the Channels read both use
        /// it; a missing projId attribute reads as Guid.Empty and is compared like any other id.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            var projectId = reader.ReadValueAsAttribute<Guid>(ProjectHWConfigurationXmlNamespace, "projId", Guid.Empty);
            if (m_Project.Id != projectId)
            {
                throw new ArgumentException("Bad projId in the hw configuration settings of the project: ", m_Project.Name);
            }

            m_Channels = reader.ReadObject<Channels>(ProjectHWConfigurationXmlNamespace, "channels", m_Project, m_ServerEnvironment);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ProjectHWConfigurationXmlNamespace, "projId", m_Project.Id);
            writer.WriteObject(ProjectHWConfigurationXmlNamespace, "channels", m_Channels);
        }
    }
}
