namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// Class to contain data tree descriptions and data point descriptions,
    /// result of getting these information from database.
    /// </summary>
    [SerializationGuid("038C36F4-C197-458B-97D9-6D1490A54B73")]
    public class ProjectByPartsResult : IRalrovoSerializable, IDataVersion
    {
        /// <summary>
        /// Project id.
        /// </summary>
        private Guid m_ProjectId;

        /// <summary>
        /// Data version.
        /// </summary>
        private string m_DataVersion;

        /// <summary>
        /// Store data point descriptors.
        /// </summary>
        private DataPointDescriptor[] m_DpDescriptors;

        /// <summary>
        /// Store combined descriptors.
        /// </summary>
        private TreeAndDataPointDescriptor[] m_TreeAndDpDescriptors;

        /// <summary>
        /// Store adaptation information for modules.
        /// </summary>
        private IRalrovoSerializable[] m_ModuleIntros;

        /// <summary>
        /// Total count of available data.
        /// </summary>
        private int m_TotalCount;

        /// <summary>
        /// Offset of provided data.
        /// </summary>
        private int m_Offset;

        /// <summary>
        /// Offset of next chunk.
        /// </summary>
        private int m_NextOffset;

        /// <summary>
        /// Gets data point descriptors.
        /// </summary>
        public DataPointDescriptor[] DpDescriptors
        {
            get { return m_DpDescriptors; }
        }

        /// <summary>
        /// Gets combined descriptors.
        /// </summary>
        public TreeAndDataPointDescriptor[] TreeAndDpDescriptors
        {
            get { return m_TreeAndDpDescriptors; }
        }

        /// <summary>
        /// Gets adaptation information for modules.
        /// </summary>
        public IRalrovoSerializable[] ModuleIntros
        {
            get { return m_ModuleIntros; }
        }

        /// <summary>
        /// Gets total count of available data.
        /// </summary>
        public int TotalCount
        {
            get { return m_TotalCount; }
        }

        /// <summary>
        /// Gets offset of provided data.
        /// </summary>
        public int Offset
        {
            get { return m_Offset; }
        }

        /// <summary>
        /// Gets offset of next chunk.
        /// </summary>
        public int NextOffset
        {
            get { return m_NextOffset; }
        }

        /// <summary>
        /// Gets or sets data version.
        /// </summary>
        public string DataVersion
        {
            get { return m_DataVersion; }
            set { m_DataVersion = value; }
        }

        #region IRalrovoSerializable implementation

        /// <summary>
        /// Parameterless constructor for class
        /// implementing IRalrovoSerializable interface is needed.
        /// </summary>
        public ProjectByPartsResult()
        {
        }

        /// <summary>
        /// Constructor of structure.
        /// </summary>
        /// <param name="projectId">Project Id.</param>
        /// <param name="dataVersion">Data version.</param>
        /// <param name="totalCount">Total count of available DPs.</param>
        /// <param name="offset">Offset of provided data (start index).</param>
        /// <param name="nextOffset">Index of next offset if there is more data.</param>
        public ProjectByPartsResult(Guid projectId, string dataVersion, int totalCount, int offset, int nextOffset)
        {
            m_ProjectId = projectId;
            m_DataVersion = dataVersion;
            m_TotalCount = totalCount;
            m_Offset = offset;
            m_NextOffset = nextOffset;
        }
        /// <summary>
        /// Constructor of structure.
        /// </summary>
        /// <param name="projectId">Project Id.</param>
        /// <param name="dataVersion">Data version.</param>
        /// <param name="totalCount">Total count of available DPs.</param>
        /// <param name="dpDescriptors">Actual data.</param>
        /// <param name="offset">Offset of provided data (start index).</param>
        /// <param name="nextOffset">Index of next offset if there is more data.</param>
        public ProjectByPartsResult(Guid projectId, string dataVersion, DataPointDescriptor[] dpDescriptors, int totalCount, int offset, int nextOffset) :
            this(projectId, dataVersion, totalCount, offset, nextOffset)
        {
            m_DpDescriptors = dpDescriptors;
        }
        /// <summary>
        /// Constructor of structure.
        /// </summary>
        /// <param name="projectId">Project Id.</param>
        /// <param name="dataVersion">Data version.</param>
        /// <param name="totalCount">Total count of available DPs.</param>
        /// <param name="treeAndDpDescriptors">Actual data.</param>
        /// <param name="offset">Offset of provided data (start index).</param>
        /// <param name="nextOffset">Index of next offset if there is more data.</param>
        public ProjectByPartsResult(Guid projectId, string dataVersion, TreeAndDataPointDescriptor[] treeAndDpDescriptors, int totalCount, int offset, int nextOffset)
            : this(projectId, dataVersion, totalCount, offset, nextOffset)
        {
            m_TreeAndDpDescriptors = treeAndDpDescriptors;
        }

        /// <summary>
        /// Builds a result that carries only module intros, with an empty version and all counts at
        /// 0.
        /// </summary>
        public ProjectByPartsResult(Guid projectId, IRalrovoSerializable[] moduleIntros)
            : this(projectId, String.Empty, 0,0,0)
        {
            m_ModuleIntros = moduleIntros;
        }
        /// <summary>
        /// Gets name that can be used when
        /// serializing structure.
        /// </summary>
        public string DefaultName
        {
            get { return "getProjectByPartsResult"; }
        }

        /// <summary>
        /// Reads structure from reader.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public void ReadFrom(IReader reader)
        {
            // Attributes fall back to Guid.Empty, an empty string and 0, the same defaults that
            // WriteTo may leave out.
            m_ProjectId = reader.ReadValueAsAttribute<Guid>(RalrovoNamespaces.ScadaDataNamespace, "projId", Guid.Empty);
            m_DataVersion = reader.ReadValueAsAttribute<string>(RalrovoNamespaces.ScadaDataNamespace, "dataVersion", String.Empty);
            m_TotalCount = reader.ReadValueAsAttribute<int>(RalrovoNamespaces.ScadaDataNamespace, "totalCount", 0);
            m_Offset = reader.ReadValueAsAttribute<int>(RalrovoNamespaces.ScadaDataNamespace, "offset", 0);
            m_NextOffset = reader.ReadValueAsAttribute<int>(RalrovoNamespaces.ScadaDataNamespace, "nextOffset", 0);

            // A list absent from the input leaves its field unchanged rather than emptying it, so
            // reading into an object that already holds data keeps the old descriptors.
            IList<DataPointDescriptor> dpdList = reader.ReadListOfObjects<DataPointDescriptor>(RalrovoNamespaces.ScadaDataNamespace, "dps", "dp");
            if (dpdList != null)
            {
                m_DpDescriptors = dpdList.ToArray();
            }

            var tdpdList = reader.ReadListOfObjects<TreeAndDataPointDescriptor>(RalrovoNamespaces.ScadaDataNamespace, "tdps", "tdp");
            if (tdpdList != null)
            {
                m_TreeAndDpDescriptors = tdpdList.ToArray();
            }


            // Module intros are stored as abstract objects, each serialized with its own type, so
            // any IRalrovoSerializable can be carried. Unlike the two descriptor arrays, this
            // field is reset to null when the list is absent.
            IList<IRalrovoSerializable> miList = reader.ReadListOfAbstractObjects(RalrovoNamespaces.ScadaDataNamespace, "mis", "mi");
            if (miList != null)
            {
                m_ModuleIntros = miList.ToArray();
            }
            else
            {
                m_ModuleIntros = null;
            }
        }

        /// <summary>
        /// Gets type guid of structure used to distinguish
        /// the data by serializers.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// Writes the structure to a writer.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>(RalrovoNamespaces.ScadaDataNamespace, "projId", m_ProjectId);
            writer.WriteValueAsAttribute<string>(RalrovoNamespaces.ScadaDataNamespace, "dataVersion", m_DataVersion ?? String.Empty, String.Empty);
            // Zero counts and offsets are left out of the output; ReadFrom restores them as 0.
            writer.WriteValueAsAttribute<int>(RalrovoNamespaces.ScadaDataNamespace, "totalCount", m_TotalCount, 0);
            writer.WriteValueAsAttribute<int>(RalrovoNamespaces.ScadaDataNamespace, "offset", m_Offset, 0);
            writer.WriteValueAsAttribute<int>(RalrovoNamespaces.ScadaDataNamespace, "nextOffset", m_NextOffset, 0);

            // Each array is written only when set, so null and absent stay the same through a
            // round trip.
            if (m_DpDescriptors != null)
            {
                writer.WriteListOfObjects<DataPointDescriptor>(RalrovoNamespaces.ScadaDataNamespace, "dps", "dp", m_DpDescriptors);
            }

            if (m_TreeAndDpDescriptors != null)
            {
                writer.WriteListOfObjects<TreeAndDataPointDescriptor>(RalrovoNamespaces.ScadaDataNamespace, "tdps", "tdp", m_TreeAndDpDescriptors);
            }

            if (m_ModuleIntros != null)
            {
                writer.WriteListOfAbstractObjects<IRalrovoSerializable>(RalrovoNamespaces.ScadaDataNamespace, "mis", "mi", m_ModuleIntros);
            }
        }

        #endregion

    }
}
