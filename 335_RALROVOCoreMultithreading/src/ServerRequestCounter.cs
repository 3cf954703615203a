/*
 * Counts in-flight requests with interlocked increments and decrements. Wait blocks the calling
 * thread; it reads the count atomically and sleeps 100 ms before each check, until the count is
 * zero or below.
 */
using System.Threading;

namespace RALROVO.Core.Multithreading
{
    public class ServerRequestCounter
    {
        private int m_PendingRequestCount;

        public virtual void EnteringRequest()
        {
            Interlocked.Increment(ref m_PendingRequestCount);
        }

        public virtual void LeavingRequest()
        {
            Interlocked.Decrement(ref m_PendingRequestCount);
        }

        public void Wait()
        {
            int pr;
            do
            {
                pr = Interlocked.Add(ref m_PendingRequestCount, 0);
                Thread.Sleep(100);
            }
            while (pr > 0);
        }
    }

}
