/*
 * Change-notifying history: History lists ChangeHistoryEntry items, and HistoryCurrentEntry marks
 * the current one.
 */
using RALROVO.Core.Collections;
using System.ComponentModel;

namespace RALROVO.ApplicationModel
{
    public interface IChangelog : INotifyPropertyChanged
    {
        IObservableEnumerable<ChangeHistoryEntry> History { get; }

        ChangeHistoryEntry HistoryCurrentEntry { get; }
    }
}
