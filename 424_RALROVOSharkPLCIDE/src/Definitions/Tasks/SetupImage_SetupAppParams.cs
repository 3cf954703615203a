/*
 * Finds one contiguous byte range covering a set of (offset, byte count) items.
 * DataChains.Construct links items into trees in which each child starts exactly where its parent
 * ends, then picks the longest run from each tree. It takes the run with the most bytes and merges
 * the others into it, filling holes with gap items. The input array must be sorted by offset,
 * because chaining stops at the first item that starts past the current end. DataChain measures
 * itself from its first item's start to its last item's end, so its items must stay in offset
 * order.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// A plain range: DataOffset is the first byte and ByteCount is the number of bytes.
    /// </summary>
    public class DataItem
    {
        public int DataOffset;
        public int ByteCount;

        public DataItem(int dataOffset, int byteCount)
        {
            DataOffset = dataOffset;
            ByteCount = byteCount;
        }
    }

    /// <summary>
    /// A node of a chaining tree. Every child starts at this node's end, so each root-to-leaf path
    /// is a run of adjacent ranges.
    /// </summary>
    public class DataChainItem
    {
        private int m_DataOffset;
        private int m_ByteCount;

        public int ByteCount
        {
            get { return m_ByteCount; }
            set { m_ByteCount = value; }
        }
        public int DataOffset
        {
            get { return m_DataOffset; }
            set { m_DataOffset = value; }
        }
        private List<DataChainItem> m_Items = new List<DataChainItem>();
        public List<DataChainItem> Items
        {
            get { return m_Items; }
        }

        /// <summary>
        /// Bytes on the longest path from this node down. Example: a 2-byte node has children of 4
        /// and 1 bytes, and the 1-byte child has a 6-byte child. The result is 2 + max(4, 7) = 9.
        /// </summary>
        public int MaximalChainLength
        {
            get
            {
                int max = 0;
                for (int i = 0; i < m_Items.Count; i++)
                {
                    if (m_Items[i].MaximalChainLength > max)
                    {
                        max = m_Items[i].MaximalChainLength;
                    }   
                }
                max += m_ByteCount;
                return max;
            }
        }

        /// <summary>
        /// Edges on the deepest path, 0 for a leaf. The example tree above has depth 2.
        /// </summary>
        public int MaximalDepth
        {
            get
            {
                int depth = 0;
                if (m_Items.Count > 0)
                {
                    for (int i = 0; i < m_Items.Count; i++)
                    {
                        if (m_Items[i].MaximalDepth > depth)
                        {
                            depth = m_Items[i].MaximalDepth;
                        }
                    }
                    depth += 1;
                }
                return depth;
            }
        }

        public DataChainItem(int dataOffset, int byteCount)
        {
            m_DataOffset = dataOffset;
            m_ByteCount = byteCount;
        }

        public bool CanAppend(int offset, int byteCount)
        {
            // Tests adjacency only. byteCount is ignored, and a range that overlaps this node's
            // end is not appendable.
            if (m_DataOffset + m_ByteCount == offset)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the new child so the caller can keep chaining from it. Returns null when the
        /// offset does not start at this node's end.
        /// </summary>
        public DataChainItem TryToAppend(int offset, int byteCount)
        {
            if (CanAppend(offset, byteCount))
            {
                DataChainItem newItem = new DataChainItem(offset, byteCount);
                m_Items.Add(newItem);
                return newItem;
            }
            return null;
        }

        public override string ToString()
        {
            return
                $"O:{m_DataOffset} C:{m_ByteCount} I:{m_Items.Count} = {this.MaximalChainLength}/{this.MaximalDepth}";
        }
    }

    public class DataChain
    {
        private List<DataItem> m_Items = new List<DataItem>();

        public List<DataItem> Items
        {
            get { return m_Items; }
        }

        public int DataOffset
        {
            get
            {
                if(m_Items.Count>0)
                    return m_Items[0].DataOffset;
                return 0;
            }
        }

        /// <summary>
        /// The span from the first item's start to the last item's end, gaps included. An empty
        /// chain gives 0.
        /// </summary>
        public int ByteCount
        {
            get
            {
                if (m_Items.Count > 0)
                    return (m_Items[m_Items.Count - 1].DataOffset -
                            this.DataOffset + 
                            m_Items[m_Items.Count - 1].ByteCount);
                return 0;
            }
        }

        /// <summary>
        /// Extends this chain to cover each source item that reaches outside it; items fully inside
        /// are ignored. Front pieces are inserted at index 0 and tail pieces are appended, which
        /// keeps offset order. DataOffset and ByteCount are recomputed from the items after every
        /// insertion.
        /// </summary>
        public void Merge(DataChain source)
        {
            for (int i = 0; i < source.Items.Count; i++)
            {
                if (source.Items[i].DataOffset < this.DataOffset ||
                    (source.Items[i].DataOffset + source.Items[i].ByteCount) > (this.DataOffset + this.ByteCount))
                {
                    if (source.Items[i].DataOffset < this.DataOffset)
                    {
                        // Example: this chain covers 10 to 20 and the source item is offset 4, 3
                        // bytes. length is min(6, 3) = 3, a gap item (7, 3) is inserted, then (4,
                        // 3), and the chain now starts at 4 with 16 bytes. Because length never
                        // exceeds the distance to the chain start, the gap item is always
                        // inserted.
                        int length = Math.Min((this.DataOffset - source.Items[i].DataOffset), source.Items[i].ByteCount);
                        if ((source.Items[i].DataOffset + length - 1) < this.DataOffset)
                        {
                            //Missing interval
                            m_Items.Insert(0,
                                           new DataItem(source.Items[i].DataOffset + length,
                                                        this.DataOffset -
                                                        (source.Items[i].DataOffset + length)));
                        }
                        m_Items.Insert(0, new DataItem(source.Items[i].DataOffset, length));


                    }

                    // The tail case is checked against the range already widened above. Example:
                    // for a chain from 4 to 20 and a source item (22, 4), offset is 22 and length
                    // is 4, so a gap (20, 2) is added, then (22, 4). An overlapping source item
                    // (18, 5) adds only (20, 3).
                    if ((source.Items[i].DataOffset + source.Items[i].ByteCount) > (this.DataOffset + this.ByteCount))
                    {
                        int offset = Math.Max((this.DataOffset + this.ByteCount), source.Items[i].DataOffset);
                        int length = source.Items[i].ByteCount - (offset - source.Items[i].DataOffset);
                        if (offset > (this.DataOffset + this.ByteCount))
                        {
                            //Missing interval
                            m_Items.Add(new DataItem((this.DataOffset + this.ByteCount),
                                                     offset - (this.DataOffset + this.ByteCount)));
                        }
                        m_Items.Add(new DataItem(offset, length));
                    }


                }
            }
        }
    }

    public class DataChains
    {
        /// <summary>
        /// Holds the roots of the chaining trees built by Construct.
        /// </summary>
        private List<DataChainItem> m_Lists = new List<DataChainItem>();

        /// <summary>
        /// Works depth-first. It appends every item that starts exactly at the chain's end,
        /// recurses from that item's index and marks the item visited. Sorted input lets the loop
        /// stop at the first item starting beyond the end. One item can join several branches, so
        /// equal paths may repeat.
        /// </summary>
        private void ChainItems(DataItem[] items, bool[] visitedItems, DataChainItem chain, int startOffset)
        {
            for (int i = startOffset; i < items.Length; i++)
            {
                if (chain.DataOffset + chain.ByteCount < items[i].DataOffset)
                    break;

                if (chain.CanAppend(items[i].DataOffset, items[i].ByteCount))
                {
                    DataChainItem newItem = chain.TryToAppend(items[i].DataOffset, items[i].ByteCount);
                    ChainItems(items, visitedItems, newItem, i);
                    visitedItems[i] = true;
                }
            }
        }

        /// <summary>
        /// Follows the child with the longest chain, preferring the shallower child on a tie and
        /// the earlier child when depth also ties. It adds each node on the way as a DataItem, so
        /// the result is one run of adjacent items.
        /// </summary>
        private void CompactChain(DataChainItem root, DataChain compacted)
        {
            int max = 0;
            for (int i = 1; i < root.Items.Count; i++)
            {
                if (root.Items[i].MaximalChainLength >= root.Items[max].MaximalChainLength)
                {
                    if (root.Items[i].MaximalChainLength == root.Items[max].MaximalChainLength)
                    {
                        if (root.Items[i].MaximalDepth < root.Items[max].MaximalDepth)
                        {
                            max = i;
                        }
                    }
                    else
                    {
                        max = i;
                    }
                }
            }

            if (root.Items.Count > 0)
            {
                DataChainItem item = root.Items[max];

                compacted.Items.Add(new DataItem(root.DataOffset, root.ByteCount));

                CompactChain(item, compacted);
            }
            else
                compacted.Items.Add(new DataItem(root.DataOffset, root.ByteCount));



        }

        public DataChain Construct(DataItem[] items)
        {
            bool[] visitedItems = new bool[items.Length];

            // Each unvisited item starts a new tree. Items pulled in as children are marked
            // visited and start no tree of their own; the root itself is not marked.
            if (items.Length > 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (!visitedItems[i])
                    {
                        DataItem di = items[i];
                        //New list
                        DataChainItem rootNode = new DataChainItem(di.DataOffset, di.ByteCount);
                        // Chaining scans from index 0, not from i, so a root can gather any later
                        // item in the array.
                        ChainItems(items, visitedItems, rootNode, 0);
                        m_Lists.Add(rootNode);
                    }
                }
            }

            List<DataChain> compacteds = new List<DataChain>();

            for (int i = 0; i < m_Lists.Count; i++)
            {
                DataChain compacted = new DataChain();
                this.CompactChain(m_Lists[i], compacted);
                compacteds.Add(compacted);
            }
            //Find largest block 
            int o = 0;
            // Picks the compacted run with the most bytes; the first one wins a tie.
            for (int i = 1; i < compacteds.Count; i++)
            {
                if (compacteds[i].ByteCount > compacteds[o].ByteCount)
                {
                    o =( i);
                }
            }

            // Every other run is merged into the chosen one in list order, so the final range
            // spans the bytes of all items, with gap items for the holes.
            for (int i = 0; i < compacteds.Count; i++)
            {
                if (i != o)
                {
                    compacteds[o].Merge(compacteds[i]);
                }
            }

            // On a fresh instance, only an empty input leaves compacteds empty. That case returns
            // an empty chain with offset 0 and 0 bytes.
            if (o < compacteds.Count)
                return compacteds[o];

            return new DataChain();
        }
    }
}
