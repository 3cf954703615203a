/*
 * Runs one scheduled periodical item. Whatever the outcome, it then sets the item's next due time
 * and clears its scheduled mark under the scheduling lock, and drops a matching pending removal.
 */
using System;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Multithreading
{
    // The processing half of the class, joined from the 379 copy (its trace source call made a
    // logger call, as this copy logs through m_Logger).
    public partial class PeriodicalFillerOfMultipleTwq<T>
    {
        void IMultipleThreadWorkerProcessor<SchedulableItem>.Process(SchedulableItem item)
        {
            try
            {
                item.PeriodicalItem.Process();
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so a failing item is still rescheduled and
                // the caller keeps running.
                m_Logger?.LogError(e, "Error during processing of item in the PeriodicalFillerOfMultipleTwq.");
            }
            finally
            {
                lock (m_ItemsToBeScheduled_ReqOwnLock)
                {
                    // The delay counts from the end of this run: with a NextScheduling of 30
                    // seconds and a run ending at time t, the item is next due at t + 30 s.
                    item.NextScheduling = DateTime.UtcNow + item.PeriodicalItem.NextScheduling;
                    item.Scheduled = false;

                    if (m_ToBeRemovedItems_ReqItemsLock.Count > 0)
                    {
                        // Only the first pending removal for the same periodical item is taken out
                        // of the list.
                        int index = m_ToBeRemovedItems_ReqItemsLock.FindIndex(i => i.PeriodicalItem == item.PeriodicalItem);
                        if (index >= 0)
                        {
                            m_ToBeRemovedItems_ReqItemsLock.RemoveAt(index);
                        }
                    }
                }
            }
        }
    }
}
