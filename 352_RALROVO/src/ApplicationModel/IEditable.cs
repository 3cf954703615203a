/*
 * Pending edits: HasChange reports them, then DiscardChanges or CommitChanges resolves them.
 */
namespace RALROVO.ApplicationModel
{
    public interface IEditable
    {
        bool HasChange { get; }
        void DiscardChanges();
        void CommitChanges();
    }
}
