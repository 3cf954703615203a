/*
 * Keeps the updater items for one driver and runs a polling loop that, on each pass, first writes
 * every queued item and then reads at most one item through the driver. The loop runs either on a
 * dedicated thread that sleeps 10 ms per pass, or as an async task that pauses through the async
 * sleeper. Items enter the read queue when added and again whenever a refill finds them due.
 * Setting a value on an item's variable either takes the item off the read queue (read value) or
 * queues it for writing (any other selection). SetStopRequest clears the running flag, and
 * WaitForStop then joins the thread or checks for the async loop's finish signal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using static RALROVO.Core.Multithreading.AsyncSleep;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    internal class OnlineChannelDataList
    {
        /// <summary>
        /// Used twice: as both the divisor and the floor of the read-queue refill threshold in
        /// PrepareReading, and as the count handed to the async sleeper between passes.
        /// </summary>
        private const int THRESHOLD_UPDATE_QUEUE_FILL = 20;

        /// <summary>
        /// Master list of items; this list and the mapping below are both guarded by locking
        /// m_DataList.
        /// </summary>
        private List<DataUpdaterItem> m_DataList;
        /// <summary>
        /// Lets a value-set event, which only supplies the variable, find its item.
        /// </summary>
        private Dictionary<CommunicationVariable, DataUpdaterItem> m_VariableToItemMapping;
        public IClientUpdatesDriver Driver { get { return m_Driver; } }
        private IClientUpdatesDriver m_Driver;

        /// <summary>
        /// Pending reads, consumed one item per loop pass.
        /// </summary>
        private UpdateQueue<DataUpdaterItem> m_ItemsToUpdate;
        private UpdateQueue<DataUpdaterItem> m_ItemsToWrite;

        private string m_Description;
        private Thread m_UpdaterThread;
        /// <summary>
        /// Volatile because the loop reads it without a lock, while start and stop write it under
        /// m_ThreadAccessLock.
        /// </summary>
        private volatile bool m_Running;
        private object m_ThreadAccessLock = new object();

        /// <summary>
        /// Created only in async mode and set once the async loop exits; WaitForStop tests it.
        /// </summary>
        private AutoResetEvent m_AsyncCycleFinishedEvent;

        public OnlineChannelDataList(IClientUpdatesDriver driver, string description)
        {
            m_Driver = driver;
            m_Description = description;
            m_DataList = new List<DataUpdaterItem>(300);
            m_ItemsToUpdate = new UpdateQueue<DataUpdaterItem>(300);
            m_ItemsToWrite = new UpdateQueue<DataUpdaterItem>(8);
            m_VariableToItemMapping = new Dictionary<CommunicationVariable, DataUpdaterItem>();
            m_Running = false;
        }

        /// <summary>
        /// Takes m_ItemsToUpdate before m_DataList, the same order PrepareReading and
        /// FillUpdateQueue use, so the two locks cannot deadlock against each other. An item
        /// already in the list is ignored. Two distinct items must not share a CommVar, because
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        internal void Add(DataUpdaterItem item)
        {
            lock (m_ItemsToUpdate)
            {
                lock (m_DataList)
                {
                    if (!m_DataList.Contains(item))
                    {
                        m_DataList.Add(item);
                        m_ItemsToUpdate.AddToEnd(item, false);
                        m_VariableToItemMapping.Add(item.CommVar, item);
                        item.CommVar.OnValueSet += CommVar_OnValueSet;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the item from the list and the mapping and unsubscribes from its variable; an item
        /// already sitting in the read or write queue is not taken out here.
        /// </summary>
        internal void Remove(DataUpdaterItem item)
        {
            lock (m_DataList)
            {
                if (m_DataList.Contains(item))
                {
                    m_DataList.Remove(item);
                    m_VariableToItemMapping.Remove(item.CommVar);
                    item.CommVar.OnValueSet -= CommVar_OnValueSet;
                }
            }
        }

        /// <summary>
        /// Called when a value is set on a subscribed variable. It returns quietly if the variable
        /// is no longer mapped. The m_DataList lock is released before a queue lock is taken, so
        /// this handler never holds both locks at once.
        /// </summary>
        private void CommVar_OnValueSet(CommunicationVariable comm_variable, ValueSelection value_type)
        {
            DataUpdaterItem item = null;
            lock (m_DataList)
            {
                if (!m_VariableToItemMapping.TryGetValue(comm_variable, out item))
                    return;
            }

            // A freshly read value takes the item off the pending read queue until a later refill
            // finds it due again.
            if (value_type == ValueSelection.Value) //read value
            {
                lock (m_ItemsToUpdate)
                {
                    m_ItemsToUpdate.RemoveItem(item);
                }
            }
            else //write value
            {
                lock (m_ItemsToWrite)
                {
                    m_ItemsToWrite.AddToEnd(item, false);
                }
            }
        }

        /// <summary>
        /// Does nothing if either mode is already running, since both modes set m_Running.
        /// </summary>
        internal void CreateUpdaterThread()
        {
            lock (m_ThreadAccessLock)
            {
                if (m_Running)
                {
                    return;
                }

                m_UpdaterThread = new Thread(ExecuteUpdate);
                m_UpdaterThread.Name = "Communication data updater thread: " + m_Description;
                m_Running = true;
                m_UpdaterThread.Start();
            }
        }

        /// <summary>
        /// The finish event is created inside the lock, before m_Running turns true, so WaitForStop
        /// never finds the mode running without an event to test.
        /// </summary>
        internal void StartUpdatingInAsyncMode()
        {
            lock (m_ThreadAccessLock)
            {
                if (m_Running)
                {
                    return;
                }

                m_AsyncCycleFinishedEvent = new AutoResetEvent(false);
                m_Running = true;
            }

            var sleeper = new Sleeper();

            // StartNew with an async lambda returns a task that completes at the lambda's first
            // await, so the loop's end is tracked through m_AsyncCycleFinishedEvent, not through
            // the task.
            Task.Factory.StartNew(async () =>
            {
                while (m_Running)
                {
                    // An exception thrown while writing skips the read for that pass; the loop
                    // continues on the next pass.
                    try
                    {
                        await WriteItemsAsync();

                        await ReadItemAsync();
                    }
                    catch (Exception)
                    {
                        //do not break the data updating cycle with exceptions
                    }

                    await AsyncSleepHelper.TimeBase50ms.Sleep(sleeper, THRESHOLD_UPDATE_QUEUE_FILL);
                }

                // Reached only after SetStopRequest has cleared m_Running and the current pass has
                // finished.
                m_AsyncCycleFinishedEvent.Set();
            });
        }

        /// <summary>
        /// Thread-mode loop; as in async mode, exceptions are swallowed so that one failing driver
        /// call does not end updating.
        /// </summary>
        private void ExecuteUpdate()
        {
            while (m_Running)
            {
                try
                {
                    WriteItems();

                    ReadItem();
                }
                catch (Exception)
                {
                    //do not break the data updating cycle with exceptions
                }

                Thread.Sleep(10);
            }
        }

        private async Task ReadItemAsync()
        {
            var dataUpdaterItemForReading = PrepareReading();

            if (dataUpdaterItemForReading != null)
            {
                await m_Driver.UpdateItemAsync(dataUpdaterItemForReading.UpdaterItem);
            }
        }

        private void ReadItem()
        {
            var dataUpdaterItemForReading = PrepareReading();

            if (dataUpdaterItemForReading != null)
            {
                m_Driver.UpdateItem(dataUpdaterItemForReading.UpdaterItem);
            }
        }

        /// <summary>
        /// Threshold is max(list count / 20, 20). With 300 items, 300/20 = 15, so the threshold is
        /// 20; with 1000 items it is 50. The queue count is taken before the refill, so when the
        /// queue was empty this pass returns null even if FillUpdateQueue added items, and the
        /// first of them is read on the next pass.
        /// </summary>
        private DataUpdaterItem PrepareReading()
        {
            DataUpdaterItem dataUpdaterItemForReading = null;

            lock (m_ItemsToUpdate)
            {
                int threshold = 0;
                lock (m_DataList)
                {
                    threshold = Math.Max(m_DataList.Count / THRESHOLD_UPDATE_QUEUE_FILL, THRESHOLD_UPDATE_QUEUE_FILL);
                }

                int updateQueueCount = m_ItemsToUpdate.Count;
                if (updateQueueCount < threshold)
                {
                    FillUpdateQueue();
                }

                if (updateQueueCount > 0)
                {
                    dataUpdaterItemForReading = m_ItemsToUpdate[0];
                    m_ItemsToUpdate.RemoveFromPosition(0);
                }
            }

            return dataUpdaterItemForReading;
        }

        /// <summary>
        /// One UtcNow value is used for every item, so all items are judged against the same
        /// instant. When called from PrepareReading the locks are already held, and Monitor locks
        /// re-enter without blocking.
        /// </summary>
        private void FillUpdateQueue()
        {
            var utcNow = DateTime.UtcNow;

            lock (m_ItemsToUpdate)
            {
                lock (m_DataList)
                {
                    for (int i = 0; i < m_DataList.Count; i++)
                    {
                        var dataUpdaterItem = m_DataList[i];

                        if (dataUpdaterItem.ShouldBeUpdated(utcNow))
                        {
                            m_ItemsToUpdate.AddToEnd(dataUpdaterItem, false);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Drains the write queue one item at a time. m_Running is checked after dequeuing, so an
        /// item taken when a stop has been requested is not written. After each write, the item's
        /// value property gets SetWaitForReadStateIfNeeded.
        /// </summary>
        private async Task WriteItemsAsync()
        {
            while (true)
            {
                var itemToWrite = PrepareItemToWrite();
                if (!m_Running)
                {
                    break;
                }
                if (itemToWrite == null)
                {
                    break;
                }

                await m_Driver.WriteItemAsync(itemToWrite.UpdaterItem);

                itemToWrite.ValueProperty.SetWaitForReadStateIfNeeded();
            }
        }

        /// <summary>
        /// Synchronous twin of WriteItemsAsync, with the same stop check and the same post-write
        /// step.
        /// </summary>
        private void WriteItems()
        {
            while (true)
            {
                var itemToWrite = PrepareItemToWrite();

                if (!m_Running)
                {
                    break;
                }

                if (itemToWrite == null)
                {
                    break;
                }

                m_Driver.WriteItem(itemToWrite.UpdaterItem);

                itemToWrite.ValueProperty.SetWaitForReadStateIfNeeded();
            }
        }

        /// <summary>
        /// Removes and returns the head of the write queue under its lock, or returns null when the
        /// queue is empty.
        /// </summary>
        private DataUpdaterItem PrepareItemToWrite()
        {
            DataUpdaterItem itemToWrite = null;
            lock (m_ItemsToWrite)
            {
                if (m_ItemsToWrite.Count > 0)
                {
                    itemToWrite = m_ItemsToWrite[0];
                    m_ItemsToWrite.RemoveFromPosition(0);
                }
            }
            return itemToWrite;
        }

        /// <summary>
        /// Only clears the flag and does not wait; WaitForStop observes the outcome.
        /// </summary>
        public void SetStopRequest()
        {
            lock (m_ThreadAccessLock)
            {
                m_Running = false;
            }
        }

        /// <summary>
        /// In thread mode this blocks on Join until the loop sees the cleared flag, so
        /// SetStopRequest must come first or the Join never returns. In async mode it does not
        /// block: it returns true once the event is signalled and disposes the event; otherwise it
        /// returns false so the caller can poll again. When forceStop is set, it also logs and asks
        /// the driver to cancel its async operations. If neither mode was started, it returns true.
        /// </summary>
        public bool WaitForStop(bool forceStop)
        {
            if (m_UpdaterThread != null)
            {
                m_UpdaterThread.Join();
                m_UpdaterThread = null;
                return true;
            }

            if (m_AsyncCycleFinishedEvent != null)
            {
                if (m_AsyncCycleFinishedEvent.WaitOne(0))
                {
                    m_AsyncCycleFinishedEvent.Close();
                    m_AsyncCycleFinishedEvent = null;
                    return true;
                }

                if (forceStop)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Forcing stop on: {0}", m_Description);
                    try
                    {
                        m_Driver.CancelAllAsyncOperations();
                    }
                    catch
                    {
                        //supress any errors
                    }
                }

                return false;
            }

            return true;
        }
    }
}
