/*
 * Deletable object: CanDelete reports whether Delete may be called on it.
 */
namespace RALROVO.ApplicationModel
{
    public interface IDeletable
    {
        void Delete();

        bool CanDelete();
    }
}
