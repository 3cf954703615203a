/*
 * Runs one bundle of TaskInstance objects held in TaskMap and reports its progress, outcome and
 * completion to the UI. Start builds the bundle's activity context and subscribes to every
 * subtask, so CompletionStatus becomes their average and failures or cancellations are folded into
 * ActualOperationResult. It then starts the plain TaskDefinition entries of StartTask.TaskList,
 * registers the bundle and its subtasks in the modules lookup, and schedules Join to run once
 * every subtask has finished. Join waits for the subtasks, settles the write-once OperationResult,
 * completes, faults or cancels the bundle's Task, disposes the contexts and removes the lookup
 * entries. StartTask and TaskMap must be filled before Start is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using RALROVO.Core.Utility;
using System.Reflection;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.ApplicationModel.Definitions.Events;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// A collection of related tasks within a (compound) Module
    /// Can be aggregate (composite), or accumulative (each one separate)
    /// User can choose to run one or more tasks from a collection, or all of them.
    /// This class will be specialized depending on the number of type parameters.
    /// </summary>
    public class TaskBundle : PropertyChangedNotifierBase
    {

        /// <summary>
        /// Kept for the bundle's lifetime; cancelling the token marks the bundle as cancelled.
        /// </summary>
        CancellationTokenRegistration m_CancellationRegistration;
        /// <summary>
        /// Set in Join's finally block, so every later call to Join returns at once.
        /// </summary>
        bool m_Finished = false;
        bool m_IsCancelled;
        /// <summary>
        /// Holds the subtask handlers created in Start.
        /// </summary>
        private IDisposable[] m_Subscriptions;
        /// <summary>
        /// Non-null while another bundle is being mirrored; the subtask handlers in Start skip
        /// their updates during that time.
        /// </summary>
        private IDisposable m_BundleTrackingSubscription;

        ///<summary>A task representing the completion of all subtasks of the bundle.</summary>
        public Task Task
        {
            // Completed only inside Join, so it ends after all subtasks have finished and after
            // the outcome is settled.
            get { return m_Tcs.Task; }
        }


        public int Id
        {
            get;
            private set;
        }

        public TaskBundleDefinition Definition
        {
            get;
            private set;
        }

        public TaskBundleParameters Parameters
        {
            get;
            private set;
        }

        private double m_CompletionStatus = 0;
        ///<summary>For use by main UI</summary>
        public double CompletionStatus
        {
            get { return m_CompletionStatus; }
            private set { DoPropertyChange(ref m_CompletionStatus, "CompletionStatus", value); }
        }

        private string m_OperationStatus = null;
        ///<summary>For use by main UI</summary>
        public string OperationStatus
        {
            get { return m_OperationStatus; }
            private set { DoPropertyChange(ref m_OperationStatus, "OperationStatus", value); }
        }

        private TaskOperationResult? m_OperationResult;
        public TaskOperationResult? OperationResult
        {
            get { return m_OperationResult; }
            // Write-once: after the first non-null value, every later assignment is ignored, so
            // the first recorded outcome stays.
            private set { if (!OperationResult.HasValue)DoPropertyChange(ref m_OperationResult, "OperationResult", value); }
        }

        private ActualOperationResult m_ActualOperationResult;
        public ActualOperationResult ActualOperationResult
        {
            get { return m_ActualOperationResult; }
            // Flags value. Callers combine bits with | and clear SomeRunning with & ~, so several
            // outcomes can be present at once.
            private set { DoPropertyChange(ref m_ActualOperationResult, "ActualOperationResult", value); }
        }

        public bool IsCancelled
        {
            get { return m_IsCancelled; }
            private set
            {
                // Because OperationResult is write-once, this records Cancelled only if no other
                // outcome came first. The check below then leaves IsCancelled false when the
                // bundle had already succeeded or failed.
                OperationResult = TaskOperationResult.Cancelled;
                if (OperationResult == TaskOperationResult.Cancelled)
                    DoPropertyChange(ref m_IsCancelled, "IsCancelled", value);
            }
        }
        public IEnumerable<TaskInstance> Subtasks
        {
            get
            {
                // Read live from TaskMap, so it reflects the map at the moment of each use.
                return TaskMap.Values;
            }
        }

        public IEnumerable<ActivityContextBase> Contexts
        {
            get;
            private set;
        }


        ///<summary>The context used for bundle-level tasks, i.e. "Pipeline" and "nested" tasks</summary>
        public TaskBundleContext BundleActivityContext
        {
            get;
            private set;
        }


        #region Callbacks + EventHandlers
        /// <summary>This event is raised before any subtasks/tasks are begun.</summary>
        internal event EventHandler<TaskBundle> Starting;
        #endregion
        /// <summary>
        /// The TaskCompletionSource that controls the returned Task.
        /// </summary>
        TaskCompletionSource<bool> m_Tcs = new TaskCompletionSource<bool>();
        object m_Lock = new object();
        object m_TrackLock = new object();

        internal TaskDefinitionBase StartTask;
        internal Dictionary<string, TaskInstance> TaskMap;
        private static readonly RalrovoTraceSource m_Trace = TraceManager.Get(typeof(TaskBundle), "task", "debug");

        internal TaskBundle(int id, TaskBundleDefinition definition, TaskBundleParameters parameters, IEnumerable<ActivityContextBase> contexts)
        {
            Id = id;
            Parameters = parameters;
            CompletionStatus = 0.0;
            Contexts = contexts;
            Definition = definition;
            // If the token is already cancelled, Register runs the callback at once, inside the
            // constructor. Passing false keeps the callback off any captured synchronization
            // context.
            m_CancellationRegistration = Parameters.CancellationToken.Register(() => { IsCancelled = true; }, false);
        }

        public void TrackOtherBundle(TaskBundle other)
        {
            // Drops any previous tracking first, so at most one other bundle is mirrored at a
            // time; passing null just stops tracking.
            lock (m_TrackLock)
            {
                if (m_BundleTrackingSubscription != null)
                    m_BundleTrackingSubscription.Dispose();
                m_BundleTrackingSubscription = null;
            }

            if (other == null)
                return;

            m_BundleTrackingSubscription = other.AddPropertyChangedHandler((x) =>
            {
                // Progress and status text are copied as they are, replacing the values computed
                // from this bundle's own subtasks.
                CompletionStatus = x.CompletionStatus;
                OperationStatus = x.OperationStatus;
                // Succeeded is not copied, so a mirrored success leaves OperationResult open. A
                // failure or cancellation is recorded, subject to the write-once setter.
                if (x.OperationResult != TaskOperationResult.Succeeded)
                    OperationResult = x.OperationResult;
                // Merges the other bundle's flags minus Finished, so this bundle is marked
                // Finished only by its own Join. Example: if the other is SomeFailed|Finished and
                // this is SomeRunning, the result is SomeRunning|SomeFailed.
                if (x.ActualOperationResult != ActualOperationResult.SomeRunning)
                    ActualOperationResult |= x.ActualOperationResult & ~ActualOperationResult.Finished;
                // Stops mirroring once the other bundle reports 100; after that, the subtask
                // handlers in Start update this bundle again.
                if (x.CompletionStatus == 100.0)
                    lock (m_TrackLock)
                    {
                        if (m_BundleTrackingSubscription != null)
                            m_BundleTrackingSubscription.Dispose();
                        m_BundleTrackingSubscription = null;
                    }
            }, string.Empty);
        }

        public TaskBundleContext Start()
        {
            try
            {
                // Virtual call, so derived bundles such as the typed TaskBundle supply a
                // specialized context.
                BundleActivityContext = CreateActivityContext();
                // Appends the bundle context to the contexts given to the constructor; Join later
                // disposes this whole set.
                Contexts = Contexts.Concat(new TaskBundleContext[] { BundleActivityContext }).ToArray();
                ActivityContext.CaptureSupporting(Contexts, 1);


                var subscriptions = Subtasks.Select((x) =>
                {
                    return x.AddPropertyChangedHandler((subtask) =>
                    {
                        if (m_BundleTrackingSubscription == null)//Live updates only before tracking set
                        {
                            OperationStatus = subtask.OperationStatus ?? OperationStatus;
                            // CompletionStatus is the plain mean over all subtasks. Example: three
                            // subtasks at 100, 50 and 0 give 50.
                            CompletionStatus = Subtasks.Sum(task => task.CompletionStatus) / Subtasks.Count();
                            var taskOpResult = subtask.OperationResult;
                            // Failed sets SomeFailed; any other result that is neither null nor
                            // Succeeded sets SomeCancelled.
                            if (taskOpResult != null && taskOpResult != TaskOperationResult.Succeeded)
                                ActualOperationResult |= taskOpResult == TaskOperationResult.Failed ? ActualOperationResult.SomeFailed : ActualOperationResult.SomeCancelled;
                        }
                    }, string.Empty);
                });
                // ToArray runs the lazy Select, which is what actually attaches each handler.
                m_Subscriptions = subscriptions.ToArray();

                // Set before Starting fires and before any task starts, so the first subtask
                // update already sees SomeRunning.
                ActualOperationResult = ActualOperationResult.SomeRunning;
                // Raised with a null sender and the bundle as the event argument.
                Starting?.Invoke(null, this);
                // Only TaskDefinition entries are started. A composite's own entry, last in its
                // TaskList, is a MultiTaskDefinition and is skipped here.
                foreach (var startTask in StartTask.TaskList.OfType<TaskDefinition>())
                {
                    // Serialized tasks go to the task manager's serializing scheduler; all others
                    // go to the default scheduler.
                    TaskMap[startTask.Id].Task.Start(startTask.Serialized ? GlobalContext.TaskManager.SerializingScheduler : TaskScheduler.Default);
                }


            }
            catch (InvalidOperationException)//This mean that the underlying chnaged... either cancelled, or one of our tasks finished first.
            {
                // Task.Start throws InvalidOperationException for a task that was already started
                // or has completed. The exception is swallowed only when the first task in TaskMap
                // is cancelled; otherwise it is rethrown after the finally block.
                var task = TaskMap.Values.First().Task;
                if (!task.IsCanceled)
                    throw;
            }
            finally
            {
                // Runs whether or not starting succeeded, so the context returned below has
                // already been disposed.
                BundleActivityContext.Dispose();

                // The lookup changes are posted to the UI context and grouped in one global lookup
                // transaction; Join removes the same entries.
                GlobalContext.UIContext.Post(_ => {
                    GlobalContext.LookupManager.GlobalLookup.StartTransaction();
                    GlobalContext.LookupManager.ModulesLookup.AddChild(GlobalContext.LookupManager.GetLookup(this, true));
                    foreach(var task in Subtasks)
                        GlobalContext.LookupManager.ModulesLookup.AddChild(GlobalContext.LookupManager.GetLookup(task, true));
                    GlobalContext.LookupManager.GlobalLookup.StopTransaction();
                }, null);
                // Join runs once every subtask's task has completed, whatever its outcome. The
                // returned continuation is not kept.
                ContinueInternal(() =>
                {
                    Join();
                });


            }
            return BundleActivityContext;
        }

        /// <summary>
        /// Allows a derived TaskBundle class to define a more specialized 
        /// execution context for it's subtasks.
        /// </summary>
        protected virtual TaskBundleContext CreateActivityContext()
        {

            return new TaskBundleContext(this);
        }

        /// <summary>
        /// Runs a block of code after all subtasks have completed execution
        /// </summary>
        /// <param name="a">Action to run.</param>
        private Task ContinueInternal(Action a)
        {
            // ContinueWhenAll fires when all tasks have run to completion, faulted or been
            // cancelled.
            return Task.Factory.ContinueWhenAll(
                (from x in TaskMap.Values select x.Task).ToArray(),
                (tasks) =>
                {
                    try { a(); }
                    catch (Exception e) { GlobalContext.UIContext.Post((exc) => { throw new ApplicationException("", (Exception)exc); }, e); }
                }
            );
        }
        /// <summary>
        /// Waits for all tasks in the bundle to finish executing.
        /// </summary>
        public void Join()
        {
            // The lock makes concurrent callers wait for the first call to finish, and m_Finished
            // turns every later call into a no-op, even when the first call threw.
            lock (m_Lock)
            {
                if (m_Finished)
                    return;//Already called this once...
                try
                {
                    var tasks = Subtasks.Select((x) => { return x.Task; }).ToArray();
                    // Throws an AggregateException if any subtask faulted or was cancelled, which
                    // sends control to the catch block.
                    Task.WaitAll(tasks);

                    // This local shadows the property. The last subtask whose result is neither
                    // null nor Succeeded wins. Example: Succeeded, Failed, Cancelled give
                    // Cancelled; all Succeeded or null give Succeeded.
                    var OperationResult = Subtasks.Aggregate<TaskInstance, TaskOperationResult?>(TaskOperationResult.Succeeded, (acc, task) =>
                        {
                            if (task.OperationResult == null || task.OperationResult == TaskOperationResult.Succeeded)
                                return acc;
                            else
                                return task.OperationResult;
                        });

                    m_Tcs.TrySetResult(true);//Validate the returned task.
                    // this. is needed to reach the property past the local variable of the same
                    // name.
                    this.OperationResult = OperationResult;
                    // & binds tighter than |, so this is Finished | (current & ~SomeRunning).
                    // Example: SomeRunning|SomeFailed becomes Finished|SomeFailed.
                    ActualOperationResult = ActualOperationResult.Finished | ActualOperationResult & ~ActualOperationResult.SomeRunning;
                }
                //Handle Exceptions/Cancellations - AggregateException is a thing
                catch (AggregateException aggE)
                {
                    IEnumerable<Exception> exs = aggE.Flatten().InnerExceptions;
                    // Repeats until no wrapper is left. Each pass replaces a
                    // TargetInvocationException with its inner exception and flattens nested
                    // AggregateExceptions, so task bodies invoked through reflection report their
                    // own exceptions.
                    while (exs.Any(x => x is TargetInvocationException || x is AggregateException))
                    {
                        exs = exs.Select(ie => ie is TargetInvocationException ? ie.InnerException : ie).ToArray();
                        exs = exs.Select(ie => new { ie, ae = ie as AggregateException })
                            .SelectMany(a => a.ae == null ? Enumerable.Repeat(a.ie, 1) : a.ae.Flatten().InnerExceptions, (a, iie) => iie is TargetInvocationException ? iie.InnerException : iie).ToArray();
                    }

                    // Splits the exceptions into three groups: plain failures,
                    // ApplicationException and TaskCanceledException. The last two are reported as
                    // their inner exception when they have one.
                    var ex = exs.Where((x) => !(x is ApplicationException || x is TaskCanceledException)).ToArray();
                    var aex = exs.Where(x => x is ApplicationException).Select(x => x.InnerException ?? x).ToArray();
                    var tex = exs.Where(x => x is TaskCanceledException).Select(x => x.InnerException ?? x).ToArray();
                    if (ex.Length > 0)
                    {
                        m_Tcs.TrySetException(ex);
                        // In the catch block this name refers to the write-once property, so when
                        // several groups apply, only the first assignment sticks (Failed before
                        // Cancelled).
                        OperationResult = TaskOperationResult.Failed;
                        ActualOperationResult = ActualOperationResult.SomeFailed | ActualOperationResult.Finished 
                            | ActualOperationResult & ~ActualOperationResult.SomeRunning;
                    }
                    if (aex.Any())
                    {//Set Bundle.Task as Faulted, with the aggregate exception.
                        foreach (var exc in aex)
                        {
                            OperationResult = TaskOperationResult.Failed;
                            ActualOperationResult = ActualOperationResult.SomeFailed | ActualOperationResult.Finished
                                | ActualOperationResult & ~ActualOperationResult.SomeRunning;
                            m_Trace.TraceEvent(TraceEventType.Error, 0, "{2}{0},{2}{1}", exc.Message, exc.ToString(), Environment.NewLine);
                        }
                    }
                    if (tex.Any())
                    {
                        //Set Bundle.Task as Cancelled
                        foreach (var exc in tex)
                        {
                            OperationResult = TaskOperationResult.Cancelled;
                            ActualOperationResult = ActualOperationResult.SomeCancelled | ActualOperationResult.Finished
                                | ActualOperationResult & ~ActualOperationResult.SomeRunning;
                            m_Trace.TraceEvent(TraceEventType.Information, 0, "task bundle has been cancelled");
                        }
                    }

                    // Both groups are published even when they are empty.
                    ApplicationEvents.TaskBundleExceptionEvent.Publish(aex);
                    ApplicationEvents.TaskBundleExceptionEvent.Publish(tex);

                    // Plain failures fault the bundle Task and are rethrown; when Join runs from
                    // ContinueInternal, that rethrow reaches the UI context.
                    if (ex.Length > 0) { throw (AggregateException)m_Tcs.Task.Exception; }
                    else if (aex.Length > 0)
                    {
                        m_Tcs.TrySetException(aex);
                        // Reading Exception marks the faulted task's exception as observed.
                        var f = m_Tcs.Task.Exception;
                    }
                    else
                        m_Tcs.TrySetCanceled();
                }
                finally
                {
                    m_Finished = true;
                    // All contexts, including the bundle context added in Start, are disposed
                    // while they are added to the current activity context.
                    using (ActivityContext.AddToCurrent(Contexts))
                        Contexts.ToDisposable().Dispose();

                    // Mirrors the registration posted in Start.
                    GlobalContext.UIContext.Post(_ => {
                        GlobalContext.LookupManager.GlobalLookup.StartTransaction();
                        GlobalContext.LookupManager.ModulesLookup.RemoveChild(GlobalContext.LookupManager.GetLookup(this, true));
                        foreach (var task in Subtasks)
                            GlobalContext.LookupManager.ModulesLookup.RemoveChild(GlobalContext.LookupManager.GetLookup(task, true));
                        GlobalContext.LookupManager.GlobalLookup.StopTransaction();
                    }, null);
                }
            }
        }

        public override string ToString()
        {
            return "TaskBundle[" + Id + "]";
        }
    }
}
