/*
 * Editable property wrapper that passes an optional clone function and an optional
 * change-subscription function through to EditablePropertyViewWrapper unchanged.
 */
using System;
using RALROVO.Core.Utility;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{

    public class CloneValuePropertyViewWrapper<T>
        : EditablePropertyViewWrapper<T>
    {
        public CloneValuePropertyViewWrapper(SimplePropertyView<T> view, Func<T, T> cloneLogic = null, Func<T, Action, IDisposable> subscriptionLogic = null)
            : base(view, cloneLogic, subscriptionLogic)
        {
        }
    }
}
