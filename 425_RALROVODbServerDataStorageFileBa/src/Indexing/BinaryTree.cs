/*
 * Provides an unbalanced binary search tree ordered by a supplied comparer, built once from a list
 * and then searched. CreateTree sorts the items and inserts them in the order given by
 * CreateInsertOrder, which puts midpoints first so the tree stays shallow without rebalancing.
 * FindClosest walks down from a given node or from the root.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing {
    public class BinaryTree<T,C> where T : class where C : IComparer<T> {
        private readonly C m_Comparer;
        private BinaryTreeNode<T> m_Root;

        public BinaryTree(C comparer) {
            m_Comparer = comparer;
        }

        public BinaryTreeNode<T> Root {
            get { return m_Root; }
        }

        private static void Swap(ref List<int> list1, ref List<int> list2) {
            List<int> tmp = list1;
            list1 = list2;
            list2 = tmp;
        }

        /// <summary>
        /// Returns each index from 0 to count-1 exactly once: midpoints of ever finer intervals
        /// first, then the two ends last. For count 5, parents [0,4] give midpoint 2, then [0,2,4]
        /// give 1 and 3, so the result is [2,1,3,0,4]. For count 1, new int[1] yields [0].
        /// </summary>
        public static int[] CreateInsertOrder(int count) {
            if (count <= 0) {
                return new int[0];
            }
            if (count == 1) {
                return new int[1];
            }
            List<int> indexes = new List<int>();
            List<int> parents = new List<int>();
            List<int> children = new List<int>();
            parents.AddRange(new[] { 0, count - 1 });
            // Each pass adds the midpoint of every gap wider than one between neighbouring
            // parents, and stops once every index is a parent.
            while (parents.Count < count) {
                for (int i = 0; i < parents.Count; i++) {
                    int bIx = parents[i];
                    children.Add(bIx);
                    if (i + 1 < parents.Count) {
                        int fIx = parents[i + 1];
                        int nIx = ((bIx + fIx) / 2);
                        if ((bIx < nIx) && (nIx < fIx)) {
                            children.Add(nIx);
                            indexes.Add(nIx);
                        }
                    }
                }
                Swap(ref parents, ref children);
                children.Clear();
            }
            indexes.Add(0);
            indexes.Add(count - 1);
            return indexes.ToArray();
        }

        internal static BinaryTree<T, C> CreateTree(List<T> items, C comparer) {
            var tree = new BinaryTree<T, C>(comparer);
            // Sorts the caller's list in place; the insertion order relies on sorted input, so
            // that index midpoints are median items.
            items.Sort(comparer);
            var order = CreateInsertOrder(items.Count);
            foreach (var ix in order) {
                T item = items[ix];
                tree.Add(item);
            }
            return tree;
        }

        /// <summary>
        /// The dummy item becomes the root, so Root is not null even when the index has no
        /// variables.
        /// </summary>
        internal static BinaryTree<T, C> CreateEmptyTree(T dummy, C comparer) {
            var tree = new BinaryTree<T, C>(comparer);
            tree.Add(dummy);
            return tree;
        }

        internal void Add(T data) {
            if (m_Root == null) {
                m_Root = new BinaryTreeNode<T>(data);
                return;
            }
            BinaryTreeNode<T> curr = m_Root;
            while (curr != null) {
                int comparison = m_Comparer.Compare(data, curr.Data);
                if (comparison == 0) {
                    throw new InvalidOperationException("Binary-tree contains item: '" + data + "'");
                }
                if (comparison < 0) {
                    if (curr.Left == null) {
                        curr.AttachLeft(data);
                        return;
                    }
                    curr = curr.Left;
                }
                else if (comparison > 0) {
                    if (curr.Right == null) {
                        curr.AttachRight(data);
                        return;
                    }
                    curr = curr.Right;
                }
            }
            throw new InvalidOperationException("Item not added to Binary-tree: '" + data + "'");
        }

        /// <summary>
        /// Returns the matching node with res 0. Otherwise it returns the last node visited, with
        /// res negative if data would go to that node's left and positive if to its right. On an
        /// empty tree it returns null with res 0.
        /// </summary>
        public BinaryTreeNode<T> FindClosest(BinaryTreeNode<T> parent, out int res, T data) {
            res = 0;
            if (m_Root == null) {
                return null;
            }

            var curr = parent ?? m_Root;
            while (curr != null) {
                res = m_Comparer.Compare(data, curr.Data);
                if (res == 0) {
                    return curr;
                }
                if (res < 0) {
                    if (curr.Left == null) {
                        return curr;
                    }
                    curr = curr.Left;
                }
                else {
                    if (curr.Right == null) {
                        return curr;
                    }
                    curr = curr.Right;
                }
            }
            return null;
        }
    }
}
