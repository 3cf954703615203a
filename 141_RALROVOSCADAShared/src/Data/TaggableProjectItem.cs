/*
 * Wraps a Project as a taggable item, so projects can be tagged, grouped and filtered by access
 * rights through the TaggableItem helpers. The project is written before the base tags and read
 * back in the same order, so the two overrides must keep that sequence.
 */
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Taggable item that represents a project
    /// </summary>
    [SerializationGuid("9D10FC8E-5D54-4442-AC62-1741EA379F7D")]
    public class TaggableProjectItem : TaggableItem, IRalrovoSerializable
    {
        /// <summary>
        /// Project represented by this item
        /// </summary>
        private Project m_Project = null;

        public Project Project 
        {
            get { return m_Project; }
            // Only code in the same assembly can replace the project.
            internal set { m_Project = value; }
        }

        /// <summary>
        /// Constructor...
        /// </summary>
        public TaggableProjectItem()
        {
        }

        /// <summary>
        /// Constructor...
        /// </summary>
        public TaggableProjectItem(Project project)
        {
            m_Project = project;
        }

        public override string DefaultName
        {
            get { return "projectItem"; }
        }


        public override void ReadFrom(IReader reader)
        {
            m_Project = reader.ReadObject<Project>("http://schemas.example/scada/projects", "project");
            base.ReadFrom(reader);
        }


        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://schemas.example/scada/projects", "project", m_Project);
            base.WriteTo(writer);
        }


        public override object ObjectWithPermission
        {
            // The project itself is what rights checks and group pruning compare against.
            get { return m_Project; }
        }


        public override string ToString()
        {
            return string.Format("{0}", m_Project.Name);
        }
    }
}
