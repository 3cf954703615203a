namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// The state of an <see cref="IWorkItem"/> (written from its callers, the progress dialog of
    /// RALROVO.Controls.Wpf and the messaging editor 408). A single job is Started while it works; a group
    /// of jobs is Running while its jobs work.
    /// </summary>
    public enum WorkItemStatus
    {
        Created,
        Started,
        Running,
        Completed,
        Failed
    }
}
