using System;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    // The form the IDE modules' property-grid rules create (419, 159, 156…): a reset
    // action on the target alone (most of them an undoable unset) and whether the reset is offered.
    public partial class ResetPropertyViewWrapper<T>
    {
        private readonly bool m_IsPropertyResetEnabled = true;
        private readonly bool m_NoRefreshAfterReset;

        public ResetPropertyViewWrapper(SimplePropertyView<T> viewModel, Action<object> resetAction, bool isPropertyResetEnabled = true)
            : this(viewModel, resetAction == null ? null : new Action<object, SimplePropertyGridRules<T>>((target, rules) => resetAction(target)))
        {
            m_IsPropertyResetEnabled = isPropertyResetEnabled;
        }

        /// <summary>
        /// (424's address-view section values): a reset action after which the value is read again
        /// (autoChangeEvent) or, for an action that raises the change itself, not.
        /// </summary>
        public ResetPropertyViewWrapper(SimplePropertyView<T> viewModel, Action<object> resetAction, bool autoChangeEvent, bool isPropertyResetEnabled = true)
            : this(viewModel, resetAction, isPropertyResetEnabled)
        {
            m_NoRefreshAfterReset = !autoChangeEvent;
        }
    }
}
