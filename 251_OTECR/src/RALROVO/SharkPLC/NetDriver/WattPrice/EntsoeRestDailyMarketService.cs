/*
 * Fetches day-ahead price documents over HTTP for one configured area and caches one parsed item
 * per local date in the price API's time zone. GetDailyMarketCacheItem first works out the target
 * date: the current time in the API zone, plus DateShiftDays. It answers from the cache when the
 * item is complete or its own retry time has not come yet. Otherwise it starts at most one request
 * at a time, claimed through m_IsRequestInProgress. On failure, RequestDailyMarketCacheItem pushes
 * m_NextAllowedConnectTimeUtc forward through HandleErrorResponse or the transient backoff, so
 * callers get the last valid cached item, or null, until then. Mutable state is guarded by
 * m_SyncRoot, while the HTTP call runs outside the lock.
 */
using RALROVO.Core.Time;
using RALROVO.SharkPLC.NetDriver.Shared;

using Microsoft.Extensions.Logging;

using System.Net;
using System.Net.Http.Headers;

namespace RALROVO.SharkPLC.NetDriver.WattPrice;

public class EntsoeRestDailyMarketService : IDailyMarketService
{
	/// <summary>
	/// Name of the request header that carries SecurityToken on every fetch.
	/// </summary>
	private const string SECURITY_TOKEN_HEADER = "SECURITY_TOKEN";

	/// <summary>
	/// Transient backoff starts at 10 s and doubles with each consecutive failure, capped at 10
	/// minutes before jitter: failure count 0 gives 10 s, 3 gives 80 s, and 6 would give 640 s but
	/// is capped to 600 s.
	/// </summary>
	private static readonly TimeSpan TRANSIENT_ERROR_MINIMUM_BACKOFF = TimeSpan.FromSeconds(10);
	private static readonly TimeSpan TRANSIENT_ERROR_MAXIMUM_BACKOFF = TimeSpan.FromMinutes(10);
	private static readonly TimeSpan RATE_LIMIT_DEFAULT_BACKOFF = TimeSpan.FromMinutes(10);
	private static readonly TimeSpan CLIENT_ERROR_BACKOFF = TimeSpan.FromMinutes(5);
	private static readonly TimeSpan CONFIGURATION_ERROR_BACKOFF = TimeSpan.FromMinutes(30);

	/// <summary>
	/// Used by every instance built through the public constructor; the test constructor wraps its
	/// own handler instead.
	/// </summary>
	private static readonly HttpClient m_SharedHttpClient = CreateHttpClient(CreateHttpMessageHandler());

	/// <summary>
	/// Upper bound on cached dates; PruneCache drops the earliest dates beyond it.
	/// </summary>
	private const int MAX_CACHED_ITEMS = 30;

	private readonly HttpClient m_HttpClient;
	private readonly TimeProvider m_TimeProvider;

	public string PriceApiBaseUrl { get; }
	public string PriceApiTimeZone { get; }
	public int DateShiftDays { get; }
	public string SecurityToken { get; }
	public string AreaEicCode { get; }

	public EntsoeRestDailyMarketService(string priceApiUriTemplate, string priceApiTimeZone, int dateShiftDays, string securityToken, string areaEicCode)
		: this(priceApiUriTemplate, priceApiTimeZone, dateShiftDays, securityToken, areaEicCode, m_SharedHttpClient, TimeProvider.System)
	{
	}

	// To support unit tests
	internal EntsoeRestDailyMarketService(string priceApiUriTemplate, string priceApiTimeZone, int dateShiftDays, string securityToken, string areaEicCode, HttpMessageHandler httpMessageHandler, TimeProvider timeProvider)
		: this(priceApiUriTemplate, priceApiTimeZone, dateShiftDays, securityToken, areaEicCode, CreateHttpClient(httpMessageHandler), timeProvider)
	{
	}

	private EntsoeRestDailyMarketService(string priceApiUriTemplate, string priceApiTimeZone, int dateShiftDays, string securityToken, string areaEicCode, HttpClient httpClient, TimeProvider timeProvider)
	{
		m_HttpClient = httpClient;
		m_TimeProvider = timeProvider;
		PriceApiBaseUrl = priceApiUriTemplate;
		PriceApiTimeZone = priceApiTimeZone;
		DateShiftDays = dateShiftDays;
		// Trimmed so that whitespace-only values fail IsConfigurationValid; a null stays null.
		SecurityToken = securityToken?.Trim();
		AreaEicCode = areaEicCode?.Trim();

		// A zone that cannot be found leaves m_PriceApiTimeZoneInfo null, so the constructor does
		// not throw and IsConfigurationValid reports the problem on first use.
		try
		{
			m_PriceApiTimeZoneInfo = TimeZoneHub.FindZone(PriceApiTimeZone);
		}
		catch
		{
			m_PriceApiTimeZoneInfo = null;
		}
	}

