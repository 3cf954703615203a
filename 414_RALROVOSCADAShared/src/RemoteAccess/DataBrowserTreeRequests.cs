namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Utility;
    using RALROVO.SCADA.Shared.Data;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    
    /// <summary>
    /// Data point and its description for remote data access. Convenient for serialization.
    /// </summary>
    [SerializationGuid("14DD764E-FB84-466C-9A9E-3C508CFFD684")]
    public struct DataPointDescriptor : IRalrovoSerializable
    {
        /// <summary>
        /// Data point itself.
        /// </summary>
        public DataPoint Dp;

        /// <summary>
        /// If actions for data point are enabled for the 
        /// requesting user.
        /// </summary>
        public bool CanUseActions;


        /// <summary>
        /// Whether the requesting user may work with alarms for this data point; it is written as
        /// the "canAlr" attribute.
        /// </summary>
        public bool CanWorkWithAlarms;

        /// <summary>
        /// Initializes the new instance of structure.
        /// </summary>
        /// <param name="dp">Data point to use.</param>
        /// <param name="canUseActions">Enabled action state to store.</param>
        public DataPointDescriptor(DataPoint dp, bool canUseActions, bool canWorkWithAlarms)
        {
            Dp = dp;
            CanUseActions = canUseActions;
            CanWorkWithAlarms = canWorkWithAlarms;
        }

        #region IRalrovoSerializable implementation
        /// <summary>
        /// Gets name that can be used when serializing structure.
        /// </summary>
        public string DefaultName
        {
            get { return "dpd"; }
        }

        /// <summary>
        /// Reads structure from reader.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public void ReadFrom(IReader reader)
        {
            // The data point is read first and the two flags after it, matching the order of
            // WriteTo; the flags default to false when their attributes are absent.
            Dp = new DataPoint(null);
            Dp.ReadFrom(reader);
            CanUseActions = reader.ReadValueAsAttribute<bool>(RalrovoNamespaces.ScadaDataNamespace, "canAct", false);
            CanWorkWithAlarms = reader.ReadValueAsAttribute<bool>(RalrovoNamespaces.ScadaDataNamespace, "canAlr", false);
        }

        /// <summary>
        /// Gets type guid of structure used to distinguish the data
        /// by serializers.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Writes the structure to a writer.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public void WriteTo(IWriter writer)
        {
            // Dp is written without a null check, so a descriptor built with a null data point
            // fails here.
            Dp.WriteTo(writer);
            writer.WriteValueAsAttribute<bool>(RalrovoNamespaces.ScadaDataNamespace, "canAct", CanUseActions);
            writer.WriteValueAsAttribute<bool>(RalrovoNamespaces.ScadaDataNamespace, "canAlr", CanWorkWithAlarms);
        }

        /// <summary>
        /// Serves default ToString method.
        /// </summary>
        /// <returns>Data point description + actions enabled state.</returns>
        public override string ToString()
        {
            // Invariant culture keeps the text the same whatever the thread culture is.
            return string.Format(CultureInfo.InvariantCulture, "{0}: actions:{1}, alarms:{2}", Dp.ToString(), CanUseActions, CanWorkWithAlarms);
        }

        #endregion
    }

    
    /// <summary>
    /// Data tree and data point descriptor for remote data access. Convenient for serialization.
    /// </summary>
    [SerializationGuid("D617E333-59A4-446C-8D5D-C70A1F480013")]
    public struct TreeAndDataPointDescriptor : IRalrovoSerializable
    {
        /// <summary>
        /// Data point itself.
        /// </summary>
        public DataPoint Dp;

        /// <summary>
        /// Data point ID. Filled even in case that DP source is not available
        /// (unknown path in source, requesting user does not have rights or whatever).
        /// </summary>
        public Guid DpId;

        /// <summary>
        /// If actions for data point are in physical tree.
        /// </summary>
        public string PathSegment;

        /// <summary>
        /// Depth in tree.
        /// </summary>
        public int Depth;

        /// <summary>
        /// Relative order.
        /// </summary>
        public int Order;

        /// <summary>
        /// Initializes the new instance of structure.
        /// </summary>
        /// <param name="dp">Data point to use.</param>
        /// <param name="pathSegment">Path segment.</param>
        /// <param name="depth">Data point depth.</param>
        /// <param name="order">Order in tree.</param>
        public TreeAndDataPointDescriptor(DataPoint dp, string pathSegment, int depth, int order)
        {
            Dp = dp;
            // DpId is taken from Dp when the descriptor is built, so it is the only link to the
            // data point that survives serialization.
            DpId = Dp != null ? Dp.Id : Guid.Empty;
            PathSegment = pathSegment;
            Depth = depth;
            Order = order;
        }

        #region IRalrovoSerializable implementation
        /// <summary>
        /// Gets name that can be used when serializing structure.
        /// </summary>
        public string DefaultName
        {
            get { return "tdpd"; }
        }

        /// <summary>
        /// Gets type guid of structure used to distinguish the data
        /// by serializers.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Reads structure from reader.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public void ReadFrom(IReader reader)
        {
            // Only the id, path segment, depth and order are read; Dp is never restored and stays
            // null after reading, so readers must use DpId.
            DpId = reader.ReadValueAsAttribute<Guid>(RalrovoNamespaces.ScadaDataNamespace, "id", Guid.Empty);
            PathSegment = reader.ReadValueAsAttribute<string>(RalrovoNamespaces.ScadaDataNamespace, "ps");
            Depth = reader.ReadValueAsAttribute<int>(RalrovoNamespaces.ScadaDataNamespace, "d", 0);
            Order = reader.ReadValueAsAttribute<int>(RalrovoNamespaces.ScadaDataNamespace, "o", 0);
        }

        /// <summary>
        /// Writes the structure to a writer.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public void WriteTo(IWriter writer)
        {
            // An empty DpId or a null PathSegment is left out; on read the id falls back to
            // Guid.Empty.
            if (DpId != Guid.Empty)
            {
                writer.WriteValueAsAttribute<Guid>(RalrovoNamespaces.ScadaDataNamespace, "id", DpId);
            }

            if (PathSegment != null)
            {
                writer.WriteValueAsAttribute<string>(RalrovoNamespaces.ScadaDataNamespace, "ps", PathSegment);
            }

            // Depth and Order are always written, even when zero.
            writer.WriteValueAsAttribute<int>(RalrovoNamespaces.ScadaDataNamespace, "d", Depth);
            writer.WriteValueAsAttribute<int>(RalrovoNamespaces.ScadaDataNamespace, "o", Order);
        }

        /// <summary>
        /// Serves default ToString method.
        /// </summary>
        /// <returns>Data point description string + depth + order in tree.</returns>
        public override string ToString()
        {
            // Handles a null Dp, which is the normal state after ReadFrom.
            return string.Format(CultureInfo.InvariantCulture, "{0}(depth:{1}/o={2}): {3}[{4}]", PathSegment, Depth, Order, Dp != null ? Dp.Name : string.Empty, Dp != null ? Dp.Id.ToString() : string.Empty);
        }

        #endregion
    }

    /// <summary>
    /// Structure handling request and transfering  list of data trees in databse.
    /// </summary>
    [SerializationGuid("92099B88-4AA3-4875-849B-BE0684787869")]
    public struct DataTreeDescription : IRalrovoSerializable
    {
        /// <summary>
        /// ID of tree.
        /// </summary>
        public string TreeId;

        /// <summary>
        /// Initializes new instance of structure.
        /// </summary>
        /// <param name="treeId">ID of tree to create.</param>
        public DataTreeDescription(string treeId)
        {
            this.TreeId = treeId;
        }
        #region IRalrovoSerializable implementation

        /// <summary>
        /// Gets name that can be used when serializing structure.
        /// </summary>
        public string DefaultName
        {
            get { return "dtd"; }
        }

        /// <summary>
        /// Gets type guid of structure used to distinguish the data
        /// by serializers.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Reads structure from reader.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public void ReadFrom(IReader reader)
        {
            // The tree id is interned, so many descriptors read with the same id can share one
            // string.
            TreeId = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(RalrovoNamespaces.ScadaDataNamespace, "id"));
        }

        /// <summary>
        /// Writes the structure to a writer.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(RalrovoNamespaces.ScadaDataNamespace, "id", this.TreeId);
        }

        /// <summary>
        /// Serves default ToString method.
        /// </summary>
        /// <returns>ID of description (treeId).</returns>
        public override string ToString()
        {
            return TreeId;
        }

        #endregion
    }

    /// <summary>
    /// Structure handling request and transfering  list of data trees in databse.
    /// </summary>
    [SerializationGuid(DataTreesDescription.DataTreesSerializationGuidString)]
    public struct DataTreesDescription : IRalrovoSerializable, IDataVersion
    {

        /// <summary>
        /// Constant for serialization guid.
        /// </summary>
        private const string DataTreesSerializationGuidString = "80ECDCBE-6018-42FF-AA7D-0C957EE08455";

        /// <summary>
        /// Store data version.
        /// </summary>
        private string m_DataVersion;

        /// <summary>
        /// Gets the data version.
        /// </summary>
        public string DataVersion
        {
            get { return m_DataVersion; }
            set { m_DataVersion = value; }
        }

        /// <summary>
        /// Tree IDs.
        /// </summary>
        public IEnumerable<DataTreeDescription> TreeIds;

        /// <summary>
        /// Unique serialization guid for structure.
        /// </summary>
        public static readonly Guid DataTreesSerializationGuid = new Guid(DataTreesSerializationGuidString);


        /// <summary>
        /// Initializes new instance of structure.
        /// </summary>
        /// <param name="treeIds">Collection of tree IDs.</param>
        /// <param name="dataVersion">Version of the data.</param>
        public DataTreesDescription(IEnumerable<DataTreeDescription> treeIds, string dataVersion)
        {
            this.m_DataVersion = dataVersion;
            this.TreeIds = treeIds;
        }

        #region IRalrovoSerializable implementation
        /// <summary>
        /// Gets name that can be used when serializing structure.
        /// </summary>
        public string DefaultName
        {
            get { return "dtsd"; }
        }

        /// <summary>
        /// Gets type guid of structure used to distinguish the data
        /// by serializers.
        /// </summary>
        public Guid TypeId
        {
            // Returns the cached Guid instead of reading it from the attribute with reflection on
            // every call.
            get { return DataTreesSerializationGuid; }
        }

        /// <summary>
        /// Reads structure from reader.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public void ReadFrom(IReader reader)
        {
            // A missing version is read as an empty string, not null.
            m_DataVersion = reader.ReadValueAsAttribute<string>(RalrovoNamespaces.ScadaDataNamespace, "dataVersion", String.Empty);
            // The trees are read from a "trees" list of "tree" elements, the same names WriteTo
            // uses.
            TreeIds = reader.ReadListOfObjects<DataTreeDescription>(RalrovoNamespaces.ScadaDataNamespace, "trees", "tree");
        }

        /// <summary>
        /// Writes the structure to a writer.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public void WriteTo(IWriter writer)
        {
            // A null version is written as empty, and the trailing empty default lets the writer
            // omit the attribute, which round-trips to an empty string.
            writer.WriteValueAsAttribute<string>(RalrovoNamespaces.ScadaDataNamespace, "dataVersion", m_DataVersion ?? String.Empty, String.Empty);
            // When TreeIds is null no list is written.
            if (TreeIds != null)
            {
                writer.WriteListOfObjects<DataTreeDescription>(RalrovoNamespaces.ScadaDataNamespace, "trees", "tree", TreeIds);
            }
        }

        #endregion
    }

    /// <summary>
    /// Structure for serialization of project chart view settings.
    /// </summary>
    [SerializationGuid("9EEEE2A6-D7DD-47E1-BB68-1D651D7A500F")]
    public struct ProjectChartViewSettings : IRalrovoSerializable
    {
        /// <summary>
        /// Whether chart view is allowed for the project; it defaults to true on read and write, so
        /// only false changes the output.
        /// </summary>
        public bool ChartViewAllowed;

        /// <summary>
        /// Initializes new instance of structure.
        /// </summary>
        /// <param name="allowed">Chart view allowed state to set.</param>
        public ProjectChartViewSettings(bool allowed)
        {
            this.ChartViewAllowed = allowed;
        }

        #region IRalrovoSerializable implementation
        /// <summary>
        /// Gets name that can be used when serializing structure.
        /// </summary>
        public string DefaultName
        {
            get { return "chvs"; }
        }

        /// <summary>
        /// Gets type guid of structure used to distinguish the data
        /// by serializers.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Reads structure from reader.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public void ReadFrom(IReader reader)
        {
            // A missing "allowed" attribute reads as true, so "not written" and "allowed" mean the
            // same.
            ChartViewAllowed = reader.ReadValueAsAttribute(RalrovoNamespaces.ScadaDataNamespace, "allowed", true);
        }

        /// <summary>
        /// Writes the structure to a writer.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(RalrovoNamespaces.ScadaDataNamespace, "allowed", ChartViewAllowed, true);
        }

        /// <summary>
        /// Serves default ToString method.
        /// </summary>
        /// <returns>Chart view allowed state.</returns>
        public override string ToString()
        {
            return ChartViewAllowed.ToString();
        }

        #endregion
    }
}
