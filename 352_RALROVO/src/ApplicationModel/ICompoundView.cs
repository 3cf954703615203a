/*
 * View model with an observable enumerable of child view models, Tview.
 */
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel
{
    public interface ICompoundView<out Tview> : IViewModel where Tview : IViewModel
    {
        IObservableEnumerable<Tview> Children { get; }
    }
}
