/*
 * Compound view whose Children is an observable list, hiding the enumerable Children.
 */
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel
{
    public interface ICompoundListView<Tview> : ICompoundView<Tview> where Tview : IViewModel
    {
        new IObservableList<Tview> Children { get; }
    }
}
