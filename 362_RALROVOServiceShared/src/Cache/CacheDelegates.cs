/*
 * Callback shapes for reporting an object added under an id, and an id removed.
 */
namespace RALROVO.Service.Shared.Cache
{
    public delegate void DObjectAdded<TID, T>(TID id, T obj);

    public delegate void DObjectRemoved<TID>(TID id);
}
