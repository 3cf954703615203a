using System.Collections.Generic;

namespace RALROVO.ApplicationModel
{
    public static class ChildExtensions
    {
        /// <summary>The child's parent, the parent's parent and so on, nearest first.</summary>
        public static IEnumerable<object> Parents(this IChild<object> child)
        {
            var current = child;
            while (current != null && current.ParentInfo != null)
            {
                var parent = current.ParentInfo.Parent;
                if (parent == null)
                    yield break;
                yield return parent;
                current = parent as IChild<object>;
            }
        }

        /// <summary>
        /// The nearest parent that is a T, or null (424's views that are no ViewModelBase,
        /// as ViewModelBase.GetPredecessor).
        /// </summary>
        public static T GetPredecessor<T>(this IChild<object> child) where T : class
        {
            foreach (var parent in child.Parents())
                if (parent is T found)
                    return found;
            return null;
        }
    }
}
