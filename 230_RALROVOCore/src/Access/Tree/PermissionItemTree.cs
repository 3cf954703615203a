/*
 * Serializes a tree of permission items through the RALROVO reader and writer interfaces.
 * PermissionItemTree writes its id, name and definesRights flag as attributes, then its root nodes
 * as a list under "sn"/"tn". Each TreeNodeSerializable writes its item under "item" and then its
 * own sub nodes the same way, so the format repeats at every depth. On write, an optional
 * IOperationSuitability<T> taken from the writer's serialization parameters under the
 * BranchExclusion key filters nodes at each level, and TreeNodesCollectionSerializable applies it
 * while wrapping a level into a list. On read, no filter applies and the wrapped nodes are
 * unwrapped back into TreeNode<T> objects.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Tree
{
    /// <summary>
    /// Represents the permission item node structure.
    /// </summary>
    [SerializationGuid("F6D81DCE-9B82-4bca-9189-99A9D467F6E6")]
    public class PermissionItemTree<T> : Tree<T>, IRalrovoSerializable
        where T : PermissionTreeItem
    {
        /// <summary>
        /// Id of the tree.
        /// </summary>
        private string m_Id;

        /// <summary>
        /// Defines whether the tree defines rights. When false, the tree defines permissions.
        /// </summary>
        private bool m_DefinesRights;

        /// <summary>
        /// Gives an empty id and name and DefinesRights true, the same defaults ReadFrom falls back
        /// to when an attribute is missing.
        /// </summary>
        public PermissionItemTree() : base(String.Empty)
        {
            m_Id = String.Empty;
            m_DefinesRights = true;
        }

        public PermissionItemTree(string id, string name, bool definesRights) : base(name)
        {
            m_Id = id;
            m_DefinesRights = definesRights;
        }

        public string Id { get { return m_Id; } set { m_Id = value; } }

        public bool DefinesRights { get { return m_DefinesRights; } set { m_DefinesRights = value; } }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Looks up the GUID from the runtime type rather than from PermissionItemTree&lt;T&gt;, so
        /// a derived type is identified by its own attribute.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        public string DefaultName
        {
            get
            {
                return "permissionItemTree";
            }
        }

        /// <summary>
        /// Fills the current instance and appends the read roots to RootNodes without clearing
        /// them, so reading into a non-empty tree keeps its earlier roots; a null list leaves the
        /// roots unchanged.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_Id = reader.ReadValueAsAttribute<string>(PermissionTreeItem.PermissionTreeXmlNamespace, "id", String.Empty);
            base.Name = reader.ReadValueAsAttribute<string>(PermissionTreeItem.PermissionTreeXmlNamespace, "name", String.Empty);
            m_DefinesRights = reader.ReadValueAsAttribute<bool>(PermissionTreeItem.PermissionTreeXmlNamespace, "definesRights", true);

            // The root level uses the same "sn"/"tn" names that each node uses for its children,
            // so a single list format serves every level.
            IList<TreeNodeSerializable<T>> rootNodes = reader.ReadListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn");

            if (rootNodes != null)
            {
                foreach (TreeNodeSerializable<T> node in rootNodes)
                {
                    this.RootNodes.Add(node.TreeNode);
                }
            }
        }

        /// <summary>
        /// A filter is looked up only when the writer carries serialization parameters; with no
        /// parameters or no BranchExclusion entry, every node is written.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            IOperationSuitability<T> serializationSuitability = null;
            if (writer.SerializationParameters != null)
            {
                serializationSuitability = writer.SerializationParameters.GetData<IOperationSuitability<T>>(PermissionTreeItem.Specific_BranchExclusion, null);
            }

            // Filters only the root level here; a rejected root is dropped together with its whole
            // subtree, because its children are written only from inside that node's own WriteTo.
            TreeNodesCollectionSerializable<T> collection = new TreeNodesCollectionSerializable<T>(this.RootNodes, serializationSuitability);

            writer.WriteValueAsAttribute<string>(PermissionTreeItem.PermissionTreeXmlNamespace, "id", m_Id);
            writer.WriteValueAsAttribute<string>(PermissionTreeItem.PermissionTreeXmlNamespace, "name", this.Name);
            writer.WriteValueAsAttribute<bool>(PermissionTreeItem.PermissionTreeXmlNamespace, "definesRights", m_DefinesRights);

            // The list element is omitted when no root survives the filter, and ReadFrom then gets
            // a null list and adds no roots.
            if (collection.Count > 0)
                writer.WriteListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn", collection);
        }

        #endregion
    }

    /// <summary>
    /// This serializable representation of TreeNodesCollection is used only by the PermissionItemTree class .
    /// As such, the collection may contain T objects only. Consider this class obsolete.
    /// It exists because RALROVO serializer does not support collections that do not inherit from List.
    /// </summary>
    [SerializationGuid("381201D5-E0D1-43a2-9C1D-89722EEC0E74")]
    class TreeNodesCollectionSerializable<T> : IRalrovoSerializable, System.Collections.Generic.IEnumerable<TreeNodeSerializable<T>>
        where T : IRalrovoSerializable
    {
        /// <summary>
        /// Represents actual collection being serialized.
        /// </summary>
        private TreeNodesCollection<T> m_Collection;

        /// <summary>
        /// Wraps the collection contents into a list.
        /// </summary>
        private List<TreeNodeSerializable<T>> m_List;

        /// <summary>
        /// Leaves m_Collection and m_List null, so Count and enumeration only work after ReadFrom
        /// has created the list.
        /// </summary>
        public TreeNodesCollectionSerializable() : base()
        {
        }

        /// <summary>
        /// Builds the list eagerly: each node is wrapped when there is no filter or the filter
        /// accepts it. Example: three nodes with the second rejected give Count 2. Deeper levels
        /// are filtered later, when each wrapped node writes its own sub nodes.
        /// </summary>
        public TreeNodesCollectionSerializable(TreeNodesCollection<T> collection, IOperationSuitability<T> serializationSuitability)
        {
            m_Collection = collection;
            m_List = new List<TreeNodeSerializable<T>>();
            foreach (TreeNode<T> node in m_Collection)
            {
                if ((serializationSuitability == null) || serializationSuitability.IsSuitable(node))
                {
                    m_List.Add(new TreeNodeSerializable<T>(node));
                }
            }
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "treeNodesCollection"; }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Replaces the list with the one read; m_Collection is not touched.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_List = new List<TreeNodeSerializable<T>>();

            IList<TreeNodeSerializable<T>> rootList = reader.ReadListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn");
            if (rootList != null)
            {
                m_List.AddRange(rootList);
            }
        }

        /// <summary>
        /// Writes the list even when it is empty, unlike PermissionItemTree.WriteTo, which skips an
        /// empty root list.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn", m_List);
        }

        #endregion

        /// <summary>
        /// Counts the filtered wrappers, not the nodes in the wrapped collection.
        /// </summary>
        public int Count
        {
            get { return m_List.Count; }
        }

        #region IEnumerable<TreeNodeSerializable<T>> Members

        public IEnumerator<TreeNodeSerializable<T>> GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        #endregion
    }

    [SerializationGuid("2E788D36-A9C3-4893-A0CC-853FFE922D57")]
    public class TreeNodeSerializable<T> : IRalrovoSerializable
    where T : IRalrovoSerializable
    {
        private TreeNode<T> m_TreeNode;

        public TreeNode<T> TreeNode { get { return m_TreeNode; } }

        public TreeNodeSerializable() : base() { }

        public TreeNodeSerializable(TreeNode<T> treeNode)
        {
            m_TreeNode = treeNode;
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        public string DefaultName
        {
            get
            {
                return "permissionItemTree";
            }
        }

        /// <summary>
        /// Builds a fresh TreeNode from the item and then attaches the children. Each child has
        /// already read its own item and sub nodes recursively, so the whole subtree is rebuilt
        /// bottom up; a null list leaves this node a leaf.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            T item = reader.ReadObject<T>(PermissionTreeItem.PermissionTreeXmlNamespace, "item");

            m_TreeNode = new TreeNode<T>(item);

            // Get the collection of child nodes.
            IList<TreeNodeSerializable<T>> subNodesList = reader.ReadListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn");

            // If there are any child nodes
            if (subNodesList != null)
            {
                // Add them to the list of sub nodes
                foreach (TreeNodeSerializable<T> node in subNodesList)
                {
                    m_TreeNode.SubNodes.Add(node.m_TreeNode);
                }
            }
        }

        /// <summary>
        /// The filter is fetched again from the writer at every node, so the same BranchExclusion
        /// filter is applied at every depth of the tree.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            IOperationSuitability<T> serializationSuitability = null;
            if (writer.SerializationParameters != null)
            {
                serializationSuitability = writer.SerializationParameters.GetData<IOperationSuitability<T>>(PermissionTreeItem.Specific_BranchExclusion, null);
            }

            // The item is written before the children, the same order in which ReadFrom reads
            // them.
            writer.WriteObject(PermissionTreeItem.PermissionTreeXmlNamespace, "item", m_TreeNode.Item);

            // Create serializable collection of sub nodes.
            TreeNodesCollectionSerializable<T> subNodesCollection = new TreeNodesCollectionSerializable<T>(m_TreeNode.SubNodes, serializationSuitability);

            // Write the collection of child nodes.
            writer.WriteListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn", subNodesCollection);
        }
    }
}