	private readonly object m_SyncRoot = new();

	private readonly Dictionary<DateOnly, EntsoeRestDailyMarketCacheItem> m_Cache = new();
	private readonly TimeZoneInfo m_PriceApiTimeZoneInfo;

	// Some rate awareness
	private DateTime m_NextAllowedConnectTimeUtc;
	/// <summary>
	/// Exponent for SetTransientErrorBackoff; reset to zero when any response with a success status
	/// is parsed.
	/// </summary>
	private int m_ConsecutiveTransientErrorCount;

	// Avoid doing concurrent requests
	private bool m_IsRequestInProgress;

	// Log single error for configuration validation failure
	private bool m_IsConfigurationErrorLogged;

	// Log single error for request failure
	private HttpStatusCode? m_LoggedRequestErrorStatusCode;

	/// <summary>
	/// Returns null when the configuration is invalid or no valid item exists for the target date;
	/// at most one caller at a time performs the fetch.
	/// </summary>
	public async ValueTask<IDailyMarketCacheItem> GetDailyMarketCacheItem()
	{
		if (!IsConfigurationValid())
		{
			return null;
		}

		var utcNow = GetUtcNow();

		// Example: with UTC+2, DateShiftDays 1 and 22:30 UTC on day D, the local time is 00:30 on
		// D+1, so the target date is D+2.
		var shiftedDate = TimeZoneInfo.ConvertTimeFromUtc(utcNow, m_PriceApiTimeZoneInfo).AddDays(DateShiftDays);
		var shiftedLocalDate = new DateOnly(shiftedDate.Year, shiftedDate.Month, shiftedDate.Day);

		// Do the lock dance to avoid executing the request within a lock
		lock (m_SyncRoot)
		{
			if (m_Cache.TryGetValue(shiftedLocalDate, out var cacheItem))
			{
				if (cacheItem.IsComplete)
				{
					return cacheItem;
				}

				// An incomplete item is refetched only after its own NextAllowedRequestTimeUtc;
				// until then it is returned only if it is valid.
				if (cacheItem.NextAllowedRequestTimeUtc > utcNow)
				{
					return GetValidCacheItem(shiftedLocalDate);
				}
			}

			// During a global backoff, or while another caller is fetching, no second request
			// starts and the cache answers instead.
			if (m_NextAllowedConnectTimeUtc > utcNow || m_IsRequestInProgress)
			{
				return GetValidCacheItem(shiftedLocalDate);
			}

			// Claimed inside the same lock as the checks so two callers cannot both start a
			// request; the finally below releases the claim even when the request throws.
			m_IsRequestInProgress = true;
		}

		try
		{
			return await RequestDailyMarketCacheItem(shiftedLocalDate).ConfigureAwait(false);
		}
		finally
		{
			lock (m_SyncRoot)
			{
				m_IsRequestInProgress = false;
			}
		}
	}

	/// <summary>
	/// Checks the zone, token and area code in that order; only the first failure is logged, and
	/// because the flag is never reset it is logged once per instance.
	/// </summary>
	private bool IsConfigurationValid()
	{
		string error = null;

		if (m_PriceApiTimeZoneInfo is null)
		{
			error = $"Invalid time zone: {PriceApiTimeZone}";
		}
		else if (string.IsNullOrWhiteSpace(SecurityToken))
		{
			error = "Security token is not configured.";
		}
		else if (string.IsNullOrWhiteSpace(AreaEicCode))
		{
			error = "Area EIC code is not configured.";
		}

		if (error is null)
		{
			return true;
		}

		lock (m_SyncRoot)
		{
			if (!m_IsConfigurationErrorLogged)
			{
				WattPriceDriver.Logger?.LogError("ENTSO-E: {0}", error);
				m_IsConfigurationErrorLogged = true;
			}
		}

		return false;
	}

