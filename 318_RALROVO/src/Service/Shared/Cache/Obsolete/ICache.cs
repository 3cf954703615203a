/*
 * Gives access to underlying data as an untyped object that callers cast.
 */
namespace RALROVO.Service.Shared.Cache.Obsolete;

public interface ICache
{
  object GetData();
}
