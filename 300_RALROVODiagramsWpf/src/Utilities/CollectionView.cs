/*
 * Base for a list view whose indexer and Count forward to GetAt, SetAt and GetCount, which a
 * subclass overrides to show some other storage through IList. Add, Insert, RemoveAt and Clear
 * throw NotSupportedException, so the view's length can change only in the storage behind it.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public class CollectionView<RetType> : IList<RetType>
    {
        public CollectionView()
        {
        }

        /// <summary>
        /// The indexer passes the index on unchanged, so any range check is the override's to make.
        /// </summary>
        protected virtual RetType GetAt(int i)
        {
            throw new NotImplementedException();
        }

        protected virtual void SetAt(int i, ref RetType val)
        {
            throw new NotImplementedException();
        }

        protected virtual int GetCount()
        {
            throw new NotImplementedException();
        }

        #region IList<RetType> Members

        public int IndexOf(RetType item)
        {
            throw new NotImplementedException();
        }

        public void Insert(int index, RetType item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public RetType this[int index]
        {
            get
            {
                return this.GetAt(index);
            }
            set
            {
                // SetAt gets the setter's own value by ref, so an override that assigns to it
                // changes only that local copy.
                this.SetAt(index, ref value);
            }
        }

        #endregion

        #region ICollection<RetType> Members

        public void Add(RetType item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(RetType item)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(RetType[] array, int arrayIndex)
        {
            throw new System.NotImplementedException();
        }

        public int Count
        {
            // Reports whatever GetCount returns, so Count follows the storage behind the view at
            // each read.
            get { return this.GetCount(); }
        }

        public bool IsReadOnly
        {
            get { throw new NotImplementedException(); }
        }

        public bool Remove(RetType item)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable<RetType> Members

        public IEnumerator<RetType> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }

        #endregion

    }
}
