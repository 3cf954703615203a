/*
 * Holds a fixed array of HMI state mappings, exposes it as a read-only collection, and saves and
 * loads it through the persistence framework. The contents come only from the constructor or from
 * ReadFrom, and ReadFrom replaces the whole array. The mutating ICollection members throw. Count,
 * CopyTo and enumeration treat a null array as empty. Concrete subclasses supply Clone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    [SerializationGuid("2ED62BFB-A8CC-479C-A12B-E4CDB3B246B2")]
    public abstract class HmiStateMappingsBase<TMapping> : IRalrovoSerializable, ICollection<TMapping>, ICloneable where TMapping : HmiStateMapping
    {
        #region Fields

        /// <summary>
        /// The constructor and ReadFrom never store null here, so null appears only when a subclass
        /// assigns it.
        /// </summary>
        protected TMapping[] m_Mappings;

        #endregion

        #region IRalrovoSerializable

        public abstract object Clone();

        public string DefaultName
        {
            get { return GetType().FullName; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public virtual void ReadFrom(IReader reader)
        {
            var value = reader.ReadListOfAbstractObjects("http://dev.example/shark-ide-2", "m", "s", new object[0]);

            if (value != null)
            {
                // OfType drops list items that are not TMapping, including nulls, so a mixed list
                // loads only the matching entries; when the reader returns null, the current array
                // is kept.
                m_Mappings = value.OfType<TMapping>().ToArray();
            }
        }

        public virtual void WriteTo(IWriter writer)
        {
            // A null or empty set writes no list at all.
            if (m_Mappings != null && m_Mappings.Length > 0)
            {
                writer.WriteListOfAbstractObjects("http://dev.example/shark-ide-2", "m", "s", m_Mappings);
            }
        }

        #endregion

        #region Constructors
        public HmiStateMappingsBase(IEnumerable<TMapping> mappings)
        {
            // ToArray copies the sequence, so later changes to the caller's source do not reach
            // this collection; a null argument makes ToArray throw.
            m_Mappings = mappings.ToArray();
        }
        #endregion

        #region ICollection Members

        public int Count
        {
            get { return m_Mappings == null ? 0 : m_Mappings.Length; }
        }

        public bool IsReadOnly
        {
            // Always true, to match Add, Clear and Remove, which throw NotSupportedException.
            get { return true; }
        }

        public virtual int IndexOf(TMapping mapping)
        {
            return Array.IndexOf(m_Mappings, mapping);
        }

        public bool Contains(TMapping item)
        {
            return IndexOf(item) != -1;
        }

        public void CopyTo(TMapping[] array, int arrayIndex)
        {
            if (m_Mappings != null)
            {
                m_Mappings.CopyTo(array, arrayIndex);
            }
        }

        public System.Collections.Generic.IEnumerator<TMapping> GetEnumerator()
        {
            if (m_Mappings != null)
            {
                foreach (TMapping item in m_Mappings)
                {
                    yield return item;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(TMapping item)
        {
            throw new System.NotSupportedException();
        }

        public void Clear()
        {
            throw new System.NotSupportedException();
        }

        public bool Remove(TMapping item)
        {
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
