/*
 * Groups diagram objects so they share a transform, and keeps each member's attached logical group
 * pointing back at the group. Adding a child sets that attached value to this group, and removing
 * one resets it to null, so the collection and the attached values stay in step. The group caches
 * its own matrix and a chained matrix that also includes its ancestors' transforms.
 * TransformChanged rebuilds both, ParentTransformChanged rebuilds only the chain, and both then
 * pass the change to each child through DiagramComponent.ParentTransformChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf
{
    public class LogicalGroup : DependencyObject, IList<DependencyObject>, ICollection<DependencyObject>, IEnumerable<DependencyObject>, IEnumerable
    {
        public LogicalGroup()
        {
            // Transform.Identity is a frozen shared instance, so each group clones it to get its
            // own modifiable MatrixTransform. Later assignments to Matrix change these objects in
            // place.
            CachedTransform = (MatrixTransform)Transform.Identity.Clone();
            CachedChainedTransform = (MatrixTransform)Transform.Identity.Clone();
            m_Children = new List<DependencyObject>();
        }

        /// <summary>
        /// The group's own transform. The next field holds that transform combined with all
        /// ancestor groups' transforms.
        /// </summary>
        internal MatrixTransform CachedTransform;
        internal MatrixTransform CachedChainedTransform;

        protected List<DependencyObject> m_Children;

        public void TransformChanged()
        {
            Matrix transform;
            Matrix chainedTransform;
            TransformationsHelper.GetObjectTransforms(this, out transform, out chainedTransform);
            CachedTransform.Matrix = transform;
            CachedChainedTransform.Matrix = chainedTransform;
            // Children are notified only after both caches are set. A child that is itself a
            // LogicalGroup reads this group's CachedChainedTransform in its
            // ParentTransformChanged.
            foreach (var child in m_Children)
                DiagramComponent.ParentTransformChanged(child);
        }

        /// <summary>
        /// Rebuilds only the chained matrix: the group's own matrix is kept and the parent's
        /// chained matrix is appended, so the group's own transform is applied first. With no parent
        /// the chain equals the own matrix.
        /// </summary>
        public void ParentTransformChanged()
        {
            var parent = DiagramComponent.GetLogicalGroup(this);
            var transform = CachedTransform.Matrix;

            if (parent != null)
                transform.Append(parent.CachedChainedTransform.Value);

            CachedChainedTransform.Matrix = transform;

            foreach (var child in m_Children)
                DiagramComponent.ParentTransformChanged(child);
        }

        #region ICollection<DependencyObject> Members

        public void CopyTo(Array array, int index)
        {
            m_Children.CopyTo((DependencyObject[])array, index);
        }

        public int Count
        {
            get { return m_Children.Count; }
        }

        public bool IsSynchronized
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public object SyncRoot
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion

        #region IList<DependencyObject> Members

        public IEnumerator GetEnumerator()
        {
            return m_Children.GetEnumerator();
        }

        public int IndexOf(DependencyObject item)
        {
            return m_Children.IndexOf(item);
        }

        public void Insert(int index, DependencyObject item)
        {
            m_Children.Insert(index, item);
            DiagramComponent.SetLogicalGroup(item, this);
        }

        DependencyObject IList<DependencyObject>.this[int index]
        {
            get
            {
                return m_Children[index];
            }
            set
            {
                // Replacing a child with a different object detaches the old one. Assigning the
                // same object only sets its group again.
                if (m_Children[index] != value)
                    DiagramComponent.SetLogicalGroup(m_Children[index], null);
                m_Children[index] = value;
                DiagramComponent.SetLogicalGroup(value, this);
            }
        }

        public void Add(DependencyObject item)
        {
            m_Children.Add(item);
            DiagramComponent.SetLogicalGroup(item, this);
        }

        public bool Contains(DependencyObject item)
        {
            return m_Children.Contains(item);
        }

        public void CopyTo(DependencyObject[] array, int arrayIndex)
        {
            m_Children.CopyTo(array, arrayIndex);
        }

        public bool Remove(DependencyObject item)
        {
            // The attached group is cleared only when the item was actually in the list.
            if (m_Children.Remove(item))
            {
                DiagramComponent.SetLogicalGroup(item, null);
                return true;
            }
            return false;
        }

        #endregion

        #region IEnumerable<DependencyObject> Members

        IEnumerator<DependencyObject> IEnumerable<DependencyObject>.GetEnumerator()
        {
            return m_Children.GetEnumerator();
        }

        #endregion

        public void RemoveAt(int index)
        {
            // The child is read before removal so its attached group can be cleared. An invalid
            // index throws before anything changes.
            DiagramComponent.SetLogicalGroup(m_Children[index], null);
            m_Children.RemoveAt(index);
        }

        public void Clear()
        {
            // Every child is detached before the list is emptied.
            foreach (var child in m_Children)
                DiagramComponent.SetLogicalGroup(child, null);
            m_Children.Clear();
        }


        public bool IsReadOnly
        {
            get { return false; }
        }
    }
}
