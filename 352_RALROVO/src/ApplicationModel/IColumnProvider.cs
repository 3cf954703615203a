/*
 * Supplies an observable set of DataGridColumn objects for the given FrameworkElement view.
 */
using RALROVO.Core.Collections;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.ApplicationModel
{
    public interface IColumnProvider
    {
        IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view);
    }
}
