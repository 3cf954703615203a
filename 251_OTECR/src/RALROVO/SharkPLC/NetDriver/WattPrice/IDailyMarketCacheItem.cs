namespace RALROVO.SharkPLC.NetDriver.WattPrice;

/// <summary>
/// A cached day of market prices; retries are throttled by NextAllowedRequestTimeUtc, and values
/// are read by identifier through TryGetValue, which reports false when no value is available.
/// </summary>
public interface IDailyMarketCacheItem
{
    /// <summary>
    /// Instant this entry was recorded, in UTC, so it compares directly with
    /// NextAllowedRequestTimeUtc.
    /// </summary>
    DateTime TimeStampUtc { get; }

    /// <summary>
    /// Global time zone used for the API query. 
    /// </summary>
    TimeZoneInfo PriceApiTimeZoneInfo { get; }

    /// <summary>
    /// The number of days into the past/future relative to the current date that are 
    /// used to query the day-ahead price (0 == today's prices).
    /// </summary>
    int DateShiftDays { get; }

    /// <summary>
    /// Is this cache entry valid yet (meaning: will try to query the requests if possible)?
    /// </summary>
    bool IsValid { get; }
    
    /// <summary>
    /// Is this cache entry completed yet (meaning: will no longer try to query)?
    /// </summary>
    public bool IsComplete { get; }
    
    /// <summary>
    /// The cool-off time where no new request will be issued (due to possible error quota lock out on 3rd party
    /// API).
    /// </summary>
    DateTime NextAllowedRequestTimeUtc { get; }

    /// <summary>
    /// Try to access a cached value by key/identifier.
    /// </summary>
    bool TryGetValue<T>(string variableIdentifier, out T value);
}
