using System;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// Written from its callers (the device editor factories of the dataset and graphic template editors):
    /// watches an outer source and the inner object it currently yields. When the outer source changes, the inner
    /// object is taken again and its watch moved to it; a change of either calls <c>onChanged</c>. Disposing ends
    /// both watches.
    /// </summary>
    public sealed class DependentSubscription<TInner> : IDisposable where TInner : class
    {
        private readonly Func<TInner> m_GetInner;
        private readonly Func<TInner, Action, IDisposable> m_SubscribeInner;
        private readonly Action m_OnChanged;
        private IDisposable m_Outer;
        private IDisposable m_Inner;

        public DependentSubscription(Func<Action, IDisposable> subscribeOuter, Func<TInner> getInner,
            Func<TInner, Action, IDisposable> subscribeInner, Action onChanged)
        {
            m_GetInner = getInner;
            m_SubscribeInner = subscribeInner;
            m_OnChanged = onChanged;
            SubscribeInner();
            m_Outer = subscribeOuter(OnOuterChanged);
        }

        private void OnOuterChanged()
        {
            SubscribeInner();
            m_OnChanged();
        }

        private void SubscribeInner()
        {
            m_Inner?.Dispose();
            m_Inner = m_SubscribeInner(m_GetInner(), m_OnChanged);
        }

        public void Dispose()
        {
            m_Outer?.Dispose();
            m_Inner?.Dispose();
            m_Outer = m_Inner = null;
        }
    }
}
