/*
 * Static helpers for TreeNode trees: copying a subtree, visiting nodes depth-first, a search that
 * a delegate can prune or stop, find-or-create lookup among children, and clearing children. The
 * recursive helpers handle a node before its SubNodes, and a null source gives null or does
 * nothing. BuildNode and Clean are extension methods, and so is Do, which returns its input so
 * calls can be chained.
 */
using System;
using System.Collections.Generic;



namespace RALROVO.Core.Collections.Tree
{
    public static class TreeHelper
    {
        public delegate bool FindDelegate<T>(TreeNode<T> node, int depth, out bool cont);

        [Obsolete]
        public static TreeNode<T> CloneDeep<T>(TreeNode<T> source) where T : ICloneable
        {
            TreeNode<T> root = null;

            if (source != null)
            {
                // Each level gets a new node holding a Clone of the item, so the copy shares no
                // nodes and no items with the source.
                root = new TreeNode<T>((T)source.Item.Clone());

                foreach (TreeNode<T> node in source.SubNodes)
                {
                    root.SubNodes.Add(CloneDeep(node));
                }
            }

            return root;
        }

        public static TreeNode<T> CloneShallow<T>(TreeNode<T> source)
        {
            TreeNode<T> root = null;

            if (source != null)
            {
                // New nodes are built, but each one holds the same Item reference as its source
                // node.
                root = new TreeNode<T>(source.Item);

                foreach (TreeNode<T> node in source.SubNodes)
                {
                    root.SubNodes.Add(CloneShallow(node));
                }
            }

            return root;
        }

        public static void ForEach<T>(TreeNode<T> source, Action<TreeNode<T>> del)
        {
            if (source != null)
            {
                // process the node itself then the subnodes
                del(source);
                foreach (TreeNode<T> node in source.SubNodes)
                {
                    ForEach(node, del);
                }
            }
        }

        public static void Find<T>(TreeNode<T> source, FindDelegate<T> del)
        {
            bool ignore = true;
            Find<T>(source, del, 0, out ignore);
        }
        /// <summary>
        /// The same cont value both reports this subtree's result to the caller and decides whether
        /// the caller goes on to later siblings.
        /// </summary>
        private static void Find<T>(TreeNode<T> source, FindDelegate<T> del, int depth, out bool cont)
        {
            cont = false;

            if (source != null)
            {
                // call the delegate on the node. stop if it returns false
                bool dilresult = del(source, depth, out cont);

                // Children are searched only when the delegate returns true and also sets cont. If
                // it returns false but sets cont true, this subtree is skipped and the search goes
                // on with the next sibling.
                if (cont && dilresult)
                    foreach (TreeNode<T> node in source.SubNodes)
                    {
                        Find(node, del, depth + 1, out cont);

                        // If a child sets cont false, the loop returns with cont still false, so
                        // every ancestor stops in turn and the whole search ends.
                        if (!cont)
                            return;
                    }
            }
        }
        public static IEnumerable<T> PreOrder<T>(TreeNode<T> source)
        {
            return new TraverseEnumerator<T>(source.SubNodes, true);
        }

        public static IEnumerable<T> PostOrder<T>(TreeNode<T> source)
        {
            return new TraverseEnumerator<T>(source.SubNodes, true, true);
        }


        static TreeNode<T> BuildNode<T>(TreeNodesCollection<T> nodecol, T desired, Func<T, T, bool> equalityComp)
        {
            // The first child that equalityComp matches is returned. Calling twice with the same
            // desired value gives the same node, so building a path again adds no duplicates.
            foreach (var item in nodecol)
            {
                if (equalityComp(item.Item, desired))
                    return item;
            }

            var nn = new TreeNode<T>(desired);
            nodecol.Add(nn);
            return nn;
        }
        public static TreeNode<T> BuildNode<T>(this TreeNode<T> nodecol, T desired, Func<T, T, bool> equalityComp)
        {
            return BuildNode(nodecol.SubNodes, desired, equalityComp);
        }

        public static TreeNode<T> BuildNode<T>(this Tree<T> nodecol, T desired, Func<T, T, bool> equalityComp)
        {
            return BuildNode(nodecol.RootNodes, desired, equalityComp);
        }

        public static TreeNode<T> Clean<T>(this TreeNode<T> nodecol)
        {
            // Children are removed through Remove so that each one gets its Parent cleared and can
            // be added elsewhere. Taking index 0 each time avoids changing the list while
            // enumerating it.
            while (nodecol.SubNodes.Count > 0)
                nodecol.SubNodes.Remove(nodecol.SubNodes[0]);

            return nodecol;
        }

        public static TreeNode<T> Do<T>(this TreeNode<T> node, Action<TreeNode<T>> action)
        {
            action(node);
            return node;
        }

        public static IEnumerable<TreeNode<T>> Do<T>(this IEnumerable<TreeNode<T>> node, Action<TreeNode<T>> action)
        {
            // The action runs lazily, once per item, only while the result is enumerated. It runs
            // again on each new enumeration.
            foreach (var item in node)
            {
                action(item);
                yield return item;
            }
        }
    }
}
