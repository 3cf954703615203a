/*
 * Keeps one subscription to the Disposing of whatever context the getter currently returns, and
 * calls the optional action when that context is disposed. Update must be called whenever the
 * context may have changed. It first drops the subscription to a context that has been replaced
 * and then subscribes to the new one, so at most one context is watched at a time.
 */
using RALROVO.ApplicationModel;
using System;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// ContextTracker&lt;T&gt;'s tracking for the context a getter gives: Update attaches to the
    /// current context, and the action runs when that context is disposed.
    /// </summary>
    public class ContextTracker
    {
        ActivityContextBase m_CurrentContext;
        readonly Func<ActivityContextBase> m_GetContext;
        readonly Action m_OnContextDisposingAction;

        public ContextTracker(Func<ActivityContextBase> getContext, Action onContextDisposingAction)
        {
            m_GetContext = getContext ?? throw new ArgumentNullException(nameof(getContext));
            m_OnContextDisposingAction = onContextDisposingAction;
        }

        void OnContextDisposing(ActivityContextBase context)
        {
            // Clearing the reference means the next Update subscribes to whatever the getter
            // returns then.
            m_CurrentContext = null;
            if (m_OnContextDisposingAction != null)
                m_OnContextDisposingAction();
        }

        public void Update()
        {
            var newContext = m_GetContext();
            if (m_CurrentContext != null && ReferenceEquals(m_CurrentContext, newContext) == false)
            {
                m_CurrentContext.Disposing -= OnContextDisposing;
                m_CurrentContext = null;
            }

            if ((m_CurrentContext == null) && (newContext != null))
            {
                m_CurrentContext = newContext;
                m_CurrentContext.Disposing += OnContextDisposing;
            }
        }
    }
}
