using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Tree
{
	/// <summary>
	/// Represents permission tree item which can be assigned predefined permissions for current principal.
	/// </summary>
	public abstract class PermissionTreeItem : IRalrovoSerializable
	{
		public const string PermissionTreeXmlNamespace= "http://schemas.permtree.example/permission-tree";
		// Specific data.
		public const string Specific_BranchExclusion= "BranchExclusion";


		protected bool m_IsFolder;
		protected string m_Path;
		protected PermissionAssignmentCollection m_PermissionAssignments;

		protected abstract IObjectWithPermissions ObjectWithPermissions { get; set; }

		#region IRalrovoSerializable Members
		public abstract Guid TypeId { get; }

		public abstract string DefaultName { get; }

		public abstract void ReadFrom(IReader reader);

		public abstract void WriteTo(IWriter writer);
		#endregion

		public PermissionAssignmentCollection PermissionAssignments
		{
			get { return m_PermissionAssignments; }
		}

		#region Constructors.
		/// <summary>
		/// Initializes the instance for an "entity" id, i.e. the one that corresponds to a database entity.
		/// </summary>
		public PermissionTreeItem ()
		{
			// An entity item takes its path from ObjectWithPermissions instead of m_Path.
			m_IsFolder= false;
			m_Path= null;
		}

		/// <summary>
		/// Initializes the instance for an arbitrary path which may not correspond to a database entity.
		/// </summary>
		public PermissionTreeItem (string path)
		{
			// A folder item owns its path directly and need not match a database entity.
			m_IsFolder= true;
			m_Path = path;
		}
		#endregion

		public string Path
		{
			get
			{
				if (m_IsFolder)
				{
					return m_Path;
				}

				// Null until ReadCommonProperties or a subclass sets the object, so callers must
				// handle a null path.
				if (ObjectWithPermissions != null)
				{
					return ObjectWithPermissions.Path;
				}

				return null;
			}
			set
			{
				// Setting the path on an entity item is silently ignored; its path always comes
				// from the object.
				if (m_IsFolder)
				{
					m_Path= value;
				}
			}
		}

		public bool IsFolder
		{
			get { return m_IsFolder; }
		}

		public void AddPermissions(PermissionAssignment assignment)
		{
			// The collection is created lazily; null means no assignments, and the other methods
			// test for that.
			if (m_PermissionAssignments == null)
			{
				m_PermissionAssignments= new PermissionAssignmentCollection();
			}

			m_PermissionAssignments.Add(assignment);
		}

		public static void AddPermissionsToPredefinedTree<T>(Tree<T> predefinedTree, Tree<T> treeWithPermissions)
		{
			Dictionary<string, PermissionAssignmentCollection> pathToPermissions= new Dictionary<string, PermissionAssignmentCollection>();

			// The first pass must run before the second: it fills the path map that the second
			// pass reads. Only the returned item paths are compared, so two trees line up only
			// when they give equal path strings at every depth.
			ProceedWithPathToPermissionsMapping<T>(pathToPermissions, "/", treeWithPermissions.RootNodes, true); // true ~ create.
			ProceedWithPathToPermissionsMapping<T>(pathToPermissions, "/", predefinedTree.RootNodes, false); // false ~ map to prepared permissions.
		}

		/// <summary>
		/// Folders are written as attributes and entities as a nested object; ReadCommonProperties
		/// expects the same choice through the "isFolder" flag.
		/// </summary>
		protected void WriteCommonProperties(string ns, string keyName, IRalrovoSerializable nonPathItem, IWriter writer, bool exposePermissionAssignments)
		{
			if (m_IsFolder)
			{
				writer.WriteValueAsAttribute<bool>(ns, "isFolder", true);
				writer.WriteValueAsAttribute<string>(ns, "path", m_Path);
			}
			else
			{
				writer.WriteObject<IRalrovoSerializable>(ns, keyName, nonPathItem);
			}

			if (exposePermissionAssignments)
			{
				WritePermissionAssignments(writer);
			}
		}

		protected void WritePermissionAssignments(IWriter writer)
		{
			// An empty collection is skipped, and on read ReadPermissionAssignments turns an
			// absent list back into null.
			if (PermissionAssignments != null && PermissionAssignments.Count > 0)
			{
				writer.WriteListOfObjects<PermissionAssignment>("http://schemas.permtree.example/permissions", "permissions", "assignment", PermissionAssignments);
			}
		}

		protected void ReadCommonProperties<T>(string ns, string keyName, IReader reader)
			where T: IObjectWithPermissions, IRalrovoSerializable
		{
			// A missing "isFolder" attribute reads as false, so the item is treated as an entity.
			m_IsFolder= reader.ReadValueAsAttribute<bool>(ns, "isFolder", false);

			if (m_IsFolder)
			{
				m_Path= reader.ReadValueAsAttribute<string>(ns, "path", string.Empty);
			}
			else
			{
				this.ObjectWithPermissions= reader.ReadObject<T>(ns, keyName);
			}
			ReadPermissionAssignments(reader);
		}

		protected void ReadPermissionAssignments(IReader reader)
		{
			IList<PermissionAssignment> permissionList= reader.ReadListOfObjects<PermissionAssignment>("http://schemas.permtree.example/permissions", "permissions", "assignment");

			// An empty list is normalised to null, which keeps "no permissions" in one form.
			if (permissionList != null && permissionList.Count > 0)
			{
				m_PermissionAssignments= new PermissionAssignmentCollection();
				m_PermissionAssignments.AddRange(permissionList);
			}
			else
			{
				m_PermissionAssignments= null;
			}
		}

		static void ProceedWithPathToPermissionsMapping<T>(Dictionary<string, PermissionAssignmentCollection> pathToPermissions, string pathSoFar, TreeNodesCollection<T> treeNodes, bool create)
		{
			for (int i= 0; i < treeNodes.Count; i++)
			{
				PermissionTreeItem item= treeNodes[i].Item as PermissionTreeItem;

				if (item != null)
				{
					// Each level adds "/" plus the item path, so root item "a" maps to "//a" and
					// its child "b" to "//a/b". Both passes build keys the same way, so they still
					// match.
					string path= pathSoFar + "/" + item.Path; // Since paths can be weird, e.g. "/root/folder1///file1.txt", we rather do not use '.Combine' here.

					if (create)
					{
						if (item.m_PermissionAssignments != null)
						{
							// Items without assignments add no entry, so the matching target item
							// keeps whatever it had.
							pathToPermissions[path]= item.m_PermissionAssignments;
						}
					}
					else
					{
						PermissionAssignmentCollection permissions;
						
						if (pathToPermissions.TryGetValue(path, out permissions))
						{
							if (permissions != null) // Otherwise the source path did not have any permission assigned.
							{
								item.m_PermissionAssignments= permissions;
							}
						}
					}

					// Recursion goes on only under items that are PermissionTreeItem; subtrees
					// under any other item are skipped.
					ProceedWithPathToPermissionsMapping<T>(pathToPermissions, path, treeNodes[i].SubNodes, create);
				}
			}
		}

		#region Rights tree related.
		/// <summary>
		/// Method for prepareing a right tree in which a parent right is always merged with its children.
		/// All permissions in the returned dictionary represent grants or denials from a root towards an in-hierarchical level node.
		/// This should suite the user if (s)he wants to prevent performing an operation if (s)he has a denial somewhere in the upper levels.
		/// </summary>
		public static Dictionary<IObjectWithPermissions, Permissions> PrepareRightsTree<T>(IRalrovoPrincipal principal, IList<PermissionItemTree<T>> trees, bool preferDeny)
			where T: PermissionTreeItem
		{
			// One stack is shared across all trees; each level pushes before recursing and pops
			// after, so it is empty again between root nodes.
			Dictionary<IObjectWithPermissions, Permissions> foundPermissions= new Dictionary<IObjectWithPermissions, Permissions>();
			Stack<Permissions> permissionStack= new Stack<Permissions>();

			for (int t= 0; t < trees.Count; t++)
			{
				// Trees that do not define rights add nothing to the result.
				if (trees[t].DefinesRights)
				{
					AssignPermissions(principal, permissionStack, foundPermissions, trees[t].RootNodes, preferDeny);
				}
			}

			return foundPermissions;
		}

		static void AssignPermissions<T>(IRalrovoPrincipal principal, Stack<Permissions> accumulatedPermissions, Dictionary<IObjectWithPermissions, Permissions> foundPermissions, TreeNodesCollection<T> subNodes, bool preferDeny)
			where T: PermissionTreeItem
		{
			for (int n= 0; n < subNodes.Count; n++)
			{
				// Any failure while processing a node, including a failed cast, skips that node
				// and its whole subtree, and the loop goes on with the next sibling. The stack is
				// restored to its depth before the node.
				int depthBeforeNode = accumulatedPermissions.Count;
				try
				{					
					PermissionTreeItem item= (PermissionTreeItem) subNodes[n].Item;
					if (item != null)
					{
						// Calculate permissions to push on the top of the stack.
						Permissions levelPermissions= new Permissions();

						#region Assign permission on the same level.
						if (item.m_PermissionAssignments != null)
						{
							for (int p= 0; p < item.m_PermissionAssignments.Count; p++)
							{
								PermissionAssignment permissionAssignment= item.m_PermissionAssignments[p];
								// Only assignments whose owner permits this principal count toward
								// the level.
								if (permissionAssignment != null && permissionAssignment.PermissionOwner != null && permissionAssignment.PermissionOwner.IsPermitted(principal))
								{
                                    Permissions.MergePermissions(levelPermissions, permissionAssignment.Permissions, preferDeny, true);
								}
							}
						}
						#endregion

                        // Must be popped after the recursion below so that sibling nodes do not
                        // inherit this level.
                        accumulatedPermissions.Push(levelPermissions);

                        // Merging happens before the descent, so a parent's entry holds only the
                        // levels from the root down to itself.
                        MergePermissionsToRightsTable(item.ObjectWithPermissions, accumulatedPermissions, foundPermissions, preferDeny);

                        // Go deeper in the tree.
	                    AssignPermissions(principal, accumulatedPermissions, foundPermissions, subNodes[n].SubNodes, preferDeny);

						// Remove & keep on working ...
                        accumulatedPermissions.Pop();
					}
				}
				catch
				{
					while (accumulatedPermissions.Count > depthBeforeNode)
						accumulatedPermissions.Pop();
				}
			}
		}

        static void MergePermissionsToRightsTable(IObjectWithPermissions objectWithPermissions, Stack<Permissions> accumulatedLevelPermissions, Dictionary<IObjectWithPermissions, Permissions> foundPermissions, bool preferDeny)
        {
            if (objectWithPermissions != null)
            {
                // Now merge permissions from the parent levels (top down) into a current object permissions (bottom up).
                Permissions p;
                // Items are in a "pull order", i.e. from the top of the stack (last element), to the bottom of the stack (first element).
                Permissions[] permissions = accumulatedLevelPermissions.ToArray();
                Permissions totalPermissions = new Permissions();
                // ToArray yields the top of the stack first, so the current level is merged first
                // and the root last.
                for (int i = 0; i < permissions.Length; i++)
                {
                    Permissions.MergePermissions(totalPermissions, permissions[i], preferDeny, false);
                }

                // An object reached by several paths, or in several trees, has each path total
                // merged into its single entry.
                if (foundPermissions.TryGetValue(objectWithPermissions, out p))
                { // Merge in a new path.
                    Permissions.MergePermissions(p, totalPermissions, preferDeny, false);
                }
                else
                { // First time.
                    foundPermissions.Add(objectWithPermissions, totalPermissions);
                }
            }

        }
		#endregion
	}
}
