/*
 * Expands or collapses every expandable node in a sequence, and reports whether such a command
 * would change anything; the untyped overloads keep only the IExpandable items and pass them on to
 * the typed ones.
 */
namespace RALROVO.Core.Utility
{
    using RALROVO.ApplicationModel;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    public static class ExpandCommandsImplementation
    {
        public static void ExpandImpl(IEnumerable enumerable, bool expand)
        {
            ExpandImpl(enumerable.OfType<IExpandable>(), expand);
        }

        public static void ExpandImpl(IEnumerable<IExpandable> expandable, bool expand)
        {
            // The nodes are copied to a list first, so the loop walks a fixed snapshot even if
            // setting IsExpanded changes the source collection.
            foreach (var node in expandable.ToList())
            {
                if (node.IsExpandable && (node.IsExpanded != expand))
                {
                    node.IsExpanded = expand;
                }
            }
        }

        public static bool CanExpandImpl(IEnumerable enumerable, bool expand)
        {
            if (enumerable == null)
            {
                return false;
            }

            return CanExpandImpl(enumerable.OfType<IExpandable>(), expand);
        }

        /// <summary>
        /// Returns true at the first node that is expandable and not already in the requested
        /// state; empty input gives false.
        /// </summary>
        public static bool CanExpandImpl(IEnumerable<IExpandable> expandable, bool expand)
        {
            foreach (var node in expandable)
            {
                if (node.IsExpandable && (node.IsExpanded != expand))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
