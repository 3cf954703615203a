/*
 * Lists four operations on graph state context items.
 */
namespace RALROVO.NotificationLibrary.Shared.Data
{
    public enum GraphStateCtxItemsOperationType
    {
        Merge,
        RemoveOnly,
        AddOnly,
        DoNothing,
    }
}
