using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Views.Status
{
    /// <summary>
    /// The progress of a running task as a progress dialog shows it (TaskView of 424's commissioning,
    /// detection and value-list dialogs, and of 323, 368, 375, 404, which reference this module).
    /// Written from its callers: they only create it, with the progress maximum (100, 0, or none);
    /// the view that would bind its progress never came.
    /// </summary>
    public class TaskProgressViewHelper : PropertyChangedNotifierBase
    {
        public TaskProgressViewHelper(double maximum = 0)
        {
            Maximum = maximum;
        }

        public double Maximum { get; }
    }
}
