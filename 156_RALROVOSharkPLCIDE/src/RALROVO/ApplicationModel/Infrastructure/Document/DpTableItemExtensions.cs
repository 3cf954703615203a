/*
 * Extension methods that walk a tree of TreeModelGeneric nodes: two climb the Parent chain of a
 * DpTableItem, the others list a subtree in depth-first pre-order using explicit stacks instead of
 * recursion. All are lazy iterators, so nothing is walked until the result is enumerated.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Data;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public static class DpTableItemExtensions
    {
        /// <summary>
        /// Yields the item, then each ancestor in turn, ending with the root (the first node whose
        /// Parent is null); a lone node yields just itself.
        /// </summary>
        public static IEnumerable<DpTableItem>
        ParentsAndSelf(this DpTableItem dpTableItem)
        {
            while (dpTableItem.Parent != null)
            {
                yield return dpTableItem;
                dpTableItem = dpTableItem.Parent as DpTableItem;
            }

            yield return dpTableItem;
        }

        /// <summary>
        /// Ancestors only, nearest first, without the item itself; stops at a null Parent or at a
        /// parent that is not a DpTableItem, since the pattern match fails on both.
        /// </summary>
        public static IEnumerable<DpTableItem>
        Parents(this DpTableItem dpTableItem)
        {
            TreeModelGeneric<DpTableItem> parentNodeGeneric;
            while ((parentNodeGeneric = dpTableItem.Parent)
                   is DpTableItem parent)
            {
                yield return parent;
                dpTableItem = parent;
            }
        }

        /// <summary>
        /// Each node is followed by its whole subtree before the next node comes.
        /// </summary>
        public static IEnumerable<T> WithDescendantsFlat<T>(this IEnumerable<T> nodes)
                where T : TreeModelGeneric<T>
        {
            foreach (T node in nodes)
            {
                yield return node;
                foreach (T cnode in node.Descendants()) yield return cnode;
            }
        }

        public static IEnumerable<T> Descendants<T>(this T node)
            where T : TreeModelGeneric<T>
        {
            if (node.HasChildren)
            {
                Stack<T> S = new Stack<T>(10);
                Stack<int> I = new Stack<int>(10);

                int j = 0;
                S.Push(node);
                I.Push(0);

                while (S.Count > 0)
                {
                    while ((S.Count > 0) &&
                           ((node = S.Peek()).Children.Count <= (j = I.Peek())))
                    {
                        S.Pop(); I.Pop();
                    }

                    if (S.Count == 0) break;

                    while (j < node.Children.Count)
                    {
                        T child = node.Children[j++];
                        I.Pop();
                        I.Push(j);

                        // A null child is skipped but still counted in the index.
                        if (child == null) continue;

                        if (child.HasChildren)
                        {
                            S.Push(child);
                            I.Push(0);
                            yield return child;
                            break;
                        }
                        yield return child;
                    }
                }
            }
        }

        public static IEnumerable<T> DescendantsAndSelf<T>(this T node)
            where T : TreeModelGeneric<T>
        {
            yield return node;
            foreach (T cnode in node.Descendants()) yield return cnode;
        }

    }
}