	private async Task<IDailyMarketCacheItem> RequestDailyMarketCacheItem(DateOnly shiftedLocalDate)
	{
		// Requests the local day widened by 2 hours on each side. Example: in a UTC+1 zone, day D
		// runs from D-1 23:00 UTC, giving a start of D-1 21:00 and an end of D+1 01:00 UTC.
		var periodStart = TimeZoneInfo.ConvertTimeToUtc(shiftedLocalDate.ToDateTime(TimeOnly.MinValue), m_PriceApiTimeZoneInfo).AddHours(-2);
		var periodEnd = TimeZoneInfo.ConvertTimeToUtc(shiftedLocalDate.AddDays(1).ToDateTime(TimeOnly.MinValue), m_PriceApiTimeZoneInfo).AddHours(2);

		var requestUrl = BuildUrl(periodStart, periodEnd);

		try
		{
			WattPriceDriver.Logger?.LogDebug("ENTSO-E: Fetching prices for {0} from: {1}", shiftedLocalDate, requestUrl);

			using var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
			request.Headers.TryAddWithoutValidation(SECURITY_TOKEN_HEADER, SecurityToken);

			using var response = await m_HttpClient.SendAsync(request).ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
			{
				var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				// HandleErrorResponse only sets the backoff; the caller still receives the
				// previous valid item for this date, if any.
				HandleErrorResponse(response, body);
				return GetValidCacheItem(shiftedLocalDate);
			}

			var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			// Parsing happens inside the cache item constructor, which is given the time taken
			// after the response arrived.
			var cacheItem = new EntsoeRestDailyMarketCacheItem(GetUtcNow(), shiftedLocalDate, content, AreaEicCode, m_PriceApiTimeZoneInfo, DateShiftDays);

			lock (m_SyncRoot)
			{
				// Any success status clears the transient failure count and allows the next error
				// status to be logged again.
				m_ConsecutiveTransientErrorCount = 0;
				m_LoggedRequestErrorStatusCode = null;

				if (!cacheItem.IsValid && m_Cache.TryGetValue(shiftedLocalDate, out var existingCacheItem) && existingCacheItem.IsValid)
				{
					// If we bumped into rate limiting don't cache the invalid result but respect the
					// NextAllowedRequestTimeUtc so that we don't execute a request until the limit is lifted.
					m_NextAllowedConnectTimeUtc = cacheItem.NextAllowedRequestTimeUtc;
				}
				else
				{
					// Reached when the new item is valid, or when there is no valid older item
					// worth keeping; pruning runs only after an insert.
					m_Cache[shiftedLocalDate] = cacheItem;
					PruneCache();
				}

				return GetValidCacheItem(shiftedLocalDate);
			}
		}
		catch (HttpRequestException e)
		{
			WattPriceDriver.Logger?.LogWarning(e, "ENTSO-E: Network error reaching {0}", PriceApiBaseUrl);
			SetTransientErrorBackoff();
			return GetValidCacheItem(shiftedLocalDate);
		}
		catch (TaskCanceledException e)
		{
			WattPriceDriver.Logger?.LogWarning(e, "ENTSO-E: Request timed out.");
			SetTransientErrorBackoff();
			return GetValidCacheItem(shiftedLocalDate);
		}
		catch (Exception e)
		{
			WattPriceDriver.Logger?.LogError(e, "ENTSO-E: Unexpected error fetching prices.");
			SetTransientErrorBackoff();
			return GetValidCacheItem(shiftedLocalDate);
		}
	}

	/// <summary>
	/// Maps the status to a backoff. 400, 401 and 403 wait 30 minutes. 429 and 503 wait for
	/// Retry-After, or 10 minutes without it. Other codes of 500 and above use the exponential
	/// backoff, and remaining codes such as 404 wait 5 minutes.
	/// </summary>
	private void HandleErrorResponse(HttpResponseMessage response, string body)
	{
		var statusCode = response.StatusCode;
		switch (statusCode)
		{
			case HttpStatusCode.BadRequest: // Request parameters invalid
			case HttpStatusCode.Unauthorized:
			case HttpStatusCode.Forbidden:// Security token wrong or not yet activated (new token can take up to an hour)
				lock (m_SyncRoot)
				{
					// A repeat of the last logged status is suppressed until a success clears it;
					// alternating between two codes logs each one.
					if (m_LoggedRequestErrorStatusCode != statusCode)
					{
						WattPriceDriver.Logger?.LogError("ENTSO-E: HTTP {0} - {1} Body: {2}",
							(int)statusCode,
							statusCode is HttpStatusCode.BadRequest ? "invalid request." : "security token is invalid or not yet activated.",
							TruncateForLog(body, 500));
						m_LoggedRequestErrorStatusCode = statusCode;
					}
				}
				SetBackoff(CONFIGURATION_ERROR_BACKOFF);
				break;
			case (HttpStatusCode)429: // Too Many Requests
			case HttpStatusCode.ServiceUnavailable:
				// Example: a Retry-After of 120 seconds gives a 2 minute backoff.
				var backoff = GetRetryAfter(response) ?? RATE_LIMIT_DEFAULT_BACKOFF;
				WattPriceDriver.Logger?.LogWarning("ENTSO-E: HTTP {0}, retrying after {1}. Body: {2}", (int)statusCode, backoff, TruncateForLog(body, 500));
				SetBackoff(backoff);
				break;
			default:
				WattPriceDriver.Logger?.LogWarning("ENTSO-E: HTTP {0} from API. Body: {1}", (int)statusCode, TruncateForLog(body, 500));
				if ((int)statusCode >= 500)
				{
					SetTransientErrorBackoff();
				}
				else
				{ // The API can return NotFound if there is no data available for the requested date
					SetBackoff(CLIENT_ERROR_BACKOFF);
				}
				break;
		}
	}

