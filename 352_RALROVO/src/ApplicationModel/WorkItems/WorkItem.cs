using System;
using System.ComponentModel;
using System.Threading;

namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// A single job run on a thread-pool thread (the base of the alarm-server workers the
    /// messaging editor 408 creates). Started while <see cref="Work"/> runs, then Completed, or Failed with
    /// the exception as <see cref="Error"/>. A job cancelled before it began does not run and fails.
    /// </summary>
    public abstract class WorkItem : IWorkItem
    {
        private volatile WorkItemStatus m_WorkStatus = WorkItemStatus.Created;
        private volatile bool m_Cancelled;

        protected WorkItem(string workItemName)
        {
            WorkItemName = workItemName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string WorkItemName { get; private set; }

        public virtual string WorkItemStateDescription { get { return WorkItemName; } }

        public WorkItemStatus WorkStatus
        {
            get { return m_WorkStatus; }
            private set
            {
                m_WorkStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WorkStatus"));
            }
        }

        public Exception Error { get; private set; }

        public void Start()
        {
            WorkStatus = WorkItemStatus.Started;
            ThreadPool.QueueUserWorkItem(o => Run());
        }

        /// <summary>Runs the job on the calling thread (a group runs its jobs so, one after another).</summary>
        internal void Run()
        {
            if (WorkStatus != WorkItemStatus.Started)
                WorkStatus = WorkItemStatus.Started;
            try
            {
                if (m_Cancelled)
                    throw new OperationCanceledException(WorkItemName);
                Work();
                WorkStatus = WorkItemStatus.Completed;
            }
            catch (Exception exc)
            {
                Error = exc;
                WorkStatus = WorkItemStatus.Failed;
            }
        }

        public void Cancel()
        {
            m_Cancelled = true;
        }

        protected abstract void Work();
    }
}
