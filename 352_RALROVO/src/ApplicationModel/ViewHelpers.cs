using RALROVO.ApplicationModel.View;
using System;
using System.Collections.Generic;

namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// View helpers the modules call (written from 419's callers): Wrap exposes a selector over
    /// model items as one over their views (SelectorView's converting constructor, a null
    /// selection kept as none).
    /// </summary>
    public static class ViewHelpers
    {
        public static ISelectorView<T> Wrap<T, Twrapped>(ISelectorView<Twrapped> inner, Func<T, Twrapped> toInner, Func<Twrapped, T> toOuter)
            where T : class
            where Twrapped : class
        {
            return new SelectorView<T, Twrapped>(false, inner, toInner, toOuter);
        }

        /// <summary>
        /// The views up the parent chain (419's replace-device command calls it here;
        /// it is ChildExtensions.Parents).
        /// </summary>
        public static IEnumerable<object> Parents(IChild<object> view)
        {
            return ChildExtensions.Parents(view);
        }

        /// <summary>The nearest view up the parent chain that is a T, or null (424 calls it here).</summary>
        public static T GetPredecessor<T>(object view) where T : class
        {
            return view is IChild<object> child ? child.GetPredecessor<T>() : null;
        }
    }
}
