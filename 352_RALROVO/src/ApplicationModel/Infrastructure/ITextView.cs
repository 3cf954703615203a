/*
 * Text view model over a document of type T that tracks Line and Column and takes text changes
 * through UpdateText.
 */
using System.Windows.Controls;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public interface ITextView<T> : IViewModel
    {
        int Column { get; set; }
        int Line { get; set; }
        T Document { get; }

        void UpdateText(TextChangedEventArgs args);
    }
}
