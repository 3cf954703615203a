/*
 * Serializable struct holding a data version string and a sequence of data tree descriptions. The
 * version is written as an attribute. The trees are written as a list of tree elements inside a
 * trees element, each one through DataTreeDescription.WriteTo.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [SerializationGuid("80ECDCBE-6018-42FF-AA7D-0C957EE08455")]
    [StructLayout(LayoutKind.Sequential)]
    public struct DataTreesDescription : IRalrovoSerializable, IDataVersion
    {
        private const string DataTreesSerializationGuidString = "80ECDCBE-6018-42FF-AA7D-0C957EE08455";
        /// <summary>
        /// TypeId returns this field, which is parsed from the same text as the SerializationGuid
        /// attribute, so the two must be kept equal.
        /// </summary>
        public static readonly Guid DataTreesSerializationGuid = new Guid(DataTreesSerializationGuidString);

        private string m_DataVersion;
        public IEnumerable<DataTreeDescription> TreeIds;

        public string DataVersion
        {
            get { return m_DataVersion; }
            set { m_DataVersion = value; }
        }

        public DataTreesDescription(IEnumerable<DataTreeDescription> treeIds, string dataVersion)
        {
            m_DataVersion = dataVersion;
            TreeIds = treeIds;
        }

        public string DefaultName
        {
            get { return "dtsd"; }
        }

        public Guid TypeId
        {
            get { return DataTreesSerializationGuid; }
        }
        public void ReadFrom(IReader reader)
        {
            // A missing version reads as an empty string, and TreeIds becomes whatever list the
            // reader returns for the trees element.
            m_DataVersion = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/scada/datapoints", "dataVersion", String.Empty);
            TreeIds = reader.ReadListOfObjects<DataTreeDescription>("http://dev.jalmedor.eu/scada/datapoints", "trees", "tree");
        }

        public void WriteTo(IWriter writer)
        {
            // A null version is written as empty, which is also the read default, so after a round
            // trip null comes back as an empty string.
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/scada/datapoints", "dataVersion", m_DataVersion ?? String.Empty, String.Empty);
            if (TreeIds != null)
            {
                writer.WriteListOfObjects<DataTreeDescription>("http://dev.jalmedor.eu/scada/datapoints", "trees", "tree", TreeIds);
            }
        }
    }
}
