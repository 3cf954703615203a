/*
 * Serializes trees of permission items and turns them into rights per object for a principal.
 * PermissionItemTree writes its id, name and rights flag as attributes and its root nodes through
 * TreeNodesCollectionSerializable and TreeNodeSerializable, which recurse node by node. These drop
 * any branch rejected by an optional suitability filter taken from the writer's serialization
 * parameters. PermissionTreeItem is the base for node payloads: it is either a folder with its own
 * path or wraps an object whose path it reports, and it carries permission assignments. Its static
 * helpers copy assignments between trees by path and walk trees with a stack of permission levels
 * to build a dictionary from object to merged permissions.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Tree
{
	[SerializationGuid("F6D81DCE-9B82-4bca-9189-99A9D467F6E6")]
	public class PermissionItemTree<T> : Tree<T>, IRalrovoSerializable where T: PermissionTreeItem
	{
		private string m_Id;
		private bool m_DefinesRights;

		/// <summary>
		/// This parameterless form, with empty id and name and rights defined, is the state
		/// ReadFrom starts from, and the read defaults match it.
		/// </summary>
		public PermissionItemTree() : base(string.Empty)
		{
			m_Id = string.Empty;
			m_DefinesRights = true;
		}

		public PermissionItemTree(string id, string name, bool definesRights) : base(name)
		{
			m_Id = id;
			m_DefinesRights = definesRights;
		}

		public string Id {
			get {
				return m_Id;
			}
			set {
				m_Id = value;
			}
		}

		public bool DefinesRights {
			get {
				return m_DefinesRights;
			}
			set {
				m_DefinesRights = value;
			}
		}

		#region IRalrovoSerializable Members
		public Guid TypeId {
			get {
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public string DefaultName {
			get {
				return "permissionItemTree";
			}
		}

		public void ReadFrom(IReader reader)
		{
			// Missing attributes fall back to empty strings and true. Root nodes read here are
			// added to any RootNodes already present rather than replacing them.
			m_Id = reader.ReadValueAsAttribute<string>(PermissionTreeItem.PermissionTreeXmlNamespace, "id", string.Empty);
			Name = reader.ReadValueAsAttribute<string>(PermissionTreeItem.PermissionTreeXmlNamespace, "name", string.Empty);
			m_DefinesRights = reader.ReadValueAsAttribute<bool>(PermissionTreeItem.PermissionTreeXmlNamespace, "definesRights", true);

			var items = reader.ReadListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn");
			if(items != null) {
				foreach(var node in items) {
					RootNodes.Add(node.TreeNode);
				}
			}
		}

		public void WriteTo(IWriter writer)
		{
			// When the writer carries a suitability filter under the branch exclusion key, a
			// rejected root node is left out together with all its descendants.
			// TreeNodeSerializable applies the same rule to sub-nodes.
			IOperationSuitability<T> branchSuitability = null;
            if (writer.SerializationParameters != null)
            {
                branchSuitability = writer.SerializationParameters.GetData<IOperationSuitability<T>>(PermissionTreeItem.Specific_BranchExclusion, null);
            }
            var rootNodesSerializable = new TreeNodesCollectionSerializable<T>(RootNodes, branchSuitability);
			writer.WriteValueAsAttribute<string>(PermissionTreeItem.PermissionTreeXmlNamespace, "id", m_Id);
			writer.WriteValueAsAttribute<string>(PermissionTreeItem.PermissionTreeXmlNamespace, "name", Name);
			writer.WriteValueAsAttribute<bool>(PermissionTreeItem.PermissionTreeXmlNamespace, "definesRights", m_DefinesRights);

			// The list is omitted when no root node passes the filter, and ReadFrom treats a
			// missing (null) list as no nodes.
			if(rootNodesSerializable.Count > 0) {
				writer.WriteListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn", (IEnumerable<TreeNodeSerializable<T>>)rootNodesSerializable);
			}
		}
		#endregion
	}

	/// <summary>
	/// Wraps a node collection as a list of TreeNodeSerializable wrappers. The filter is applied
	/// once, in the constructor, so later changes to the source collection are not reflected.
	/// </summary>
	[SerializationGuid("381201D5-E0D1-43a2-9C1D-89722EEC0E74")]
	internal class TreeNodesCollectionSerializable<T> : IRalrovoSerializable, IEnumerable<TreeNodeSerializable<T>> where T : IRalrovoSerializable
    {
        private TreeNodesCollection<T> m_Collection;
        private List<TreeNodeSerializable<T>> m_List;

        public TreeNodesCollectionSerializable()
        {
        }

        public int Count
        {
            get
            {
                return m_List.Count;
            }
        }

        public TreeNodesCollectionSerializable(TreeNodesCollection<T> collection, IOperationSuitability<T> serializationSuitability)
        {
            this.m_Collection = collection;
            m_List = new List<TreeNodeSerializable<T>>();
            foreach (var item in m_Collection)
            {
                // A null filter keeps every node. Otherwise only nodes for which IsSuitable
                // returns true are wrapped.
                if(serializationSuitability == null || serializationSuitability.IsSuitable(item)) {
                    m_List.Add(new TreeNodeSerializable<T>(item));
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
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Reading replaces the list with the nodes from the reader and leaves the source
            // collection field unset.
            this.m_List = new List<TreeNodeSerializable<T>>();
            var items = reader.ReadListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn");
            if (items != null)
            {
                m_List.AddRange(items);
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn", m_List);
        }
        #endregion

        #region IEnumerable<TreeNodeSerializable<T>> Members
        public IEnumerator<TreeNodeSerializable<T>> GetEnumerator()
        {
            return this.m_List.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)this.m_List).GetEnumerator();
        }
        #endregion
    }

	/// <summary>
	/// Serializes one tree node as its item followed by a list of its sub-nodes, recursing through
	/// another wrapper for each sub-node.
	/// </summary>
	[SerializationGuid("2E788D36-A9C3-4893-A0CC-853FFE922D57")]
	public class TreeNodeSerializable<T>: IRalrovoSerializable where T: IRalrovoSerializable
	{
		private TreeNode<T> m_TreeNode;

		public TreeNode<T> TreeNode {
			get {
				return m_TreeNode;
			}
		}

		public TreeNodeSerializable()
		{
		}

		public TreeNodeSerializable(TreeNode<T> treeNode)
		{
			this.m_TreeNode = treeNode;
		}

		#region IRalrovoSerializable Members
		public Guid TypeId {
			get {
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public string DefaultName {
			get {
				return "permissionItemTree";
			}
		}

		public void ReadFrom(IReader reader)
		{
			// Rebuilds the node from its item, then attaches the already rebuilt TreeNode of each
			// read sub-node. Nested ReadFrom calls therefore reconstruct a subtree bottom-up.
			T item = reader.ReadObject<T>(PermissionTreeItem.PermissionTreeXmlNamespace, "item");
			m_TreeNode = new TreeNode<T>(item);

			var items = reader.ReadListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn");
			if(items != null) {
				foreach(var node in items) {
					m_TreeNode.SubNodes.Add(node.m_TreeNode);
				}
			}
		}

		public void WriteTo(IWriter writer)
		{
			// The filter is looked up again at every node from the same writer parameters, so the
			// same exclusion applies at every depth.
			IOperationSuitability<T> branchSuitability = null;
            if (writer.SerializationParameters != null)
            {
                branchSuitability = writer.SerializationParameters.GetData<IOperationSuitability<T>>(PermissionTreeItem.Specific_BranchExclusion, null);
            }
            writer.WriteObject<IRalrovoSerializable>(PermissionTreeItem.PermissionTreeXmlNamespace, "item", m_TreeNode.Item);
			var subNodesSerializable = new TreeNodesCollectionSerializable<T>(m_TreeNode.SubNodes, branchSuitability);
			// Unlike PermissionItemTree.WriteTo, this writes the sub-node list even when it is
			// empty.
			writer.WriteListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn", (IEnumerable<TreeNodeSerializable<T>>)subNodesSerializable);
		}
		#endregion
	}

    /// <summary>
    /// A folder, made with the path constructor, owns its path. A non-folder, made with the
    /// parameterless constructor, reports the path of its ObjectWithPermissions.
    /// m_PermissionAssignments stays null until an assignment is added or a non-empty list is read.
    /// </summary>
    public abstract class PermissionTreeItem : IRalrovoSerializable
    {
        public const string PermissionTreeXmlNamespace = "http://dev.jalmedor.eu/permission-tree";
        public const string Specific_BranchExclusion = "BranchExclusion";
        private const string XmlNamespace_Permissions = "http://dev.jalmedor.eu/permissions";

		protected bool m_IsFolder;
		protected string m_Path;
		protected PermissionAssignmentCollection m_PermissionAssignments;

		protected abstract IObjectWithPermissions ObjectWithPermissions { get; set; }

		// allow filling of one tree branch from another tree of same type
		public static void AddPermissionsToPredefinedTree<T>(Tree<T> predefinedTree, Tree<T> treeWithPermissions)
		{
			// There are two passes over one map. The first records each node's assignments from
			// treeWithPermissions under its full path, and a later node with the same path
			// overwrites an earlier one. The second copies them onto nodes of predefinedTree at
			// matching paths; unmatched nodes keep their own assignments.
			Dictionary<string, PermissionAssignmentCollection> pathToPermissions = new Dictionary<string, PermissionAssignmentCollection>();
			ProceedWithPathToPermissionsMapping<T>(pathToPermissions, "/", treeWithPermissions.RootNodes, true);
			ProceedWithPathToPermissionsMapping<T>(pathToPermissions, "/", predefinedTree.RootNodes, false);
		}

		private static void ProceedWithPathToPermissionsMapping<T>(Dictionary<string, PermissionAssignmentCollection> pathToPermissions, string pathSoFar, TreeNodesCollection<T> treeNodes, bool create)
		{
			for(int i = 0; i < treeNodes.Count; i++) {
				PermissionTreeItem item = treeNodes[i].Item as PermissionTreeItem;
				if(item != null) {
					// Paths join with "/" onto a start of "/", so root item "a" maps to "//a" and
					// its child "b" to "//a/b". Both trees are built the same way, so only the
					// match matters. A node whose item is not a PermissionTreeItem is skipped
					// along with its whole subtree.
					string fullPath = pathSoFar + "/" + item.Path;
					if(create) {
						if(item.m_PermissionAssignments != null) {
							pathToPermissions[fullPath] = item.m_PermissionAssignments;
						}
					}
					else {
						PermissionAssignmentCollection found;
						if(pathToPermissions.TryGetValue(fullPath, out found)) {
							if(found != null) {
								// The same collection object is assigned, so the item in each tree
								// then refers to one shared collection.
								item.m_PermissionAssignments = found;
							}
						}
					}
					ProceedWithPathToPermissionsMapping<T>(pathToPermissions, fullPath, treeNodes[i].SubNodes, create);
				}
			}
		}

        /// <summary>
        /// Only trees with DefinesRights set are walked. Results from several trees merge into one
        /// dictionary keyed by the wrapped object. The shared stack is empty again after each walk.
        /// </summary>
        public static System.Collections.Generic.Dictionary<IObjectWithPermissions, Permissions> PrepareRightsTree<T>(System.Security.Principal.IPrincipal principal, IList<PermissionItemTree<T>> trees, bool preferDeny) where T : PermissionTreeItem
		{
			System.Collections.Generic.Dictionary<IObjectWithPermissions, Permissions> result = new System.Collections.Generic.Dictionary<IObjectWithPermissions, Permissions>();
            System.Collections.Generic.Stack<Permissions> accumulatedLevelPermissions = new System.Collections.Generic.Stack<Permissions>();
			for(int i = 0; i < trees.Count; i++) {
				if(trees[i].DefinesRights) {
					// recursively walk the tree
					AssignPermissions<T>(principal, accumulatedLevelPermissions, result, trees[i].RootNodes, preferDeny);
				}
			}
			return result;
		}

        private static void AssignPermissions<T>(System.Security.Principal.IPrincipal principal, System.Collections.Generic.Stack<Permissions> accumulatedPermissions, System.Collections.Generic.Dictionary<IObjectWithPermissions, Permissions> foundPermissions, TreeNodesCollection<T> subNodes, bool preferDeny) where T : PermissionTreeItem
        {
            for (int i = 0; i < subNodes.Count; i++)
            {
                // The depth is saved so the catch below can unwind the stack to it.
                int depthBeforeNode = accumulatedPermissions.Count;
                try
                {
                    var permissionItem = subNodes[i].Item as PermissionTreeItem;
                    if (permissionItem != null)
                    {
                        // Each node adds one level, which may be empty. Only assignments owned by
                        // the principal's user name, a group the principal is in, or Everyone are
                        // merged, and an unauthenticated principal matches none of them.
                        Permissions levelPermissions = new Permissions();
                        if (permissionItem.m_PermissionAssignments != null)
                        {
                            for (int assignmentIndex = 0; assignmentIndex < permissionItem.m_PermissionAssignments.Count; assignmentIndex++)
                            {
                                PermissionAssignment assignment = permissionItem.m_PermissionAssignments[assignmentIndex];
                                if (assignment != null && assignment.PermissionOwner != null)
                                {
                                    RALROVO.Core.Access.Authentication.PermissionOwner owner = assignment.PermissionOwner;
                                    if(principal.Identity.IsAuthenticated) {
										if((owner.Type == RALROVO.Core.Access.Authentication.PermissionOwnerType.User && owner.Name == principal.Identity.Name) ||
											(owner.Type == RALROVO.Core.Access.Authentication.PermissionOwnerType.Group && principal.IsInRole(owner.Name)) || 
											(owner.Type == RALROVO.Core.Access.Authentication.PermissionOwnerType.Everyone)) {
	                                        Permissions.MergePermissions(levelPermissions, assignment.Permissions, preferDeny, true);
	                                    }
									}
                                }
                            }
                        }
                        // The level is pushed before the node's rights are recorded, so the node's
                        // object gets its own level plus all ancestor levels, and its descendants
                        // see this level under their own.
                        accumulatedPermissions.Push(levelPermissions);

                        MergePermissionsToRightsTable(permissionItem.ObjectWithPermissions, accumulatedPermissions, foundPermissions, preferDeny);

                        AssignPermissions<T>(principal, accumulatedPermissions, foundPermissions, subNodes[i].SubNodes, preferDeny);

                        // If a nested call throws, this Pop is skipped; the catch below restores the
                        // stack to its depth before the node, so later siblings inherit no stale level.
                        accumulatedPermissions.Pop();
                    }
                }
                catch
                {
                    // Any exception from a node or its subtree is swallowed here. Unwinding to the
                    // saved depth lets the loop go on with the next sibling, so one failing node
                    // does not stop the walk.
                    while (accumulatedPermissions.Count > depthBeforeNode)
                        accumulatedPermissions.Pop();
                }
            }
        }

        private static void MergePermissionsToRightsTable(IObjectWithPermissions objectWithPermissions, System.Collections.Generic.Stack<Permissions> accumulatedLevelPermissions, System.Collections.Generic.Dictionary<IObjectWithPermissions, Permissions> foundPermissions, bool preferDeny)
        {
            // A node with no object adds nothing to the table, but its level has already been
            // pushed for its descendants.
            if (objectWithPermissions != null)
            {
                Permissions existingPermission;

                // accumulatedLevelPermissions
                Permissions[] levelPermissions = accumulatedLevelPermissions.ToArray();
                Permissions accumulated = new Permissions();
                // Stack.ToArray lists the top first, so the node's own level is merged first and
                // the root level last. With levels root, folder and item, the order is item,
                // folder, root.
                for (int i = 0; i < levelPermissions.Length; i++)
                {
                    Permissions.MergePermissions(accumulated, levelPermissions[i], preferDeny, false);
                }

                // When the object was already reached through another node or tree, the new result
                // is merged into the stored Permissions instead of replacing it.
                if (foundPermissions.TryGetValue(objectWithPermissions, out existingPermission))
                {
                    Permissions.MergePermissions(existingPermission, accumulated, preferDeny, false);
                }
                else
                {
                    foundPermissions.Add(objectWithPermissions, accumulated);
                }
            }
        }

		public PermissionAssignmentCollection PermissionAssignments {
			get {
				return this.m_PermissionAssignments;
			}
		}

		public PermissionTreeItem()
		{
			m_IsFolder = false;
			m_Path = null;
		}

		public PermissionTreeItem(string path)
		{
			m_IsFolder = true;
			m_Path = path;
		}

		/// <summary>
		/// For folders this is the stored path. For other items it is the wrapped object's path, or
		/// null when no object is set.
		/// </summary>
		public string Path {
			get {
				if(m_IsFolder) {
					return m_Path;
				}
				else {
					if(this.ObjectWithPermissions != null) {
						return this.ObjectWithPermissions.Path;
					}
					else {
						return null;
					}
				}
			}
			// Setting the path of a non-folder is ignored, because its path comes from the wrapped
			// object.
			set {
				if(m_IsFolder) {
					m_Path = value;
				}
			}
		}

		public bool IsFolder {
			get {
				return m_IsFolder;
			}
		}

		public void AddPermissions(PermissionAssignment assignment)
		{
			// The collection is created on the first call.
			if(m_PermissionAssignments == null) {
				m_PermissionAssignments = new PermissionAssignmentCollection();
			}
			m_PermissionAssignments.Add(assignment);
		}

		#region IRalrovoSerializable Members
		public abstract Guid TypeId {
			get;
		}

		public abstract string DefaultName {
			get;
		}

		public abstract void ReadFrom(IReader reader);

		public abstract void WriteTo(IWriter writer);


		/// <summary>
		/// A folder writes isFolder and path as attributes and no object. A non-folder writes only
		/// the object under keyName, and the missing isFolder attribute reads back as false, so
		/// both forms round-trip.
		/// </summary>
		protected void WriteCommonProperties(string ns, string keyName, IRalrovoSerializable nonPathItem, IWriter writer, bool exposePermissionAssignments)
		{
			if(m_IsFolder) {
				writer.WriteValueAsAttribute<bool>(ns, "isFolder", true);
				writer.WriteValueAsAttribute<string>(ns, "path", m_Path);
			}
			else {
				writer.WriteObject<IRalrovoSerializable>(ns, keyName, nonPathItem);
			}

			if(exposePermissionAssignments) {
				WritePermissionAssignments(writer);
			}
		}

		protected void WritePermissionAssignments(IWriter writer)
		{
			// An empty collection is not written, and ReadPermissionAssignments turns a missing or
			// empty list into null, so an empty collection reads back as null.
			if(this.PermissionAssignments!=null && this.PermissionAssignments.Count > 0) {
				writer.WriteListOfObjects<PermissionAssignment>(XmlNamespace_Permissions, "permissions", "assignment", this.PermissionAssignments);
			}
		}

		protected void ReadCommonProperties<T>(string ns, string keyName, IReader reader) where T: IObjectWithPermissions, IRalrovoSerializable
		{
			m_IsFolder = reader.ReadValueAsAttribute<bool>(ns, "isFolder", false);
			if(m_IsFolder) {
				m_Path = reader.ReadValueAsAttribute<string>(ns, "path", string.Empty);
			}
			else {
				// The object is read as T and stored through the abstract ObjectWithPermissions
				// setter, and m_Path is left as it was.
				this.ObjectWithPermissions = reader.ReadObject<T>(ns, keyName);
			}
			ReadPermissionAssignments(reader);
		}

		protected void ReadPermissionAssignments(IReader reader)
		{
			var permissionAssignments = reader.ReadListOfObjects<PermissionAssignment>(XmlNamespace_Permissions, "permissions", "assignment");
			if(permissionAssignments != null && permissionAssignments.Count > 0) {
				m_PermissionAssignments = new PermissionAssignmentCollection();
				m_PermissionAssignments.AddRange(permissionAssignments);
			}
			else {
				m_PermissionAssignments = null;
			}
		}
		#endregion
	}
}
