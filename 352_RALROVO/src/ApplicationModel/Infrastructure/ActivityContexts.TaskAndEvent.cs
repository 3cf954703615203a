using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// A promise as an activity: it ends when its task ends, and its result is the task's value,
    /// or none when the task was cancelled or failed.
    /// </summary>
    [DebuggerDisplay("promise, act = {m_ActivationCount}")]
    public class PromiseContext<T> : ActivityContextBase
    {
        private readonly Task<T> m_Task;

        public PromiseContext(Task<T> task)
        {
            m_Task = task;
        }

        public Option<T> Result
        {
            get
            {
                return m_Task != null && m_Task.Status == TaskStatus.RanToCompletion ? Option.Create(m_Task.Result) : Option.Create<T>();
            }
        }

        public override bool ExtendsLifetime => false;

        protected override void DisposeCore()
        {
        }

        public override string ToString()
        {
            return $"promise, act = {m_ActivationCount}";
        }
    }

    /// <summary>The context a task bundle's subtasks run in; it ends when the bundle and its subtasks have.</summary>
    [DebuggerDisplay("taskbundle, act = {m_ActivationCount}")]
    public class TaskBundleContext : ActivityContextBase
    {
        public TaskBundleContext(TaskBundle bundle)
        {
            TaskBundle = bundle;
        }

        public TaskBundle TaskBundle { get; private set; }

        /// <summary>The outermost current task bundle context, <c>null</c> when there is none (as EventContext.Current).</summary>
        public static TaskBundleContext Current
        {
            get { return ActivityContext.Current.OfType<TaskBundleContext>().FirstOrDefault(); }
        }

        public override bool ExtendsLifetime => true;

        protected override void DisposeCore()
        {
        }

        public override string ToString()
        {
            return $"taskbundle, act = {m_ActivationCount}, id = {TaskBundle?.Id}";
        }
    }

    public class TaskBundleContext<Tparameter, Tresult> : TaskBundleContext
        where Tparameter : TaskBundleParameters
    {
        public TaskBundleContext(TaskBundle<Tparameter, Tresult> bundle) : base(bundle)
        {
        }

        public new TaskBundle<Tparameter, Tresult> TaskBundle
        {
            get { return (TaskBundle<Tparameter, Tresult>)base.TaskBundle; }
        }
    }

    /// <summary>A context whose awaiting resumes through the synchronization context.</summary>
    [DebuggerDisplay("synchronization, act = {m_ActivationCount}")]
    public class SynchronizationActivityContext : ActivityContextBase
    {
        public override bool ExtendsLifetime => false;

        protected override void DisposeCore()
        {
        }

        public override string ToString()
        {
            return $"synchronization, act = {m_ActivationCount}";
        }
    }

    /// <summary>
    /// The context of one published event: handlers capture it, so it ends when the publisher and
    /// every handler are done with it.
    /// </summary>
    [DebuggerDisplay("event, act = {m_ActivationCount}")]
    public class EventContext : ActivityContextBase
    {
        public static EventContext Current
        {
            get { return ActivityContext.Current.OfType<EventContext>().FirstOrDefault(); }
        }

        /// <summary>The innermost current event context, <c>null</c> when there is none.</summary>
        public static EventContext CurrentInnermost
        {
            get { return ActivityContext.Current.OfType<EventContext>().LastOrDefault(); }
        }

        public override bool ExtendsLifetime => true;

        protected override void DisposeCore()
        {
        }

        public override string ToString()
        {
            return $"event, act = {m_ActivationCount}";
        }
    }
}

namespace RALROVO.ApplicationModel
{
    /// <summary>How a captured activity runs the work tied to it.</summary>
    public enum ActivityExecutionMode
    {
        Synchronous,
    }

    public static partial class ActivityContext
    {
        /// <summary>The outermost current context of the given type, <c>null</c> when there is none.</summary>
        public static T GetCurrent<T>() where T : ActivityContextBase
        {
            return Current.OfType<T>().FirstOrDefault();
        }

        /// <summary>Captures the context once for work run in the given mode.</summary>
        public static ActivityContextBase Capture(this ActivityContextBase context, ActivityExecutionMode mode)
        {
            return Capture(context, 1);
        }
    }
}
