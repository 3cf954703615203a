/*
 * Tree helpers for RefactorChunk: enumerate a chunk with its subtree, or only its subtree, and
 * append children fluently.
 */
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Extensions
{
    public static class RefactorChunkExtensions
    {
        /// <summary>
        /// Pre-order: the node comes first, then each child's subtree in order. A null child is
        /// yielded as null and not descended into, so A with children [B, null] gives A, B, null.
        /// </summary>
        public static IEnumerable<RefactorChunk> DescendantsAndSelf(this RefactorChunk node)
        {
            return Enumerable.Repeat(node,1)
                .Concat(node.Children.SelectMany(x => x != null ? x.DescendantsAndSelf() : Enumerable.Repeat(x, 1)));
                
        }


        /// <summary>
        /// Same walk as DescendantsAndSelf but without the starting node.
        /// </summary>
        public static IEnumerable<RefactorChunk> Descendants(this RefactorChunk node)
            => node.Children.SelectMany(x => x != null ? x.DescendantsAndSelf() : Enumerable.Repeat(x, 1));
        /// <summary>
        /// Appends to the existing Children and returns the same node for chaining.
        /// </summary>
        public static RefactorChunk AddChildren(this RefactorChunk node, IEnumerable<RefactorChunk> children)
        {
            Collections.AddRange(node.Children, children);
            return node;
        }
        
    }
}
