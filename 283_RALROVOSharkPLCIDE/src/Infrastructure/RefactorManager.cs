/*
 * Runs refactoring jobs one after another. Callers queue RefactorManagerData items, and the caller
 * whose item lands in an empty queue becomes the processor that drains the queue in order. For
 * each item it polls until the Refactor command can be invoked, builds a chunk from the item's
 * getter, invokes the command and passes the resulting context to the item's optional extension.
 * Items are removed after a success, a timeout, an empty result or an exception, and the loop
 * stops when a count check finds the queue empty. A reader-writer lock guards only the list
 * access; the processing itself runs outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// Class to solve issues caused by a large number of recalculations (big projects for example).
    /// </summary>
    public static class RefactorManager
    {
        #region Fields

        /// <summary>
        /// Milliseconds between CanInvoke polls.
        /// </summary>
        private const int CHECKTASK_DELAY = 100;
        /// <summary>
        /// Total wait budget in milliseconds; with 100 ms steps this allows at most 2000 / 100 = 20
        /// delays before the item is dropped as timed out.
        /// </summary>
        private const int MAX_WAITING = 2000;
        /// <summary>
        /// An item stays in the list while it is processed, so index 0 is the item in progress, and
        /// the list is empty only when no processing is pending.
        /// </summary>
        private static List<RefactorManagerData> m_refactorQueue;   //< a queue if users to inform.        
        private static ReaderWriterLockSlim m_ActionLstLock;        //< Protects the queue agains async access. 

        #endregion

        #region Constructors

        static RefactorManager()
        {
            m_refactorQueue = new List<RefactorManagerData>();
            m_ActionLstLock = new ReaderWriterLockSlim();
        }

        #endregion

        #region Public methoids

        /// <summary>
        /// Adds a new taks to the refactoring process.
        /// </summary>
        /// <param name="refactor">Task to add.</param>
        /// <returns>Task to await</returns>
        public static async Task AddRefactorTaskAsync(RefactorManagerData refactor)
        {
            var isAdd = false;

            // The empty check and the add share one write lock, so only one caller sees an empty
            // queue and starts processing; later callers only append and return at once.
            m_ActionLstLock.EnterWriteLock();
            try
            {
                if (m_refactorQueue.Count == 0)
                {
                    isAdd = true;
                }

                m_refactorQueue.Add(refactor);
            }
            finally
            {
                m_ActionLstLock.ExitWriteLock();
            }

            if (isAdd)
            {
                // This completes only when the whole queue is drained, including items added by
                // others meanwhile, so the first caller may await well beyond its own item.
                await StartProcessAsync();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Removes the task from the queue.
        /// </summary>
        /// <param name="refactorTask">Task to remove.</param>
        private static void RemoveFromQueue(RefactorManagerData refactorTask)
        {
            m_ActionLstLock.EnterWriteLock();
            try
            {
                // RefactorManagerData does not override Equals, so this removes that exact
                // instance.
                m_refactorQueue.Remove(refactorTask);
            }
            finally
            {
                m_ActionLstLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the first element in the queue.
        /// </summary>
        /// <returns>Task for refactoring.</returns>
        private static RefactorManagerData GetFromQueue()
        {
            m_ActionLstLock.EnterReadLock();
            try
            {
                // This index throws on an empty list; StartProcessAsync calls it only after an add
                // or after a non-zero count.
                return m_refactorQueue[0];
            }
            finally
            {
                m_ActionLstLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Gets the row from the queue.
        /// </summary>
        /// <returns> Tasks count.</returns>
        private static int GetQueueRowCount()
        {
            m_ActionLstLock.EnterReadLock();
            try
            {
                return m_refactorQueue.Count;
            }
            finally
            {
                m_ActionLstLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Processes the tasks in the queue one after another until it is empty.
        /// </summary>
        /// <returns></returns>
        private static async Task StartProcessAsync()
        {
            do
            {
                var actTask = GetFromQueue();
                
                // An empty compound chunk, used only to probe whether the Refactor command is
                // currently available.
                var refactorRootChunk = new CompoundRefactorChunk();

                var count = 0;

                // The availability wait: for example, if the command stays unavailable, count
                // grows 100, 200, … 2000, and the loop ends after about 2 seconds.
                while (!RefactorCommands.Refactor.CanInvoke(refactorRootChunk) && count < MAX_WAITING)
                {
                    await Task.Delay(CHECKTASK_DELAY);
                    count += CHECKTASK_DELAY;
                }
                    
                // One last check decides between the timeout path and processing.
                if (!RefactorCommands.Refactor.CanInvoke(refactorRootChunk))
                {
                    CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                        "Refactor Error", GT._("RefactorManager could not invoke RefactorChunk because TIMEOUT"));
                    
                    RemoveFromQueue(actTask);
                    // In a do-while, continue jumps to the count check, so remaining items are
                    // still processed.
                    continue;
                }

                try
                {
                // The getter runs only here, after the availability wait, not when the item was
                // queued.
                var refactorChank = actTask.ChunksGetter();
                    
                if (refactorChank != null && refactorChank.Count()>0)
                {
                    // A result that is itself a RefactorChunk is used as is; any other sequence is
                    // wrapped as children of a new compound chunk.
                    RefactorChunk refactorChunk = (refactorChank as RefactorChunk) ?? new CompoundRefactorChunk().AddChildren(refactorChank);

                    // The real chunk is checked without another wait; failure is traced with its
                    // Id and the item is dropped.
                    if (!RefactorCommands.Refactor.CanInvoke(refactorChunk))
                    {
                        RefactorTask.EmitTrace(refactorChunk, 
                            GT._("Refactor chunk (id=\"{0}\") couldn't be invoked because TIMEOUT"), refactorChunk.Id);

                        RemoveFromQueue(actTask);
                        continue;
                    }
                    
                    Func<ActivityContextBase> invokeReturnOfcommand = () => RefactorCommands.Refactor.InvokeIfCan(refactorChunk);
                    
                    if (actTask.CommandExtensions != null)
                    {
                        var commandExtensions = actTask.CommandExtensions;

                        // The command result is awaited and then handed to the extension, whose
                        // own result is awaited too.
                        var taskCommandInvoker = await invokeReturnOfcommand();
                        await commandExtensions(taskCommandInvoker);
                    }
                    else
                    {
                        await invokeReturnOfcommand();
                    }
                }
                else
                {
                    // A null or empty getter result is only traced; the item is still removed
                    // below.
                    CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                        "Refactor Warning", GT._("RefactorManager: refactorChunks are empty, system skipped this chunk"));
                }
                }
                catch (Exception ex)
                {
                    // Exceptions from the getter, the command or the extension are traced with
                    // their message and the item is dropped, so one failure does not stop the
                    // queue.
                    CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                        "Refactor Error", GT._("RefactorManager: refactor task failed") + " " + ex.Message);

                    RemoveFromQueue(actTask);
                    continue;
                }

                // Removal after a success or an empty result, before the count decides whether to
                // loop.
                RemoveFromQueue(actTask);
            } while (GetQueueRowCount() > 0);
        }
        #endregion
    }

    /// <summary>
    /// Stores the data needed to perform a task.
    /// </summary>
    public class RefactorManagerData
    {
        /// <summary>Refactor object creator.</summary>
        /// <value>Refactor object creator.</value>
        public Func<IEnumerable<RefactorChunk>> ChunksGetter { get; private set; }
        /// <summary>Actions to be taken on command.</summary>
        /// <value>Actions to be taken on command.</value>
        public Func<ActivityContextBase,ActivityContextBase> CommandExtensions { get; private set; }

        /// <summary>Constructor.</summary>
        /// <param name="chunksGetter">Refactor object creator</param>
        /// <param name="commandExtensions">Actions to be taken on command.</param>
        public RefactorManagerData(Func<IEnumerable<RefactorChunk>> chunksGetter, Func<ActivityContextBase, ActivityContextBase> commandExtensions = null)
        {
            ChunksGetter = chunksGetter;
            // With no extension, StartProcessAsync just awaits the command result.
            CommandExtensions = commandExtensions;
        }
    };
}
