/*
 * Selection contract: one SelectedItem, a typed observable SelectedItems, and an object list
 * SelectedItemsList.
 */
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel
{
    public interface ISelector<out T>
    {
        object SelectedItem { get; set; }

        IObservableEnumerable<T> SelectedItems { get; }

        IObservableList<object> SelectedItemsList { get; }
    }
}
