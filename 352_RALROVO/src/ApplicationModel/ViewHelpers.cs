using RALROVO.ApplicationModel.View;
using System;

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
    }
}
