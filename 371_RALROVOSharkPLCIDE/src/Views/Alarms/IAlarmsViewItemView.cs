/*
 * Exposes one alarm row for display: its name, its state, an optional priority, and optional
 * raise, cancel, acknowledge and reset times.
 */
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.Alarms
{
    public interface IAlarmsViewItemView : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        string Name { get; }

        AlarmStateWrapper State { get; }
        int? Priority { get; }
        System.DateTime? RaiseTime { get; }
        System.DateTime? CancelTime { get; }
        System.DateTime? AckedTime { get; }
        System.DateTime? ResetTime { get; }
    }
}
