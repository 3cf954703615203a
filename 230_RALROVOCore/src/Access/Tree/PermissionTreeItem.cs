using System;
using RALROVO.Core;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Control;
using System.Collections.Generic;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Collections;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.Core.Access.Tree
{
    /// <summary>
    /// Represents the common base class for all object that can have permissions, are part of tree-like permission definition.
    /// </summary>
    public abstract class PermissionTreeItem : IRalrovoSerializable
    {

        #region Public constants

        /// <summary>
        /// Namespace to use when serializing and deserializing.
        /// </summary>
        public const string PermissionTreeXmlNamespace = "http://dev.vendor.example/permission-tree";

        /// <summary>
        /// Serialization parameter used to specify which ObjectWithPermission objects should be and should not be serialized.
        /// </summary>
        public const string Specific_BranchExclusion = "BranchExclusion";
        #endregion

        #region Protected and private fields

        /// <summary>
        /// Defines whether the item is an item that can have subordinates. Such items can be e.g. root
        /// directories.
        /// </summary>
        protected bool m_IsFolder;

        /// <summary>
        /// Used only when m_IsFolder is true. Represents the path to the item.
        /// </summary>
        protected string m_Path;

        /// <summary>
        /// Permissions assignments for this item.
        /// </summary>
        protected PermissionAssignmentCollection m_PermissionAssignments;

        #endregion

        #region Protected properties

        /// <summary>
        /// Gets and sets the object the instance references.
        /// </summary>
        protected abstract IObjectWithPermissions ObjectWithPermissions { get; set; }

        #endregion

        #region Public properties

        public PermissionAssignmentCollection PermissionAssignments
        {
            get { return m_PermissionAssignments; }
        }

        #endregion

        #region public IRalrovoSerializable members

        /// <summary>
        /// Gets GUID of each serializable type.
        /// </summary>
        public abstract Guid TypeId { get; }

        /// <summary>
        /// Gets default serialization name of each type. It is used when serializing an object
        /// without using attributes. It is also used when serializing a type that is not part of
        /// some composition type.
        /// </summary>
        public abstract string DefaultName { get; }

        /// <summary>
        /// Reads the object from a reader.
        /// </summary>
        public abstract void ReadFrom(IReader reader);

        /// <summary>
        /// Writes the object to a writer.
        /// </summary>
        public abstract void WriteTo(IWriter writer);

        #endregion

        #region Public static methods

        /// <summary>
        /// Method that should be used to update the tree with permissions. 
        /// </summary>
        /// <typeparam name="T">Type of tree to be updated.</typeparam>
        /// <param name="predefinedTree">Tree that contains nodes defined manually.</param>
        /// <param name="treeWithPermissions">Tree that contains nodes representing file structures, all permissions and definitions
        /// whether particular branch defines rights or permissions are contained in the node.</param>
        public static void AddPermissionsToPredefinedTree<T>(Tree<T> predefinedTree, Tree<T> treeWithPermissions)
        {
            // This dictionary will map the path to the permission
            Dictionary<string, PermissionAssignmentCollection> pathToPermissions = new Dictionary<string, PermissionAssignmentCollection>();

            // Create the mapping from paths to permissions
            ProceedWithPathToPermissionsMapping<T>(pathToPermissions, "/", treeWithPermissions.RootNodes, true);

            // Prepare full paths for the predefined nodes and assign permissions where possible
            ProceedWithPathToPermissionsMapping<T>(pathToPermissions, "/", predefinedTree.RootNodes, false);
        }

        /// <summary>
        /// Proceeds with path to permission assignment
        /// </summary>
        /// <typeparam name="T">Type of the trees.</typeparam>
        /// <param name="pathToPermissions">Container for permission assignments that are mapped to the paths</param>
        /// <param name="pathSoFar">Path from the root node to this point.</param>
        /// <param name="treeNodes">Tree nodes to proceed now.</param>
        /// <param name="create">Whether the permission assignments mapping should be initially created or assigned to the proper
        /// permission objects.</param>
        private static void ProceedWithPathToPermissionsMapping<T>(Dictionary<string, PermissionAssignmentCollection> pathToPermissions, string pathSoFar, TreeNodesCollection<T> treeNodes, bool create)
        {
            // For each item in the list
            for (int i = 0; i < treeNodes.Count; i++)
            {
                // Nodes whose item is not a PermissionTreeItem are skipped together with their
                // whole subtree.
                PermissionTreeItem item = treeNodes[i].Item as PermissionTreeItem;

                // If the item is not null
                if (item != null)
                {
                    // Prepare path to the item
                    string pathToItem = pathSoFar + "/" + item.Path;

                    // If it is creation time
                    if (create)
                    {
                        // If the item has a permission assignment
                        if (item.m_PermissionAssignments != null)
                        {
                            // Remember this permission for the path
                            pathToPermissions[pathToItem] = item.m_PermissionAssignments;
                        }
                    }
                    else
                    {
                        // Seek for permission that should be assigned to this item
                        PermissionAssignmentCollection permissions;
                        // On the assign pass, a node whose path is missing from the map keeps its
                        // own assignments and is not cleared.
                        if (pathToPermissions.TryGetValue(pathToItem, out permissions) && permissions != null)
                        {
                            // Set the permission
                            item.m_PermissionAssignments = permissions;
                        }
                    }

                    // Recursive call to cover sub nodes
                    ProceedWithPathToPermissionsMapping<T>(pathToPermissions, pathToItem, treeNodes[i].SubNodes, create);
                }
            }
        }

        /// <summary>
        /// Prepares the rights tree.
        /// </summary>
        /// <param name="principal">Current principal. Used to confirm or not the right assignment via PermitAssignment object.</param>
        /// <param name="trees">One or more permission trees.</param>
        /// <param name="preferDeny">Prefer deny of allow.</param>
        /// <returns>Returns a set of objects (those that are in the trees) with adjusted Permissions object, that
        /// to the "resultPermissions" are applied all that apply in the tree relevant for particular object.</returns>
        public static Dictionary<IObjectWithPermissions, Permissions> PrepareRightsTree<T>(IRalrovoPrincipal principal, IList<PermissionItemTree<T>> trees, bool preferDeny)
            where T : PermissionTreeItem
        {
            // Prepare clean dictionary of objects and the permissions applied to them
            Dictionary<IObjectWithPermissions, Permissions> foundPermissions = new Dictionary<IObjectWithPermissions, Permissions>();

            // Create internal stack as container of permissions processed in recursion while sweeping the tree down
            Stack<Permissions> accumulatedPermissions = new Stack<Permissions>();

            // For each tree in the list
            for (int i = 0; i < trees.Count; i++)
            {
                // If tree defines rights
                if (trees[i].DefinesRights)
                {
                    // Results accumulate across trees, so an object that appears in several rights
                    // trees gets its permissions from all of them merged.
                    AssignPermissions<T>(principal, accumulatedPermissions, foundPermissions, trees[i].RootNodes, preferDeny);
                }
            }

            return foundPermissions;
        }

        /// <summary>
        /// Assigns permissions recursively.
        /// </summary>
        /// <param name="principal">Current principal. </param>
        /// <param name="accumulatedPermissions">Stack for permissions that are active ( inherited ) from parent level.</param>
        /// <param name="foundPermissions">Container for the result.</param>
        /// <param name="subNodes">Subset of a tree to proceed to determinate the result.</param>
        private static void AssignPermissions<T>(IRalrovoPrincipal principal, Stack<Permissions> accumulatedPermissions, Dictionary<IObjectWithPermissions, Permissions> foundPermissions, TreeNodesCollection<T> subNodes, bool preferDeny)
            where T : PermissionTreeItem
        {
            // For each node in the tree level
            for (int i = 0; i < subNodes.Count; i++)
            {
                // Any exception for a node skips that node and its subtree silently. The stack is
                // restored to its depth before the node, so the remaining siblings do not inherit
                // a level left by the failed node.
                int depthBeforeNode = accumulatedPermissions.Count;
                try
                {
                    // A direct cast, unlike the as used in the path mapping; a non-null item of
                    // another type throws and is swallowed by the catch below.
                    PermissionTreeItem item = (PermissionTreeItem)subNodes[i].Item;

                    // If the node is not null
                    if (item != null)
                    {
                        // Prepare local container to store Permissions assignments of this node.
                        Permissions currentNodePermissions = new Permissions();

                        // If the node has permission assignment
                        if (item.m_PermissionAssignments != null)
                        {
                            // For each assignment
                            for (int j = 0; j < item.m_PermissionAssignments.Count; j++)
                            {
                                PermissionAssignment assignment = item.m_PermissionAssignments[j];

                                // If the permission assignment is related to one principal in the list of current principals
                                if ((assignment != null) && (assignment.PermissionOwner != null) && (assignment.PermissionOwner.IsPermitted(principal)))
                                {
                                    // Merge the permissions to the local permission set of this object.
                                    Permissions.MergePermissions(currentNodePermissions, assignment.Permissions, preferDeny, true);
                                }
                            }
                        }

                        // Push permissions from current level to the stack.
                        accumulatedPermissions.Push(currentNodePermissions);

                        // Finalize rights rights assignment at this level.
                        MergePermissionsToRightsTable(item.ObjectWithPermissions, accumulatedPermissions, foundPermissions, preferDeny);

                        // Proceed recursively with sub nodes.
                        AssignPermissions<T>(principal, accumulatedPermissions, foundPermissions, subNodes[i].SubNodes, preferDeny);

                        // Pop permissions from this level.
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

        /// <summary>
        /// Merges all rights from accumulated levels to the rights table.
        /// </summary>
        private static void MergePermissionsToRightsTable(IObjectWithPermissions objectWithPermissions, Stack<Permissions> accumulatedLevelPermissions, Dictionary<IObjectWithPermissions, Permissions> foundPermissions, bool preferDeny)
        {
            // Folder nodes with no referenced object contribute to inheritance only and get no
            // entry in the result.
            if (objectWithPermissions != null)
            {
                Permissions processedObjectAggregatedPermissions;

                // This loop will merge the accumulated PermitAssignments from level below to level above ( e.i. merge from last to first )
                Permissions[] currentAccumulatedLevelPermissions = accumulatedLevelPermissions.ToArray();

                // Merge the permission objects from the array AND IN THE CORRECT ORDER.
                Permissions mergedAccumulatedPermissions = new Permissions();
                // Stack.ToArray lists the top first, so merging runs from the current node up to
                // the root.
                for (int i = 0; i < currentAccumulatedLevelPermissions.Length; i++)
                {
                    Permissions.MergePermissions(mergedAccumulatedPermissions, currentAccumulatedLevelPermissions[i], preferDeny, false);
                }

                // If there is key in the table for the node object, merge rights
                if (foundPermissions.TryGetValue(objectWithPermissions, out processedObjectAggregatedPermissions))
                {
                    // An object reached again, through another path or tree, has the new result
                    // merged into its existing entry.
                    Permissions.MergePermissions(processedObjectAggregatedPermissions, mergedAccumulatedPermissions, preferDeny, false);
                }
                else // Add key to the table.
                {

                    foundPermissions.Add(objectWithPermissions, mergedAccumulatedPermissions);
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        public PermissionTreeItem()
        {
            m_IsFolder = false;
            m_Path = null;
        }

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        /// <param name="path">Path to be assigned to the instance.</param>
        public PermissionTreeItem(string path)
        {
            m_IsFolder = true;
            m_Path = path;
        }

        /// <summary>
        /// Gets the path to the item. For a folder its own path is returned, otherwise the path of the referenced object.
        /// The path can be set for folders only.
        /// </summary>
        public string Path
        {
            get
            {
                if (m_IsFolder)
                    return m_Path;
                else if (this.ObjectWithPermissions != null)
                    return this.ObjectWithPermissions.Path;
                // A non-folder item with no referenced object has a null path. The path mapping
                // then builds the key with an empty segment.
                return null;
            }
            set
            {
                // Assigning the path of a non-folder is ignored without error.
                if (m_IsFolder)
                    m_Path = value;
            }
        }

        public bool IsFolder
        {
            get { return m_IsFolder; }
        }

        /// <summary>
        /// Adds a next permissions assignment to the item.
        /// </summary>
        public void AddPermissions(PermissionAssignment assignment)
        {
            // The collection is created lazily, so null means the item has no assignments.
            if (m_PermissionAssignments == null)
                m_PermissionAssignments = new RALROVO.Core.Access.Control.PermissionAssignmentCollection();

            m_PermissionAssignments.Add(assignment);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Writes common properties. This method may be used by the derived classes when the need to
        /// write permissions assignments or the directory / item access method is required.
        /// </summary>
        /// <param name="ns">XML namespace to use for serialization.</param>
        /// <param name="keyName">Name of the element that holds direct reference to the object.</param>
        /// <param name="writer">Writer the object is serialized into.</param>
        protected void WriteCommonProperties(string ns, string keyName, IRalrovoSerializable nonPathItem, IWriter writer, bool exposePermissionAssignments)
        {
            // If the item is not an ordinary object
            if (m_IsFolder)
            {
                // Write the special flag to indicate that it is atypic 
                writer.WriteValueAsAttribute<bool>(ns, "isFolder", true);

                // Write the path.
                writer.WriteValueAsAttribute<string>(ns, "path", m_Path);
            }
            else
            {
                // Non-folder items write the referenced object in place of a path.
                // ReadCommonProperties reads it back the same way.
                writer.WriteObject(ns, keyName, nonPathItem);
            }

            // When this is false no assignments are written, and on read the item will have a null
            // collection.
            if (exposePermissionAssignments)
            {
                // Write permissions / priority.
                this.WritePermissionAssignments(writer);
            }
        }

        /// <summary>
        /// Writes the permissions 
        /// </summary>
        protected void WritePermissionAssignments(IWriter writer)
        {
            // If there are permissions
            if (PermissionAssignments != null && PermissionAssignments.Count > 0)
            {
                // Write the permissions that are assigned to the object
                writer.WriteListOfObjects<PermissionAssignment>("http://dev.vendor.example/permissions", "permissions", "assignment", PermissionAssignments);
            }
        }

        /// <summary>
        /// Reads common properties. This method may be used by the derived 
        /// </summary>
        protected void ReadCommonProperties<T>(string ns, string keyName, IReader reader)
            where T : IObjectWithPermissions, IRalrovoSerializable
        {
            // Read the flag whether this element is a folder.
            m_IsFolder = reader.ReadValueAsAttribute<bool>(ns, "isFolder", false);

            // If it is a folder node
            if (m_IsFolder)
            {
                // Read the descendant path.
                m_Path = reader.ReadValueAsAttribute<string>(ns, "path", String.Empty);
            }
            else
            {
                // Read the object
                this.ObjectWithPermissions = reader.ReadObject<T>(ns, keyName);
            }

            // Read the Permissions
            ReadPermissionAssignments(reader);
        }

        /// <summary>
        /// An empty or missing list reads as null, matching the lazy creation in AddPermissions.
        /// </summary>
        protected void ReadPermissionAssignments(IReader reader)
        {
            // Read the Permissions
            IList<PermissionAssignment> perms = reader.ReadListOfObjects<PermissionAssignment>("http://dev.vendor.example/permissions", "permissions", "assignment");

            if ((perms != null) && (perms.Count > 0))
            {
                m_PermissionAssignments = new PermissionAssignmentCollection();
                this.m_PermissionAssignments.AddRange(perms);
            }
            else
            {
                m_PermissionAssignments = null;
            }
        }
        #endregion
    }
}
