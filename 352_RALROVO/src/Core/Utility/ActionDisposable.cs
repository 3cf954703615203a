/*
 * Wraps a delegate as an IDisposable whose Dispose runs it at most once, even under concurrent
 * calls, because Interlocked.Exchange hands the action to only one caller.
 */
using System;
using System.Threading;

namespace RALROVO.Core.Utility
{
    /// <summary>Runs the action when disposed (once).</summary>
    public sealed class ActionDisposable : IDisposable
    {
        private Action m_Action;

        public ActionDisposable(Action action)
        {
            m_Action = action;
        }

        public void Dispose()
        {
            var action = Interlocked.Exchange(ref m_Action, null);
            if (action != null) action();
        }
    }
}
