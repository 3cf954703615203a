using System;
using System.Threading;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// Implements an IDisposable for an Action that will be invoked when the last IDisposable referencing it is disposed.
    /// </summary>
    public class ActivableActionDisposable : IDisposable
    {
        private Action m_DisposeCallback;

        private int m_CaptureCount;

        public ActivableActionDisposable(Action disposeCallback)
        {
            m_DisposeCallback = disposeCallback;
        }

        /// <summary>
        /// Each Capture must be balanced by one Dispose; the count starts at zero, so a lone
        /// Dispose with no prior Capture already drops it below zero and never runs the callback.
        /// </summary>
        public void Capture()
        {
            if (Interlocked.Increment(ref m_CaptureCount) <= 0)
                throw new ObjectDisposedException("already disposed");
        }

        public void Dispose()
        {
            // Only the call that brings the count to exactly zero runs the callback; the exchange
            // with null makes it run at most once.
            if (Interlocked.Decrement(ref m_CaptureCount) == 0)
            {
                var action = Interlocked.Exchange(ref m_DisposeCallback, null);

                if (action != null)
                    action();
            }
        }
    }
}
