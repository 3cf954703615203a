using System;
using System.ComponentModel;

namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// A job shown in a progress dialog (written from its callers, RALROVO.Controls.Wpf's
    /// WorkItemControl/ProgressDialogV2 and the messaging editor 408). <see cref="Start"/> begins the work
    /// off the calling thread; "WorkStatus" is raised through PropertyChanged on each change.
    /// </summary>
    public interface IWorkItem : INotifyPropertyChanged
    {
        string WorkItemName { get; }

        string WorkItemStateDescription { get; }

        WorkItemStatus WorkStatus { get; }

        /// <summary>The failure of the job, null while it has none.</summary>
        Exception Error { get; }

        void Start();

        void Cancel();
    }
}
