/*
 * Reference to an Element with an IsResolved flag, raising PropertyChanged notifications.
 */
using System.ComponentModel;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public interface IDeferredReference : INotifyPropertyChanged
    {
        object Element { get; }
        bool IsResolved { get; }
    }
}
