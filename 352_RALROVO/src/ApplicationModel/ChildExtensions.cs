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
    }
}
