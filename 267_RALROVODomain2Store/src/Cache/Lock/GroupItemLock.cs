using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Store.Cache.Lock
{
  /// <summary>
  /// class to lock a group item
  /// </summary>
  public class GroupItemLock : ItemLockBase
  {
    /// <summary>
    /// constructor with logger factory
    /// </summary>
    /// <param name="loggerFactory">loggerFactory</param>
    public GroupItemLock(ILoggerFactory loggerFactory) : base(loggerFactory?.CreateLogger<GroupItemLock>()) { }

    /// <summary>
    /// get item type
    /// </summary>
    /// <returns>item type</returns>
    public override string GetItemType()
    {
      // This string keys the lock table in ItemLock, so group ids are locked apart from other item
      // types; two lock types returning the same string would share locks.
      return "group";
    }
  }
}
