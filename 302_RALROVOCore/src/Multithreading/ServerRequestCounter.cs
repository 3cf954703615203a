/*
 * Counts requests in progress with interlocked increments and decrements, so several threads can
 * enter and leave at once; Wait polls the count every 100 ms and returns once it reads zero.
 */
using System.Runtime;
using System.Threading;

namespace RALROVO.Core.Multithreading
{
    public class ServerRequestCounter
    {
        private int m_PendingRequestCount;

        public virtual int GetPendingRequestsCount()
        {
            return Thread.VolatileRead(ref m_PendingRequestCount);
        }

        public virtual void EnteringRequest()
        {
            Interlocked.Increment(ref m_PendingRequestCount);
        }

        public virtual void LeavingRequest()
        {
            Interlocked.Decrement(ref m_PendingRequestCount);
        }
        /// <summary>
        /// Always sleeps at least once, even when nothing is pending.
        /// </summary>
        public void Wait()
        {
            int cnt;
            do
            {
                cnt = Interlocked.Add(ref m_PendingRequestCount, 0);
                System.Threading.Thread.Sleep(100);
            }
            while (cnt > 0);
        }
    }
}
