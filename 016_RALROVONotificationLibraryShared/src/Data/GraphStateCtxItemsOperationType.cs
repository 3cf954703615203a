/*
 * Two operation kinds for graph state context items: Merge or RemoveOnly.
 */
namespace RALROVO.NotificationLibrary.Shared.Data
{
    public enum GraphStateCtxItemsOperationType
    {
        Merge, RemoveOnly
    }
}
