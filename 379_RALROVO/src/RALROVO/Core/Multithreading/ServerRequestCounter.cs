/*
 * Keeps an atomic count of requests in progress, raised by EnteringRequest and lowered by
 * LeavingRequest, so that Wait can block its thread until the count is zero or less.
 */
using System.Threading;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Counter of pending server requests for easier graceful service shutdown
    /// </summary>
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
            while (true)
            {
                // Adding zero is an atomic read; because the sleep comes before the check, Wait
                // always takes at least 100 ms.
                int requestCount = Interlocked.Add(ref m_PendingRequestCount, 0);
                Thread.Sleep(100);

                if (requestCount <= 0)
                {
                    break;
                }
            }
        }
    }
}
