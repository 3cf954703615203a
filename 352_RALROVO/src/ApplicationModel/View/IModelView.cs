/*
 * Exposes the class instance that a view model wraps.
 */
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.View
{
    public interface IModelView<T> : IViewModel
        where T : class
    {
        T WrappedItem { get; }
    }
}
