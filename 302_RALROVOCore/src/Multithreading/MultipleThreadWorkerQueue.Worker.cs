/*
 * The loop a worker thread runs: it takes items from the shared queue one at a time under the
 * queue's lock and passes each to m_WorkProcessor, until the queue is empty or m_Running is
 * cleared.
 */
using System;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Multithreading
{
    // The worker half of the class, joined from the 335 copy (its trace call made a logger call,
    // as this copy logs through m_Logger).
    public partial class MultipleThreadWorkerQueue<T>
    {
        private void Execute(object state)
        {
            try
            {
                while (m_Running)
                {
                    bool more = false;
                    T item = default(T);
                    lock (m_Queue_ReqQueueLock)
                    {
                        if (m_Queue_ReqQueueLock.Count > 0)
                        {
                            more = true;
                            item = m_Queue_ReqQueueLock.Dequeue();
                        }
                    }

                    // An empty queue ends this worker instead of making it wait.
                    if (!more)
                    {
                        break;
                    }
                    // Processing runs outside the lock so other workers can dequeue meanwhile; an
                    // exception here ends this worker's loop after it is logged.
                    m_WorkProcessor.Process(item);
                }
            }
            catch (Exception exc)
            {
                m_Logger?.LogCritical(exc, "MultipleThreadWorkerQueue: exception during processing of an item");
            }
            finally
            {
                lock (m_Queue_ReqQueueLock)
                {
                    // The thread count is lowered under the queue's lock on every exit, including
                    // after an exception.
                    m_CurrentThreadCount_ReqQueueLock--;
                }
            }
        }
    }
}
