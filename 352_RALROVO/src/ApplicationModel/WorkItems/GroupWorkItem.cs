using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// Jobs run as one (written from the messaging editor 408, which shows a group of downloads
    /// or uploads in one progress dialog and then reads each job's own result and error). The group is
    /// Running while its jobs work and Completed when all have ended, whether they completed or failed;
    /// its state description is computed by the given function (408 names the job under way).
    /// </summary>
    public class GroupWorkItem : IWorkItem
    {
        private readonly Func<GroupWorkItem, string> m_StateDescription;
        private readonly bool m_Parallel;
        private WorkItemStatus m_WorkStatus = WorkItemStatus.Created;
        private volatile bool m_Cancelled;

        /// <param name="parallel">true: all jobs start at once; false: one after another.</param>
        public GroupWorkItem(Func<GroupWorkItem, string> stateDescription, bool parallel, params IWorkItem[] subItems)
        {
            m_StateDescription = stateDescription;
            m_Parallel = parallel;
            SubItems = subItems;
            foreach (var item in subItems)
                item.PropertyChanged += (s, e) => OnPropertyChanged("WorkItemStateDescription");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<IWorkItem> SubItems { get; private set; }

        public string WorkItemName { get { return WorkItemStateDescription; } }

        public string WorkItemStateDescription { get { return m_StateDescription(this); } }

        public WorkItemStatus WorkStatus
        {
            get { return m_WorkStatus; }
            private set
            {
                m_WorkStatus = value;
                OnPropertyChanged("WorkStatus");
            }
        }

        /// <summary>Always null: each job's failure is read from the job itself.</summary>
        public Exception Error { get { return null; } }

        public void Start()
        {
            WorkStatus = WorkItemStatus.Running;
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (m_Parallel)
                {
                    foreach (var item in SubItems)
                        item.Start();
                }
                else
                {
                    foreach (var item in SubItems)
                    {
                        if (m_Cancelled)
                            item.Cancel();
                        var single = item as WorkItem;
                        if (single != null)
                            single.Run();
                        else
                        {
                            item.Start();
                            while (!Ended(item))
                                Thread.Sleep(50);
                        }
                    }
                }
                while (!SubItems.All(Ended))
                    Thread.Sleep(50);
                WorkStatus = WorkItemStatus.Completed;
            });
        }

        public void Cancel()
        {
            m_Cancelled = true;
            foreach (var item in SubItems)
                item.Cancel();
        }

        private static bool Ended(IWorkItem item)
        {
            return item.WorkStatus == WorkItemStatus.Completed || item.WorkStatus == WorkItemStatus.Failed;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
