/*
 * Delegate types that take an id with an object, or just an id.
 */
namespace RALROVO.Service.Shared.Cache.Obsolete;

public delegate void DObjectAdded<TID, T>(TID id, T obj);

public delegate void DObjectRemoved<TID>(TID id);
