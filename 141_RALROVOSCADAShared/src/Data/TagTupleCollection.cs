/*
 * Holds an array of TagTuple values that can be cloned, compared, tested for containment,
 * serialized as a list of t elements and merged with another collection. A null array and an empty
 * array are kept apart: Equals treats them as different, and WriteTo writes nothing for null.
 * Merge concatenates arrays, so the collection may hold duplicates.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Holds collection of Key-Value secondary data types
    /// </summary>
    [SerializationGuid("0078300B-471E-4F4B-B13E-1C02CB145695")]
    public class TagTupleCollection : IMergeableAndSerializable
    {
        /// <summary>
        /// Secondary data types (Key-Value)
        /// </summary>
        private TagTuple[] m_TagTuples = null;
        public TagTuple[] TagTuples
        {
            get { return m_TagTuples; }
            // The setter stores the caller's array itself, so later changes to that array show up
            // in this collection.
            set { m_TagTuples = value; }
        }

        /// <summary>
        /// Clones current instance
        /// </summary>
        public TagTupleCollection Clone()
        {
            // Each tuple is rebuilt through TagTuple.Clone, so the copy gets its own array, and a
            // null array stays null.
            TagTupleCollection ttc = new TagTupleCollection();
            if (m_TagTuples != null)
            {
                int len = m_TagTuples.Length;
                ttc.TagTuples = new TagTuple[len];
                for (int x = 0; x < len; x++)
                    ttc.TagTuples[x] = this.TagTuples[x].Clone();
            }
            else
                ttc.TagTuples = null;
            return ttc;
        }

        public override bool Equals(object obj)
        {
            TagTupleCollection o = obj as TagTupleCollection;
            if (o == null)
                return false;

            // Comparison is by position: [a,b] and [b,a] are not equal, and a null array is equal
            // only to another null array.
            if (this.TagTuples == null && o.TagTuples == null)
                return true;

            if (this.TagTuples == null || o.TagTuples == null)
                return false;

            int len;
            if ((len = this.TagTuples.Length) == o.TagTuples.Length)
            {
                for (int x = 0; x < len; x++)
                    if (this.TagTuples[x] != o.TagTuples[x])
                        return false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when every tuple of otherCollection has an equal tuple somewhere in this
        /// one, regardless of order or repeats; for example, [a,b,c] contains [c,a,a]. An empty
        /// other array gives true. The search is a nested scan over both arrays.
        /// </summary>
        public bool Contains(TagTupleCollection otherCollection)
        {
            if (otherCollection == null)
                throw new ArgumentNullException("otherCollection");

            if (otherCollection.m_TagTuples == null)
                throw new ArgumentNullException("otherCollection.tagTuples");

            for (int i = 0; i < otherCollection.m_TagTuples.Length; i++)
            {
                bool found = false;
                
                TagTuple t = otherCollection.m_TagTuples[i];
                for (int x = 0; x < this.m_TagTuples.Length; x++)
                {
                    if (t.Equals(this.m_TagTuples[x]))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        #region IRalrovoSerializable Members

        /// <summary>
        /// DefaultName
        /// </summary>
        public string DefaultName
        {
            get { return "ttc"; }
        }


        /// <summary>
        /// Gets TypeId of object type
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }


        /// <summary>
        /// Reads on object from reader stream
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            // The list is copied into a fresh array; a null list leaves the collection with a null
            // array.
            IList<TagTuple> tagList = reader.ReadListOfObjects<TagTuple>("http://schemas.example/scada/datapoints", "tags", "t");
            if (tagList != null)
                m_TagTuples = new List<TagTuple>(tagList).ToArray();
            else
                m_TagTuples = null;
        }


        /// <summary>
        /// Writes object to writer stream
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (m_TagTuples != null)
                writer.WriteListOfObjects<TagTuple>("http://schemas.example/scada/datapoints", "tags", "t", m_TagTuples);
        }

        #endregion

        #region IMergeable Members

        public bool Merge(IMergeable other)
        {
            if (other is TagTupleCollection)
            {
                if (this.m_TagTuples != null && (other as TagTupleCollection).TagTuples != null)
                {
                    // When both arrays are present, the result is this collection's tuples
                    // followed by the other's, with no duplicates removed. For example, [a,b]
                    // merged with [b] gives [a,b,b].
                    List<TagTuple> tags = new List<TagTuple>(this.m_TagTuples.Length + (other as TagTupleCollection).TagTuples.Length);
                    tags.AddRange(this.m_TagTuples);
                    tags.AddRange((other as TagTupleCollection).TagTuples);
                    this.m_TagTuples = tags.ToArray();
                }
                else
                {
                    // If either side is null, the other side's array is taken by reference and is
                    // not copied. If the other side is null, this collection's tuples are kept.
                    this.m_TagTuples = (other as TagTupleCollection).TagTuples ?? this.m_TagTuples;
                }
                return true;
            }
            // Any other IMergeable is rejected, and this collection is left unchanged.
            return false;
        }
        #endregion
    }
}
