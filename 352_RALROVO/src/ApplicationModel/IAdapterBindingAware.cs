/*
 * Callbacks invoked when an adapter binding is attached and detached.
 */
namespace RALROVO.ApplicationModel
{
    public interface IAdapterBindingAware
    {
        void OnAttached();
        void OnDetached();
    }
}
