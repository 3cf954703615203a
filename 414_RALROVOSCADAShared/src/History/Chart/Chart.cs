/*
 * Represents one chart entry in the chart collection: an id and a name that are read from and
 * written to chart-file attributes, plus a project id that is kept only in memory. The owning
 * collection calls SetProject so that GetDomain can resolve a domain through a lookup the caller
 * supplies; a chart with no project or no lookup has no domain.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using System;

namespace RALROVO.SCADA.Shared.History.Chart
{
    [SerializationGuid("5BA0F720-C2F7-4E8F-872C-1609FC529189")]
    public class Chart : IRalrovoSerializable, IComparable, Core.Access.Authentication.IExternalPermissionElement
    {
        /// <summary>The chart file's XML namespace, which the chart settings read and write in.</summary>
        public const string Namespace = ProjectCharts.ChartFileXmlNamespace;

        private Guid m_Id;
        private string m_Name;
        /// <summary>
        /// Not serialized; it is set only through SetProject by the owning collection.
        /// </summary>
        private Guid? m_ProjectId;

        public Guid Id { get { return m_Id; } }
        public string Name { get { return m_Name; } }

        public void Rename(string newName) { m_Name = newName; }

        /// <summary>
        /// Leaves Id as Guid.Empty and Name null until ReadFrom fills them.
        /// </summary>
        public Chart() { }

        public Chart(Guid id, string name)
        {
            m_Id = id;
            m_Name = name;
        }

        public string DefaultName { get { return "projectChart"; } }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            m_Id = reader.ReadValueAsAttribute<Guid>(ProjectCharts.ChartFileXmlNamespace, "id", Guid.Empty);
            m_Name = reader.ReadValueAsAttribute<string>(ProjectCharts.ChartFileXmlNamespace, "name", string.Empty).InternSafe();

            // An absent or empty id attribute both give Guid.Empty and are rejected here, after
            // the name has already been read.
            if (m_Id == Guid.Empty)
            {
                throw new ArgumentException("Project.ReadFrom(): invalid project's id.");
            }
        }
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "id", m_Id);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "name", m_Name);
            // ReadFrom does not read this attribute back.
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "assemblyVersion", VersionInfo.GetEntryAssemblyVersion("ASP.NET generated"));
        }

        public int CompareTo(object obj)
        {
            if (obj is Chart chart)
            {
                return m_Id.CompareTo(chart.m_Id);
            }
            else
            {
                // Any non-Chart argument, null included, makes this chart sort after it.
                return 1;
            }
        }

        internal void SetProject(Guid? projectId)
        {
            m_ProjectId = projectId;
        }

        public string GetDomain(Func<Guid, string> getDomainByRootId)
        {
            if (getDomainByRootId == null || m_ProjectId == null)
            {
                return null;
            }
            return getDomainByRootId(m_ProjectId.Value);
        }
    }
}
