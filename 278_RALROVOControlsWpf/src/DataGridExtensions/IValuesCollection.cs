/*
 * Lets an implementer expose a change-notifying collection of untyped values.
 */
using System.Collections.ObjectModel;

namespace RALROVO.Controls.Wpf.DataGridExtensions
{
    public interface IValuesCollection
    {
        ObservableCollection<object> ValuesCollection { get; }
    }
}
