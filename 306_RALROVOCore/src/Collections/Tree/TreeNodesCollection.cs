/*
 * Holds a node's ordered children and keeps each child's Parent in step with membership. Add and
 * AddToPositionAfterSelected set Parent to the owner node, and Remove clears it. Add refuses a
 * node whose Parent is set, so a node must be removed from its old collection before it moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Core.Collections.Tree
{
    /// <summary>
    /// Collection of sub nodes
    /// </summary>
    public class TreeNodesCollection<T> : IEnumerable<TreeNode<T>>
    {

        /// <summary>
        /// collection of the tree nodes
        /// </summary>
        List<TreeNode<T>> m_Nodes;
        /// <summary>
        /// This is the node whose children these are, and it becomes the Parent of each added node.
        /// It is null with the parameterless constructor.
        /// </summary>
        internal TreeNode<T> m_OwnerNode;

        /// <summary>
        /// Count of child nodes the this node has
        /// </summary>
        public int Count { get { return m_Nodes.Count; } }

        /// <summary>
        /// Gets node on specified index
        /// </summary>
        public TreeNode<T> this[int index]
        {
            get
            {
                return m_Nodes[index];
            }

        }

        #region Constructors

        /// <summary>
        /// Creates an empty TreeNodeCollection
        /// </summary>
        [Obsolete("Used before TreeViewList was available.")]
        public TreeNodesCollection()
            : this(null)
        { }

        internal TreeNodesCollection(TreeNode<T> owner)
        {
            m_OwnerNode = owner;
            m_Nodes = new List<TreeNode<T>>();
        }

        #endregion

        public void Add(TreeNode<T> node)
        {
            if (node.Parent != null)
                throw new ApplicationException("Node can't be child of more than one parent");
            m_Nodes.Add(node);
            node.Parent = m_OwnerNode;
        }

        public void Remove(TreeNode<T> node)
        {
            // Parent is cleared even when the node was not in this list.
            m_Nodes.Remove(node);
            node.Parent = null;
        }

        public bool Contains(TreeNode<T> node)
        {
            if (m_Nodes.Contains(node))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks the direct children first, then searches each child's subtree depth-first,
        /// stopping at the first match.
        /// </summary>
        public bool ContainsDeep(TreeNode<T> node)
        {
            var result = Contains(node);

            if (!result)
            {
                foreach (TreeNode<T> item in m_Nodes)
                {
                    result |= item.SubNodes.ContainsDeep(node);
                    if (result)
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// For children [a, b, c] with nodeSelect b, the result is [a, b, x, c]. If nodeSelect
        /// passes the owner check but is not in the list, nothing is inserted and nothing is
        /// thrown.
        /// </summary>
        public void AddToPositionAfterSelected(TreeNode<T> nodeToInsert, TreeNode<T> nodeSelect)
        {
            if (nodeToInsert.Parent != null)
                throw new ApplicationException("Node can't be child of more than one parent");
            if (nodeSelect.Parent != m_OwnerNode)
                throw new ApplicationException("Seelction node does not belong to this collection");
            foreach (TreeNode<T> item in m_Nodes)
            {
                if (item == nodeSelect)
                {
                    int index = m_Nodes.IndexOf(item);
                    m_Nodes.Insert(index + 1, nodeToInsert);
                    nodeToInsert.Parent = m_OwnerNode;
                    // Returning right after Insert ends the foreach before the changed list is
                    // enumerated any further.
                    return;
                }
            }
        }

        #region IEnumerable<TreeNode<T>> Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Nodes.GetEnumerator();
        }

        /// <summary>
        /// This enumerates the underlying List directly, so adding or removing children while it
        /// runs throws InvalidOperationException.
        /// </summary>
        public IEnumerator<TreeNode<T>> GetEnumerator()
        {
            return m_Nodes.GetEnumerator();
        }

        #endregion
    }
}
