/*
 * Enumerates the items of a node collection and all its descendants depth first, placing each node
 * either before or after its children. When includeOwner is set and the collection has an owner
 * node, that node's item comes first in pre-order or last in post-order. Each GetEnumerator call
 * starts a new walk that reads the collections as it goes.
 */
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Core.Collections.Tree
{
    public class TraverseEnumerator<T> : IEnumerable<T>
    {
        TreeNodesCollection<T> m_Collection;
        bool m_IncludeOwner;
        bool m_PostOrder = false;

        public TraverseEnumerator( TreeNodesCollection<T> collection, bool includeOwner )
            : this( collection, includeOwner, false )
        { }

        public TraverseEnumerator( TreeNodesCollection<T> collection, bool includeOwner, bool postOrder )
        {
            this.m_Collection = collection;
            this.m_IncludeOwner = includeOwner;
            this.m_PostOrder = postOrder;
        }

        /// <summary>
        /// The owner is read from m_Collection rather than the parameter; every call in this class
        /// passes m_Collection, so the two match.
        /// </summary>
        IEnumerator<T> CreateTraverseEnumerator( TreeNodesCollection<T> collection )
        {
            if ( m_IncludeOwner && !m_PostOrder && m_Collection.m_OwnerNode != null )
            {
                yield return m_Collection.m_OwnerNode.Item;
            }

            IEnumerator<T> childrenEnumerator = _CreateTraverseEnumerator( collection );

            while ( childrenEnumerator.MoveNext() )
            {
                yield return childrenEnumerator.Current;
            }
            if ( m_IncludeOwner && m_PostOrder && m_Collection.m_OwnerNode != null )
            {
                yield return m_Collection.m_OwnerNode.Item;
            }
        }

        /// <summary>
        /// Recurses through SubNodes with one nested iterator per tree level, so each item is
        /// passed up through every level above it.
        /// </summary>
        IEnumerator<T> _CreateTraverseEnumerator( TreeNodesCollection<T> collection )
        {
            foreach ( TreeNode<T> node in collection )
            {
                if ( !m_PostOrder )
                {
                    yield return node.Item;
                }
                IEnumerator<T> childrenEnumerator = _CreateTraverseEnumerator( node.SubNodes );
                while ( childrenEnumerator.MoveNext() )
                {
                    yield return childrenEnumerator.Current;
                }
                if ( m_PostOrder )
                {
                    yield return node.Item;
                }
            }
        }
        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return CreateTraverseEnumerator( m_Collection );
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return CreateTraverseEnumerator( m_Collection );
        }

        #endregion
    }
}
