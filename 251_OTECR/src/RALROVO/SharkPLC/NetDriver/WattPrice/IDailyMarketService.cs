namespace RALROVO.SharkPLC.NetDriver.WattPrice;

/// <summary>
/// Hands out the current daily market cache entry, querying the price API when none exists.
/// </summary>
public interface IDailyMarketService
{
    /// <summary>
    /// Gets the latest cache item. If not yet present, will query third-party API and return cache item once it becomes valid (usually when all queries have returned successfully).
    /// </summary>
    public ValueTask<IDailyMarketCacheItem> GetDailyMarketCacheItem();
}
