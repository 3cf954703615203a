/*
 * Exposes an observable enumerable of activable items of covariant type TItem.
 */
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel
{
    public interface IActivableItems<out TItem>
    {
        IObservableEnumerable<TItem> ActivableItems { get; }
    }
}
