using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Store.Cache.Lock
{
  /// <summary>
  /// abstract class to be used for item lock
  /// </summary>
  public abstract class ItemLockBase
  {
    /// <summary>
    /// May be null, since subclasses pass a logger created from a possibly null factory; callers
    /// use ?. on it.
    /// </summary>
    public ILogger Logger;

    /// <summary>
    /// get item type
    /// </summary>
    /// <returns>item type</returns>
    public abstract string GetItemType();

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="logger">logger</param>
    public ItemLockBase(ILogger logger)
    {
      Logger = logger;
    }
  }
}
