/*
 * Counts requests in progress with interlocked increments and decrements. Wait blocks, polling
 * every 100 ms, until the count reaches zero.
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
            int count;
            do
            {
                // Adding zero is an atomic read. The sleep comes before the check, so Wait always
                // blocks at least 100 ms, even when the count is already zero.
                count = Interlocked.Add(ref m_PendingRequestCount, 0);
                Thread.Sleep(100);
            }
            while (count > 0);
        }
    }
}
