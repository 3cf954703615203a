/*
 * Holds an ordered list of TemplateLink items together with an InsertIn flag. Every IList member
 * forwards straight to the private List, so ordering, duplicates, null items and out-of-range
 * index exceptions all behave exactly as they do for List<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Views.Dialog
{
    public class SelectHmiTemplateDialogResult : IList<TemplateLink>
    {
        /// <summary>
        /// Backing store for every list operation below. It is created in the constructor and never
        /// replaced.
        /// </summary>
        private List<TemplateLink> m_Results;
        /// <summary>
        /// Public flag that starts as false. Nothing in this class reads or changes it after
        /// construction.
        /// </summary>
        public bool InsertIn;
        public SelectHmiTemplateDialogResult()
        {
            m_Results = new List<TemplateLink>();
            InsertIn = false;
        }

        #region IList<TemplateLink> Members

        public TemplateLink this[int index]
        {
            get { return m_Results[index]; }
            set { m_Results[index] = value; }
        }
        public int Count
        {
            get { return m_Results.Count; }
        }
        /// <summary>
        /// Always false, so callers may add, insert and remove items freely.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TemplateLink item)
        {
            m_Results.Add(item);
        }

        public void Clear()
        {
            m_Results.Clear();
        }

        public bool Contains(TemplateLink item)
        {
            return m_Results.Contains(item);
        }

        public void CopyTo(TemplateLink[] array, int arrayIndex)
        {
            m_Results.CopyTo(array, arrayIndex);
        }

        public IEnumerator<TemplateLink> GetEnumerator()
        {
            return m_Results.GetEnumerator();
        }

        public int IndexOf(TemplateLink item)
        {
            return m_Results.IndexOf(item);
        }

        public void Insert(int index, TemplateLink item)
        {
            m_Results.Insert(index, item);
        }

        public bool Remove(TemplateLink item)
        {
            return m_Results.Remove(item);
        }

        public void RemoveAt(int index)
        {
            m_Results.RemoveAt(index);
        }

        /// <summary>
        /// Returns the same List enumerator as the generic version, so changing the list while
        /// enumerating it throws, as List&lt;T&gt; does.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Results.GetEnumerator();
        }
        #endregion IList<TemplateLink> Members
    }
}