	/// <summary>
	/// Returns null when the header is absent so the caller applies its default; a date already in
	/// the past is clamped to zero, allowing an immediate retry.
	/// </summary>
	private TimeSpan? GetRetryAfter(HttpResponseMessage response)
	{
		// Prefer delta-seconds over an absolute Retry-After date
		var retryAfterHeader = response.Headers.RetryAfter;
		if (retryAfterHeader?.Delta is not null)
		{
			return retryAfterHeader.Delta.Value;
		}
		else if (retryAfterHeader?.Date is not null)
		{

			var retryAfter = retryAfterHeader.Date.Value.UtcDateTime - GetUtcNow();
			return retryAfter > TimeSpan.Zero ? retryAfter : TimeSpan.Zero;
		}

		return null;
	}

	private void SetTransientErrorBackoff()
	{
		lock (m_SyncRoot)
		{
			var backoffExponent = Math.Min(m_ConsecutiveTransientErrorCount, 10);
			// The exponent is capped at 10 so the shift cannot overflow; 10 s shifted by 10 is
			// already far above the 10 minute cap.
			var backoffTicks = Math.Min(TRANSIENT_ERROR_MINIMUM_BACKOFF.Ticks << backoffExponent, TRANSIENT_ERROR_MAXIMUM_BACKOFF.Ticks);

			// Add some random jitter to avoid stampeding
			var maximumJitterTicks = (long)(backoffTicks * Random.Shared.NextDouble() * 0.5);

			// Incremented after the delay is computed, so the first failure waits the 10 s
			// minimum.
			m_ConsecutiveTransientErrorCount++;

			m_NextAllowedConnectTimeUtc = GetUtcNow() + TimeSpan.FromTicks(backoffTicks + maximumJitterTicks);
		}
	}

	private void SetBackoff(TimeSpan backoff)
	{
		lock (m_SyncRoot)
		{
			m_NextAllowedConnectTimeUtc = GetUtcNow() + backoff;
		}
	}

	private DateTime GetUtcNow() => m_TimeProvider.GetUtcNow().UtcDateTime;

	/// <summary>
	/// Failed parses stay hidden from callers: an invalid cached item reads as null.
	/// </summary>
	private IDailyMarketCacheItem GetValidCacheItem(DateOnly date)
	{
		lock (m_SyncRoot)
		{
			return m_Cache.TryGetValue(date, out var cacheItem) && cacheItem.IsValid ? cacheItem : null;
		}
	}

	/// <summary>
	/// Called with m_SyncRoot held. Example: with 32 entries, the two earliest dates are removed.
	/// </summary>
	private void PruneCache()
	{
		var excessEntries = m_Cache.Count - MAX_CACHED_ITEMS;
		if (excessEntries <= 0)
		{
			return;
		}

		var keysToRemove = new List<DateOnly>(m_Cache.Keys);
		keysToRemove.Sort();

		for (var i = 0; i < excessEntries; i++)
		{
			m_Cache.Remove(keysToRemove[i]);
		}
	}

	/// <summary>
	/// Both bounds are formatted as yyyyMMddHHmm from the UTC values passed in, and the escaped
	/// area code fills both in_Domain and out_Domain.
	/// </summary>
	private string BuildUrl(DateTime utcStart, DateTime utcEnd)
	{
		string periodStart = utcStart.ToString("yyyyMMddHHmm");
		string periodEnd = utcEnd.ToString("yyyyMMddHHmm");

		var baseUrl = PriceApiBaseUrl.TrimEnd('/');
		return $"{baseUrl}?documentType=A44" +
			 $"&in_Domain={Uri.EscapeDataString(AreaEicCode)}&out_Domain={Uri.EscapeDataString(AreaEicCode)}&periodStart={periodStart}&periodEnd={periodEnd}&contract_MarketAgreement.type=A01" +
			 $"&curveType=A01";
	}

	/// <summary>
	/// Keeps the first 500 characters plus an ellipsis; a null body is logged as null.
	/// </summary>
	private static string TruncateForLog(string text, int maximumLength = 500)
		=> text?.Length > maximumLength ? text[..maximumLength] + "…" : text;

	private static HttpMessageHandler CreateHttpMessageHandler() => new HttpClientHandler
	{
		AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
	};

	private static HttpClient CreateHttpClient(HttpMessageHandler httpMessageHandler) => new(httpMessageHandler)
	{
		Timeout = TimeSpan.FromSeconds(30),
	};
}
