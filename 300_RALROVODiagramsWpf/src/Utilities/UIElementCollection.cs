/*
 * Typed IList<T> wrapper over a WPF UIElementCollection. Each operation forwards to the underlying
 * collection, casting items with as UIElement on the way in and as T on the way out. AsReadOnly
 * returns a second wrapper that shares the same underlying collection with the read-only flag set.
 * Mutating calls on that wrapper throw NotSupportedException, while changes made through the
 * original stay visible in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public class UIElementCollection<T> : IList<T>, ICollection<T>, IEnumerable<T>
        where T : DependencyObject
    {
        private System.Windows.Controls.UIElementCollection m_elements;
        /// <summary>
        /// Set only by the private copy constructor, so a wrapper made by the public constructor
        /// stays writable.
        /// </summary>
        private bool m_readOnly;

        public System.Windows.Controls.UIElementCollection UnderlayingColl
        {
            get { return m_elements; }
            private set { m_elements = value; }
        }

        public UIElementCollection(UIElement visualParent, FrameworkElement logicalParent)
        {
            // The new collection is tied to visualParent and logicalParent, so elements added
            // through this wrapper become children of those parents.
            UnderlayingColl = new System.Windows.Controls.UIElementCollection(visualParent, logicalParent);
        }
        private UIElementCollection(UIElementCollection<T> coll)
        {
            UnderlayingColl = coll.UnderlayingColl;
            m_readOnly = true;
        }
        public IList<T> AsReadOnly()
        {
            return new UIElementCollection<T>(this);
        }
        #region IList<T> Member

        public int IndexOf(T item)
        {
            return UnderlayingColl.IndexOf(item as UIElement);
        }

        public void Insert(int index, T item)
        {
            if (IsReadOnly) throw new NotSupportedException("collection is read only");
            UnderlayingColl.Insert(index, item as UIElement);
        }

        public T this[int index]
        {
            get
            {
                // Returns null when the stored element is not a T.
                return UnderlayingColl[index] as T;
            }
            set
            {
                if (IsReadOnly) throw new NotSupportedException("collection is read only");
                UnderlayingColl[index] = value as UIElement;
            }
        }

        #endregion

        #region ICollection<T> Member

        public void Add(T item)
        {
            if (IsReadOnly) throw new NotSupportedException("collection is read only");
            UnderlayingColl.Add(item as UIElement);
        }

        public bool Contains(T item)
        {
            return UnderlayingColl.Contains(item as UIElement);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            UnderlayingColl.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            get { return m_readOnly; }
        }

        public bool Remove(T item)
        {
            if (IsReadOnly) throw new NotSupportedException("collection is read only");
            // The Contains check lets Remove report false for absent items, as ICollection<T>
            // requires, because the underlying Remove returns nothing.
            if (UnderlayingColl.Contains(item as UIElement))
            {
                UnderlayingColl.Remove(item as UIElement);
                return true;
            }
            return false;
        }

        #endregion

        #region IEnumerable<T> Member

        public IEnumerator<T> GetEnumerator()
        {
            // Elements that are not a T are yielded as null rather than skipped, so the
            // enumeration length matches Count.
            foreach (UIElement e in UnderlayingColl)
                yield return e as T;
        }

        #endregion

        #region IList<T> Member


        public void RemoveAt(int index)
        {
            if (IsReadOnly) throw new NotSupportedException("collection is read only");
            UnderlayingColl.RemoveAt(index);
        }

        public void Clear()
        {
            if (IsReadOnly) throw new NotSupportedException("collection is read only");
            UnderlayingColl.Clear();
        }

        #endregion

        #region ICollection<T> Member

        public int Count
        {
            get { return UnderlayingColl.Count; }
        }

        #endregion

        #region IEnumerable Member

        /// <summary>
        /// The non-generic enumerator yields the elements without casting them.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (UIElement e in UnderlayingColl)
                yield return e;
        }

        #endregion
    }
}
