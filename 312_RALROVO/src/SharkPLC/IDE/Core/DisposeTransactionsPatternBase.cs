/*
 * Lets derived classes run short transactions that disposal waits for. TryRunTransaction counts an
 * active transaction and returns a disposable that releases it. Dispose switches the state once,
 * spins until the count is zero, then calls DisposeInternal exactly once.
 */
using System;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Core
{
    public abstract class DisposeTransactionsPatternBase : IDisposable
    {
        int m_DisposeState;

        int m_TransactionCount;

        public bool IsAlive
        {
            get
            {
                return Thread.VolatileRead(ref m_DisposeState) == 0;
            }
        }

        protected bool TryRunTransaction(out IDisposable transaction)
        {
            transaction = null;
            if (IsAlive)
            {
                Interlocked.Increment(ref m_TransactionCount);
                // Rechecked after incrementing so a Dispose that started in between either sees
                // this count or makes the call back out.
                if (IsAlive)
                {
                    transaction = new RALROVO.Core.Utility.ActionDisposable(() =>
                        {
                            Interlocked.Decrement(ref m_TransactionCount);
                        });
                    return true;
                }
                Interlocked.Decrement(ref m_TransactionCount);
            }
            return false;
        }

        public void Dispose()
        {
            if (Interlocked.CompareExchange(ref m_DisposeState, 1, 0) == 0)
            {
                while (Thread.VolatileRead(ref m_TransactionCount) > 0) { }
                DisposeInternal();
            }
        }

        protected abstract void DisposeInternal();
    }
}
