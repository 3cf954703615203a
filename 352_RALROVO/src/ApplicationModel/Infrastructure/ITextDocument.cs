/*
 * Document holding its text as an observable list of strings, updated from TextChangedEventArgs.
 */
using System.Windows.Controls;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public interface ITextDocument : IDocument
    {
        IObservableList<string> Text { get; }

        void UpdateText(TextChangedEventArgs args);
    }
}
