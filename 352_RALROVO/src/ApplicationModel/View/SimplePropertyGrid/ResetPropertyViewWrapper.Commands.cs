using System;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public partial class ResetPropertyViewWrapper<T>
    {
        private readonly Action<object, SimplePropertyGridRules<T>> m_ResetDelegate;

        public ResetPropertyViewWrapper(SimplePropertyView<T> view)
            : this(view, null)
        {
        }

        /// <summary>
        /// Offers Reset, which returns the property to its default value, or runs the reset
        /// delegate given (on the target and the view's rules) instead.
        /// </summary>
        public ResetPropertyViewWrapper(SimplePropertyView<T> view, Action<object, SimplePropertyGridRules<T>> resetDelegate)
            : base(view)
        {
            m_ResetDelegate = resetDelegate;
            CommandList.Add(new RoutedCommandModel<object>(BaseCommands.Reset, x =>
            {
                if (m_ResetDelegate != null)
                {
                    m_ResetDelegate(WrappedItem, Rules);
                    if (!m_NoRefreshAfterReset)
                        RefreshValue();
                }
                else
                {
                    ResetValue(x);
                }
            }, CanResetValue));
        }
    }
}
