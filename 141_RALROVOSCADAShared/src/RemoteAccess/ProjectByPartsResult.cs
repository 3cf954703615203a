/*
 * Serializable, paged result for loading a project in parts. It holds a header (project id, data
 * version, total count, this page's offset and the next page's offset) and a payload of data point
 * descriptors, tree-and-data-point descriptors or module intros. Each payload constructor fills
 * one payload kind on top of the shared header constructor. WriteTo emits the header attributes
 * and then each non-null list. ReadFrom reads the same attributes, with zero or empty defaults,
 * and the lists by the same element names.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [SerializationGuid("038C36F4-C197-458B-97D9-6D1490A54B73")]
    public class ProjectByPartsResult : IRalrovoSerializable, IDataVersion
    {
        private Guid m_ProjectId;
        private string m_DataVersion;
        /// <summary>
        /// The constructors set at most one of the three payload arrays; the others stay null and
        /// are skipped when writing.
        /// </summary>
        private DataPointDescriptor[] m_DpDescriptors;
        private TreeAndDataPointDescriptor[] m_TreeAndDpDescriptors;
        /// <summary>
        /// Items may be of any IRalrovoSerializable type, which is why they use the abstract list
        /// read and write calls instead of a typed list.
        /// </summary>
        private IRalrovoSerializable[] m_ModuleIntros;
        private int m_TotalCount;
        private int m_Offset;
        /// <summary>
        /// TotalCount, Offset and NextOffset are stored exactly as the producer gives them; this
        /// class neither computes nor checks them.
        /// </summary>
        private int m_NextOffset;


        public DataPointDescriptor[] DpDescriptors
        {
            get { return m_DpDescriptors; }
        }

        public TreeAndDataPointDescriptor[] TreeAndDpDescriptors
        {
            get { return m_TreeAndDpDescriptors; }
        }

        public IRalrovoSerializable[] ModuleIntros
        {
            get { return m_ModuleIntros; }
        }


        public int TotalCount
        {
            get { return m_TotalCount; }
        }

        public int Offset
        {
            get { return m_Offset; }
        }

        public int NextOffset
        {
            get { return m_NextOffset; }
        }

        public string DataVersion
        {
            get { return m_DataVersion; }
            set { m_DataVersion = value; }
        }


        public ProjectByPartsResult()
        {
        }

        public ProjectByPartsResult(Guid projectId, string dataVersion, int totalCount, int offset, int nextOffset)
        {
            this.m_ProjectId = projectId;
            this.m_DataVersion = dataVersion;
            this.m_TotalCount = totalCount;
            this.m_Offset = offset;
            this.m_NextOffset = nextOffset;
        }

        public ProjectByPartsResult(Guid projectId, string dataVersion, DataPointDescriptor[] dpDescriptors,
            int totalCount, int offset, int nextOffset)
            : this(projectId, dataVersion, totalCount, offset, nextOffset)
        {
            this.m_DpDescriptors = dpDescriptors;
        }

        public ProjectByPartsResult(Guid projectId, string dataVersion, TreeAndDataPointDescriptor[] treeAndDpDescriptors,
            int totalCount, int offset, int nextOffset)
            : this(projectId, dataVersion, totalCount, offset, nextOffset)
        {
            this.m_TreeAndDpDescriptors = treeAndDpDescriptors;
        }

        /// <summary>
        /// Module intros carry no paging: the version is empty and all three counts are 0.
        /// </summary>
        public ProjectByPartsResult(Guid projectId, IRalrovoSerializable[] moduleIntros): this(projectId, String.Empty, 0, 0, 0)
        {
            this.m_ModuleIntros = moduleIntros;
        }

        public string DefaultName
        {
            get { return "getProjectByPartsResult"; }
        }

        public void ReadFrom(IReader reader)
        {
            m_ProjectId = reader.ReadValueAsAttribute<Guid>("http://dev.jalmedor.eu/scada/datapoints", "projId", Guid.Empty);
            m_DataVersion = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/scada/datapoints", "dataVersion", String.Empty);
            m_TotalCount = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/scada/datapoints", "totalCount", 0);
            m_Offset = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/scada/datapoints", "offset", 0);
            m_NextOffset = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/scada/datapoints", "nextOffset", 0);
            // For the two typed lists, a null result from the reader leaves the existing array
            // untouched, so a reused instance can keep a list from earlier data.
            var dps = reader.ReadListOfObjects<DataPointDescriptor>("http://dev.jalmedor.eu/scada/datapoints", "dps", "dp");
            if (dps != null)
            {
                m_DpDescriptors = dps.ToArray();
            }
            var tdps = reader.ReadListOfObjects<TreeAndDataPointDescriptor>("http://dev.jalmedor.eu/scada/datapoints", "tdps", "tdp");
            if (tdps != null)
            {
                m_TreeAndDpDescriptors = tdps.ToArray();
            }
            // Unlike the typed lists, module intros are reset to null when the reader returns
            // none.
            var mis = reader.ReadListOfAbstractObjects("http://dev.jalmedor.eu/scada/datapoints", "mis", "mi");
            if(mis != null)
            {
                m_ModuleIntros = mis.ToArray();
            }
            else
            {
                m_ModuleIntros = null;
            }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "projId", m_ProjectId);
            // A null version is written as an empty string, the same as the read default; the
            // counts use 0 as their default value, matching ReadFrom.
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/scada/datapoints", "dataVersion", m_DataVersion ?? String.Empty, String.Empty);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/scada/datapoints", "totalCount", m_TotalCount, 0);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/scada/datapoints", "offset", m_Offset, 0);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/scada/datapoints", "nextOffset", m_NextOffset, 0);
            // Only non-null lists are written.
            if (m_DpDescriptors != null)
            {
                writer.WriteListOfObjects<DataPointDescriptor>("http://dev.jalmedor.eu/scada/datapoints", "dps", "dp", m_DpDescriptors);
            }
            if (m_TreeAndDpDescriptors != null)
            {
                writer.WriteListOfObjects<TreeAndDataPointDescriptor>("http://dev.jalmedor.eu/scada/datapoints", "tdps", "tdp", m_TreeAndDpDescriptors);
            }
            if (m_ModuleIntros != null)
            {
                writer.WriteListOfAbstractObjects<IRalrovoSerializable>("http://dev.jalmedor.eu/scada/datapoints", "mis", "mi", m_ModuleIntros);
            }
        }
    }
}
