/*
 * Keeps an ordered collection of mask state mappings in an array that is swapped for a new one,
 * not resized in place, when items are added or removed, and reads and writes it as a named list
 * of mapping elements through the persistence reader and writer. The hash of the current array
 * serves as a version stamp: UpdateInnerArray stores the new array's hash, and enumerators compare
 * it with the stamp they captured to detect changes. An empty collection is held as a null array,
 * which the members treat as zero items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel
{
    public class MaskStateMappings : IRalrovoSerializable, ICollection<MaskStateMapping>
    {
        /// <summary>
        /// Null stands for an empty collection; Count, Contains, CopyTo, Remove and enumeration all
        /// check for it.
        /// </summary>
        private MaskStateMapping[] m_Mappings;
        /// <summary>
        /// Version stamp of the current array; array GetHashCode is reference-based by default, so
        /// a replacement array normally gives a different value.
        /// </summary>
        private int m_ArrayHash;

        public int Count
        {
            get
            {
                return (m_Mappings != null ? m_Mappings.Length : 0);
            }
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "maskStateMappings"; }
        }

        public Guid TypeId
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The cast selects the IEnumerable overload; without it the call would bind back to this
        /// params constructor.
        /// </summary>
        public MaskStateMappings(params MaskStateMapping[] mappings)
            : this((IEnumerable<MaskStateMapping>)mappings)
        {

        }

        public MaskStateMappings(IEnumerable<MaskStateMapping> source)
        {
            AddRange(source);
        }

        public MaskStateMappings()
        {

        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects<MaskStateMapping>("http://dev.jalmedor.net/xml/esglcd", "maskStateMappings",
                "mapping", this);
        }

        public void ReadFrom(IReader reader)
        {
            IEnumerable<MaskStateMapping> list = reader.ReadListOfObjects<MaskStateMapping>(
                "http://dev.jalmedor.net/xml/esglcd", "maskStateMappings", "mapping");
            // Replaces the current contents instead of appending to them.
            UpdateInnerArray(list.ToArray());
        }

        #endregion

        #region ICollection<MaskStateMapping> Members

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(MaskStateMapping item)
        {
            if (m_Mappings == null)
                m_Mappings = new MaskStateMapping[1] { item };
            else
            {
                MaskStateMapping[] newArray = new MaskStateMapping[m_Mappings.Length + 1];
                m_Mappings.CopyTo(newArray, 0);
                newArray[m_Mappings.Length] = item;
                UpdateInnerArray(newArray);
            }
        }

        public void AddRange(IEnumerable<MaskStateMapping> items)
        {
            // Materializes the source once so its length is known before copying.
            MaskStateMapping[] arr = items.ToArray();
            if (m_Mappings == null)
                m_Mappings = arr;
            else
            {
                // For example, 2 existing items plus 3 new ones give an array of 5, with the new
                // items at indices 2 to 4.
                MaskStateMapping[] newArray = new MaskStateMapping[m_Mappings.Length + arr.Length];
                m_Mappings.CopyTo(newArray, 0);
                arr.CopyTo(newArray, m_Mappings.Length);
                UpdateInnerArray(newArray);
            }
        }

        void UpdateInnerArray(MaskStateMapping[] newArray)
        {
            if (newArray == null)
            {
                m_Mappings = newArray;
                m_ArrayHash = 0;
            }
            else
            {
                m_Mappings = newArray;
                m_ArrayHash = newArray.GetHashCode();
            }
        }

        private void CheckOperation(int oldHash)
        {
            if (oldHash != m_ArrayHash)
                throw new InvalidOperationException("Inner collection was modified during the process of enumeration.");
        }

        private IEnumerable<MaskStateMapping> Enumerate()
        {
            // Captured once per enumeration; foreach keeps walking the old array, but the check
            // before each yield throws on the next step after a replacement.
            int version = m_ArrayHash;
            if (m_Mappings != null)

                foreach (MaskStateMapping item in m_Mappings)
                {
                    CheckOperation(version);
                    yield return item;
                }
        }

        public void Clear()
        {
            // Null array and stamp 0, so Count reports 0 afterwards.
            UpdateInnerArray(null);
        }

        public bool Contains(MaskStateMapping item)
        {
            // Uses LINQ Contains with the default equality comparer.
            return m_Mappings == null ? false : m_Mappings.Contains(item);
        }

        public void CopyTo(MaskStateMapping[] array, int arrayIndex)
        {
            if (m_Mappings != null)
                m_Mappings.CopyTo(array, arrayIndex);
        }

        public bool Remove(MaskStateMapping item)
        {
            if (m_Mappings == null) return false;

            // Finds only the first item equal to the argument, so a duplicate leaves its later
            // copies in place.
            int index = Array.IndexOf(m_Mappings, item);
            if (index != -1)
            {
                // For example, removing index 1 from 4 items copies item 0, then items 2 and 3
                // into positions 1 and 2.
                MaskStateMapping[] newArray = new MaskStateMapping[m_Mappings.Length - 1];
                if (index > 0)
                    Array.Copy(m_Mappings, 0, newArray, 0, index);

                if (index < m_Mappings.Length)
                    Array.Copy(m_Mappings, index + 1, newArray, index, m_Mappings.Length - index - 1);
                UpdateInnerArray(newArray);
                return true;
            }
            else
                return false;
        }

        #endregion

        #region IEnumerable<MaskStateMapping> Members

        public IEnumerator<MaskStateMapping> GetEnumerator()
        {
            return Enumerate().GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion


    }
}
