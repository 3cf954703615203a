/*
 * Deletion relative to a given owner object, with a matching CanDelete query.
 */
namespace RALROVO.ApplicationModel
{
    public interface IDeletableFrom
    {
        void Delete(object from);

        bool CanDelete(object from);
    }
}
