/*
 * Represents one stored schema page: an id, a data version and the ViewBox that holds its
 * graphics. Every data point query is passed on to the ViewBox, and per-project property
 * references are cached on first request. The page reads and writes itself as attributes plus a
 * viewBox object in the schema namespace.
 */
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using RALROVO.SCADA.Shared;
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema
{
    [SerializationGuid("AA28A99B-23A3-474A-B959-E89FB0FC4D45")]
    public class Page : IRalrovoSerializable, IDataVersion
    {
        private Guid m_Id;
        private ViewBox m_ViewBox;
        private string m_DataVersion;

        /// <summary>
        /// Per-project cache for GetDpPropertyReferencesForProject, created on first use and keyed
        /// by project id.
        /// </summary>
        private Dictionary<Guid, List<Tuple<Guid, string[]>>> m_DpPropertyReferences;

        public Guid Id { get { return m_Id; } }

        public ViewBox ViewBox
        {
            get { return m_ViewBox; }
            set { m_ViewBox = value; }
        }

        public string DataVersion
        {
            get { return m_DataVersion; }
            set { m_DataVersion = value; }
        }

        public Page() {}

        public Page(string dataVersion) : this()
        {
            m_DataVersion = dataVersion;
        }

        public Page(Guid id) : this()
        {
            m_Id = id;
        }

        public Page(Guid id, string dataVersion) : this()
        {
            m_Id = id;
            m_DataVersion = dataVersion;
        }

        /// <summary>
        /// The first call for a project asks the ViewBox and stores the list; later calls for that
        /// project return the same stored list without walking the controls again. ViewBox must
        /// already be set.
        /// </summary>
        public List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            // cache it:
            if (m_DpPropertyReferences == null)
            {
                m_DpPropertyReferences = new Dictionary<Guid, List<Tuple<Guid, string[]>>>();
            }

            List<Tuple<Guid, string[]>> result;

            if (!m_DpPropertyReferences.TryGetValue(projectId, out result))
            {
                result = m_ViewBox.GetDpPropertyReferencesForProject(projectId);
                m_DpPropertyReferences[projectId] = result;
            }

            return result;
        }
        
        public void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            m_ViewBox.GetUsedDataPoints(result);
        }

        internal void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            m_ViewBox.GetDpPropertyReferences(result);
        }


        /// <summary>
        /// The actual schema guid is set before the walk and cleared after it, so the occurrences
        /// the controls record are tagged with this page's id and schema name.
        /// </summary>
        internal void FillDataOccurrences(DataOccurrencesRoot dor, string schemaName)
        {
            dor.SetActualSchemaGuid(Id, schemaName);
            m_ViewBox.FillDataOccurrences(dor);
            dor.ClearActualSchemaGuid();
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "schemaPage"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            m_Id = reader.ReadValueAsAttribute<Guid>("http://dev.jalmedor.eu/scada/schemas", "id");
            // dataVersion falls back to an empty string; the assemblyVersion and saveTime
            // attributes written by WriteTo are not read back.
            m_DataVersion = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/scada/schemas", "dataVersion", string.Empty);
            m_ViewBox = reader.ReadObject<ViewBox>("http://dev.jalmedor.eu/scada/schemas", "viewBox");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "id", m_Id);
            // A null version is written as empty, and empty is also the default passed to the
            // writer, matching the read fallback.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "dataVersion", m_DataVersion ?? string.Empty, string.Empty);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "assemblyVersion", VersionInfo.GetEntryAssemblyVersion("ASP.NET generated"));
            // Records the current UTC time on every save, so saving the same page twice produces
            // different output.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "saveTime", DateTime.UtcNow);
            writer.WriteObject("http://dev.jalmedor.eu/scada/schemas", "viewBox", m_ViewBox);
        }

        #endregion
    }
}
