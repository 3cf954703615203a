/*
 * View model wrapping a model of reference type TModel as WrappedItem.
 */
namespace RALROVO.ApplicationModel
{
    public interface IModelView<out TModel> : IViewModel where TModel : class
    {
        TModel WrappedItem { get; }
    }
}
