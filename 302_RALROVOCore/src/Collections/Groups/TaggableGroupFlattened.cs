namespace RALROVO.Core.Collections.Groups
{
    using System.Collections.Generic;
    using System.Linq;

    using RALROVO.Core.Extensions;

    /// <summary>
    ///    Class implements flattened group of the elements. All element are placed in one common flattened
    ///    collection and aditionally there is multilevel index over them. This index is useful while
    ///    hierarchy needs to be search through, but e.g. while paging (offset and count) is applied
    ///    index is not useful very much - in worst scenario the complexity of searching next item
    /// </summary>
    /// <typeparam name="T">The external (outer, provided) type of the item in the collection</typeparam>
    /// <typeparam name="K">The internal (flattened) type of the data stored in the group</typeparam>
    public class TaggableGroupFlattened<T, K>
    {
        internal TaggableGroupTreeAccelerator<T> m_Root;
        private List<K> m_OrderedSequenceHelper;
        private K[]     m_OrderedSequence;

        public TaggableGroupFlattened(string name)
        {
            this.m_OrderedSequenceHelper = new List<K>(200);

            this.m_Root = new TaggableGroupTreeAccelerator<T>(0);
        }

        internal bool TryAdd(T item, CreateNewItemToOrderedListDelegate<T, K> createNewItemToOrderedList, int depth, int order)
        {
            var retItem = createNewItemToOrderedList(item, null, depth, order);
            if (retItem.Item2) // if wants to be added
            {
                this.m_OrderedSequenceHelper.Add(retItem.Item1); 
                return true;
            }

            return false;
        }

        internal void AddPathSegment(string pathSegment, int depth, int order, CreateNewItemToOrderedListDelegate<T, K> createNewItemToOrderedList, TaggableGroupTreeAccelerator<T> accel, out TaggableGroupTreeAccelerator<T> newLevelAccel)
        {
            // The new level starts at the current sequence length, which is where its folder
            // entry, if added, is placed.
            newLevelAccel = new TaggableGroupTreeAccelerator<T>(this.m_OrderedSequenceHelper.Count);

            var retItem = createNewItemToOrderedList(default(T), pathSegment, depth, order);
            if (retItem.Item2) // if wants to be added
            {
                this.m_OrderedSequenceHelper.Add(retItem.Item1);
            }

            // Duplicate folder names get underscores appended until unique, so the second "x" is
            // reached as "x_".
            while (accel.NextLevelAccelerator.ContainsKey(pathSegment)) // if already contains
            {
                pathSegment += "_"; // allows use underscore!
            }

            accel.NextLevelAccelerator.Add(pathSegment, newLevelAccel);
        }

        internal void RemoveLastElement()
        {
            if (this.m_OrderedSequenceHelper.Count > 0)
            {
                this.m_OrderedSequenceHelper.RemoveAt(this.m_OrderedSequenceHelper.Count - 1);
            }
        }

        /// <summary>
        /// Must be called after building and before any retrieval; afterwards no more items can be
        /// added.
        /// </summary>
        internal void Consolidate()
        {
            this.m_OrderedSequence = this.m_OrderedSequenceHelper.ToArray();
            this.m_OrderedSequenceHelper = null;
        }

        public K[] RetrieveTreeAndDataPointDescriptions(string[] pathSegments, out int totalCount, int offset, int count, out int nextOffset, System.Func<K[], K[]> userTransform)
        {
            int divider = 0;
            if (pathSegments != null)
            {
                var accel = this.m_Root;
                for (var i = 0; i < pathSegments.Length; i++)
                {
                    if (pathSegments[i] == null)
                    {
                        throw new System.ArgumentNullException("pathSegments");
                    }

                    // Each segment must name an existing child of the previous level or the call
                    // throws.
                    if (!accel.NextLevelAccelerator.TryGetValue(pathSegments[i], out accel))
                    {
                        throw new System.ArgumentException("Invalid path segment");
                    }
                }

                divider = accel.Offset;
            }

            if (userTransform == null)
            {
                totalCount = this.m_OrderedSequence.Length;
                // Paging is measured from the start of the requested folder; totalCount is still
                // the whole sequence length.
                return this.m_OrderedSequence.ExtractArray(divider + offset, count, out nextOffset);
            }
            else
            {
                // With a user transform the path offset is ignored and paging starts from the
                // start of the transformed result; a null result counts as empty.
                var seqence = userTransform(this.m_OrderedSequence);
                if (seqence == null)
                {
                    seqence = new K[0];
                }

                totalCount = seqence.Length;

                return seqence.ExtractArray(offset, count, out nextOffset);
            }
        }
    }
}
