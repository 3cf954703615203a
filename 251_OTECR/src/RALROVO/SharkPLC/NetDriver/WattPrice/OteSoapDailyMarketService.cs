/*
 * Fetches OTE market price data for the current Prague date, shifted by a configured number of
 * days, from a SOAP service and caches it per date. GetDailyMarketCacheItem computes the shifted
 * date. It returns a cached item when that item is complete or not yet due for refresh. Otherwise
 * it lets one caller at a time run RequestDailyMarketCacheItem, which calls the fetch delegate
 * (the SOAP client by default), stores the result and prunes old dates. Failures set a shared
 * earliest-next-connect time, fixed per error kind or exponential with jitter for transient
 * faults. All cache, backoff and flag state is guarded by m_SyncRoot, while the network call
 * itself runs outside the lock.
 */
using RALROVO.Core.Time;
using Microsoft.Extensions.Logging;
using OTE_CR;
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;

namespace RALROVO.SharkPLC.NetDriver.WattPrice
{
    public class OteSoapDailyMarketService : IDailyMarketService
    {
        /// <summary>
        /// Transient failures start at the minimum delay and double with each consecutive failure
        /// up to the maximum; see SetTransientErrorBackoff.
        /// </summary>
        private static readonly TimeSpan TRANSIENT_ERROR_MINIMUM_BACKOFF = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan TRANSIENT_ERROR_MAXIMUM_BACKOFF = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan SERVER_BUSY_BACKOFF = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan CLIENT_ERROR_BACKOFF = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan REQUEST_ERROR_BACKOFF = TimeSpan.FromMinutes(30);
        private const int MAX_CACHED_ITEMS = 30; // keep roughly one month of dates.
        private const string OTE_TIME_ZONE_ID = "Europe/Prague"; // IANA/Olson.
        /// <summary>
        /// Guards the cache, the backoff state and the flags; C# locks are reentrant, so
        /// GetValidCacheItem can be called while the lock is already held.
        /// </summary>
        private readonly object m_SyncRoot = new();
        /// <summary>
        /// Keyed by the shifted Prague date; PruneCache drops the earliest dates once the count
        /// exceeds MAX_CACHED_ITEMS.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<DateOnly, OteSoapDailyMarketCacheItem> m_Cache = new();
        /// <summary>
        /// Null when the Prague zone could not be resolved, which makes IsConfigurationValid fail
        /// on every call.
        /// </summary>
        private readonly TimeZoneInfo m_PriceApiTimeZoneInfo;
        /// <summary>
        /// Defaults to FetchResponseItemsFromSoapService; the internal constructor can replace it
        /// so that no network call is made.
        /// </summary>
        private readonly Func<DateTime, Task<GetDamPricePeriodEResponseItem[]>> m_FetchResponseItems;
        private readonly TimeProvider m_TimeProvider;
        /// <summary>
        /// Gate shared by all dates: no fetch starts before this instant. Its default value,
        /// DateTime.MinValue, lets the first call through.
        /// </summary>
        private DateTime m_NextAllowedConnectTimeUtc;
        /// <summary>
        /// Drives the exponent in SetTransientErrorBackoff and is reset to zero by any fetch that
        /// returns without throwing.
        /// </summary>
        private int m_ConsecutiveTransientErrorCount;
        /// <summary>
        /// Set and cleared under the lock so at most one fetch runs at a time; other callers get
        /// the cached item meanwhile.
        /// </summary>
        private bool m_IsRequestInProgress;
        /// <summary>
        /// Never reset, so a configuration error is logged only once per instance.
        /// </summary>
        private bool m_IsConfigurationErrorLogged;
        /// <summary>
        /// Suppresses repeated fault logs until a fetch that returns without throwing clears it.
        /// </summary>
        private bool m_IsRequestErrorLogged;

        public string PriceApiUriTemplate { get; private set; }

        public string PriceApiTimeZone { get; private set; }

        public int DateShiftDays { get; private set; }

        /// <summary>
        /// Uses the real SOAP fetch and the system clock.
        /// </summary>
        public OteSoapDailyMarketService(string priceApiUriTemplate, string priceApiTimeZone, int dateShiftDays)
            : this(priceApiUriTemplate, priceApiTimeZone, dateShiftDays, fetchResponseItems: null, TimeProvider.System)
        { }

        internal OteSoapDailyMarketService(string priceApiUriTemplate,
            string priceApiTimeZone,
            int dateShiftDays,
            Func<DateTime, Task<GetDamPricePeriodEResponseItem[]>> fetchResponseItems,
            TimeProvider timeProvider)
        {
            this.PriceApiUriTemplate = priceApiUriTemplate;
            this.PriceApiTimeZone = priceApiTimeZone;
            this.DateShiftDays = dateShiftDays;
            m_FetchResponseItems = fetchResponseItems ?? this.FetchResponseItemsFromSoapService;
            m_TimeProvider = timeProvider;

            // The setting is only compared, trimmed and case-insensitively, with the Prague ID. An
            // empty value or a match stays silent, and any other value only produces a warning.
            if (!string.IsNullOrWhiteSpace(this.PriceApiTimeZone) && !string.Equals(this.PriceApiTimeZone.Trim(), OTE_TIME_ZONE_ID, StringComparison.OrdinalIgnoreCase))
            {
                WattPriceDriver.Logger?.LogWarning("OTE: configured time zone {0} is ignored, OTE always uses {1}.", this.PriceApiTimeZone, OTE_TIME_ZONE_ID);
            }

            // Any exception from the lookup leaves the zone null instead of failing construction;
            // IsConfigurationValid reports the error later.
            try
            {
                // OTE serves Prague time, independently of the application time zone setting.
                m_PriceApiTimeZoneInfo = TimeZoneHub.FindZone(OTE_TIME_ZONE_ID);
            }
            catch
            {
                m_PriceApiTimeZoneInfo = null; // disable daily prices when configuration is invalid
            }
        }

        /// <summary>
        /// Returns null when the configuration is invalid or when no valid item exists for the
        /// date; a complete cached item is returned without checking IsValid.
        /// </summary>
        public async ValueTask<IDailyMarketCacheItem> GetDailyMarketCacheItem()
        {
            if (!this.IsConfigurationValid())
            {
                return null; // disable, because the configuration is invalid
            }

            DateTime utcNow = this.GetUtcNow();
            DateTime localTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, m_PriceApiTimeZoneInfo);

            // The shift is applied to Prague local time, so the date changes at Prague midnight,
            // not UTC midnight. For example, with a shift of 1, Prague 23:30 maps to the next
            // calendar date.
            DateTime shiftedLocalTime = localTime.AddDays(this.DateShiftDays); // location date with a shift
            DateOnly shiftedLocalDate = new(shiftedLocalTime.Year, shiftedLocalTime.Month, shiftedLocalTime.Day);

            lock (m_SyncRoot)
            {
                // The checks run in this order: a complete cached day is final, an incomplete one
                // waits for its own NextAllowedRequestTimeUtc, and only then do the global gate
                // and the in-progress flag apply.
                if (m_Cache.TryGetValue(shiftedLocalDate, out OteSoapDailyMarketCacheItem cachedItem))
                {
                    if (cachedItem.IsComplete)
                    {
                        return cachedItem; // don't refresh, it's a complete day
                    }

                    if (cachedItem.NextAllowedRequestTimeUtc > utcNow)
                    {
                        return this.GetValidCacheItem(shiftedLocalDate); // don't refresh, too early
                    }
                }

                if (m_NextAllowedConnectTimeUtc > utcNow || m_IsRequestInProgress)
                {
                    return this.GetValidCacheItem(shiftedLocalDate); // don't start a new request now
                }

                // The flag is claimed inside the lock, so a caller arriving during the await sees
                // it and returns the cached item instead of starting a duplicate fetch.
                m_IsRequestInProgress = true;
            }

            try
            {
                // requestDate is midnight of the shifted Prague date.
                return await this.RequestDailyMarketCacheItem(shiftedLocalDate, shiftedLocalTime.Date).ConfigureAwait(false);
            }
            finally
            {
                // Clearing the flag in finally keeps a failed request from blocking every later
                // fetch.
                lock (m_SyncRoot)
                {
                    m_IsRequestInProgress = false;
                }
            }
        }

        private bool IsConfigurationValid()
        {
            string validationError = null;
            if (m_PriceApiTimeZoneInfo == null)
            {
                validationError = string.Format("Time zone {0} not found.", OTE_TIME_ZONE_ID);
            }
            else if (!Uri.TryCreate(this.PriceApiUriTemplate, UriKind.Absolute, out Uri priceApiUri) ||
                (priceApiUri.Scheme != Uri.UriSchemeHttps && priceApiUri.Scheme != Uri.UriSchemeHttp))
            {
                validationError = string.Format("Invalid OTE service URL: {0}", this.PriceApiUriTemplate);
            }

            if (validationError == null)
            {
                return true;
            }

            lock (m_SyncRoot)
            {
                if (!m_IsConfigurationErrorLogged)
                {
                    WattPriceDriver.Logger?.LogError("OTE: {0}", validationError);
                    m_IsConfigurationErrorLogged = true;
                }
            }

            return false;
        }

        /// <summary>
        /// Errors never change the cache; every path returns the currently valid item for the date,
        /// or null.
        /// </summary>
        private async Task<IDailyMarketCacheItem> RequestDailyMarketCacheItem(DateOnly shiftedLocalDate, DateTime requestDate)
        {
            try
            {
                GetDamPricePeriodEResponseItem[] responseItems =
                    await m_FetchResponseItems(requestDate).ConfigureAwait(false);

                OteSoapDailyMarketCacheItem fetchedCacheItem = new(
                    this.GetUtcNow(),
                    responseItems,
                    m_PriceApiTimeZoneInfo,
                    this.DateShiftDays);

                lock (m_SyncRoot)
                {
                    // Any call that returns without throwing resets the backoff, even when the
                    // fetched item is not valid.
                    m_ConsecutiveTransientErrorCount = 0;
                    m_IsRequestErrorLogged = false;
                    // An invalid fetch never overwrites a valid entry. Instead, its
                    // NextAllowedRequestTimeUtc becomes the global connect gate, so the next retry
                    // waits for it.
                    if (fetchedCacheItem.IsValid || !m_Cache.TryGetValue(shiftedLocalDate, out OteSoapDailyMarketCacheItem existingCacheItem) || !existingCacheItem.IsValid)
                    {
                        m_Cache[shiftedLocalDate] = fetchedCacheItem;
                        // Insertion is the only place the cache grows, so pruning is needed only
                        // here.
                        this.PruneCache();
                    }
                    else
                    {
                        m_NextAllowedConnectTimeUtc = fetchedCacheItem.NextAllowedRequestTimeUtc;
                    }

                    return this.GetValidCacheItem(shiftedLocalDate);
                }
            }
            catch (FaultException exception)
            {
                lock (m_SyncRoot)
                {
                    if (!m_IsRequestErrorLogged)
                    {
                        WattPriceDriver.Logger?.LogError(exception, "OTE service rejected the request: {0}", this.PriceApiUriTemplate);
                        m_IsRequestErrorLogged = true;
                    }
                }

                this.SetBackoff(REQUEST_ERROR_BACKOFF);
            }
            catch (ServerTooBusyException exception)
            {
                WattPriceDriver.Logger?.LogWarning(exception, "OTE service is busy: {0}", this.PriceApiUriTemplate);
                this.SetBackoff(SERVER_BUSY_BACKOFF);
            }
            catch (ProtocolException exception)
            {
                WattPriceDriver.Logger?.LogWarning(exception, "Unexpected response from OTE service: {0}", this.PriceApiUriTemplate);
                this.SetBackoff(CLIENT_ERROR_BACKOFF);
            }
            catch (EndpointNotFoundException exception)
            {
                WattPriceDriver.Logger?.LogWarning(exception, "OTE endpoint not found: {0}", this.PriceApiUriTemplate);
                this.SetTransientErrorBackoff();
            }
            catch (TimeoutException exception)
            {
                WattPriceDriver.Logger?.LogWarning(exception, "Timeout calling OTE service: {0}", this.PriceApiUriTemplate);
                this.SetTransientErrorBackoff();
            }
            catch (CommunicationException exception)
            {
                WattPriceDriver.Logger?.LogWarning(exception, "Communication error calling OTE service: {0}", this.PriceApiUriTemplate);
                this.SetTransientErrorBackoff();
            }
            catch (XmlException exception)
            {
                WattPriceDriver.Logger?.LogError(exception, "Failed to parse SOAP response from OTE");
                this.SetBackoff(CLIENT_ERROR_BACKOFF);
            }
            catch (Exception exception)
            {
                WattPriceDriver.Logger?.LogError(exception, "Unexpected error while fetching daily market data");
                this.SetTransientErrorBackoff();
            }

            return this.GetValidCacheItem(shiftedLocalDate);
        }

        /// <summary>
        /// Builds a new client for each call, requests the data for one date and always releases
        /// the channel, whatever the outcome.
        /// </summary>
        private async Task<GetDamPricePeriodEResponseItem[]> FetchResponseItemsFromSoapService(DateTime requestDate)
        {
            PublicDataServiceSoapClient client = null;
            try
            {
                Uri priceApiUri = new(this.PriceApiUriTemplate);
                // The binding must match the URL scheme, because WCF rejects an https address on a
                // plain HTTP binding and the reverse.
                Binding binding = priceApiUri.Scheme == Uri.UriSchemeHttps
                    ? new BasicHttpsBinding()
                    : new BasicHttpBinding();
                EndpointAddress endpoint = new(priceApiUri);

                client = new PublicDataServiceSoapClient(binding, endpoint);
                GetDamPricePeriodEResponse response =
                    await client.GetDamPricePeriodEAsync(requestDate, requestDate, "PT15M", 1, 100).ConfigureAwait(false);
                // A null response yields null, which is passed on to the cache item constructor.
                return response?.Result;
            }
            finally
            {
                if (client != null)
                {
                    try
                    {
                        // A faulted channel cannot be closed gracefully, so it is aborted, and
                        // Abort is also the fallback when Close throws. All cleanup exceptions are
                        // swallowed so they never replace the fetch's own result or exception.
                        if (client.State == CommunicationState.Faulted)
                        {
                            client.Abort();
                        }
                        else
                        {
                            try
                            {
                                client.Close();
                            }
                            catch
                            {
                                try
                                {
                                    client.Abort();
                                }
                                catch
                                { }
                            }
                        }
                    }
                    catch
                    { }
                }
            }
        }

        private void SetTransientErrorBackoff()
        {
            lock (m_SyncRoot)
            {
                // The exponent is capped at 10 so the shift cannot overflow. The base delay is 10
                // s after the first failure, then 20, 40, 80, 160, 320 s, and from the seventh
                // failure on it is capped at 600 s.
                int exponent = Math.Min(m_ConsecutiveTransientErrorCount, 10);
                long baseBackoffTicks = Math.Min(TRANSIENT_ERROR_MINIMUM_BACKOFF.Ticks << exponent, TRANSIENT_ERROR_MAXIMUM_BACKOFF.Ticks);
                // Adds 0 to 50 percent of the base, so a 40 s base gives a delay between 40 s and
                // 60 s.
                long retryJitterTicks = (long)(baseBackoffTicks * Random.Shared.NextDouble() * 0.5);

                // Incremented only after the delay is computed, so the first failure uses the 10 s
                // minimum.
                m_ConsecutiveTransientErrorCount++;
                m_NextAllowedConnectTimeUtc = this.GetUtcNow() + TimeSpan.FromTicks(baseBackoffTicks + retryJitterTicks);
            }
        }

        private void SetBackoff(TimeSpan backoff)
        {
            lock (m_SyncRoot)
            {
                // Replaces any earlier gate, including a longer transient one.
                m_NextAllowedConnectTimeUtc = this.GetUtcNow() + backoff;
            }
        }

        private DateTime GetUtcNow()
        {
            // All time reads go through the injected provider, so the internal constructor can
            // supply a controlled clock.
            return m_TimeProvider.GetUtcNow().UtcDateTime;
        }

        /// <summary>
        /// Returns null both for a missing date and for a cached item whose IsValid is false.
        /// </summary>
        private IDailyMarketCacheItem GetValidCacheItem(DateOnly date)
        {
            lock (m_SyncRoot)
            {
                return m_Cache.TryGetValue(date, out OteSoapDailyMarketCacheItem cacheItem) &&
                    cacheItem.IsValid
                    ? cacheItem
                    : null;
            }
        }

        /// <summary>
        /// The caller must hold m_SyncRoot. For example, with 32 entries the two earliest dates are
        /// removed, whatever their validity.
        /// </summary>
        private void PruneCache()
        {
            int exceedingItemCount = m_Cache.Count - MAX_CACHED_ITEMS;
            if (exceedingItemCount <= 0)
            {
                return;
            }

            // DateOnly sorts chronologically, so the first keys after sorting are the oldest
            // dates.
            DateOnly[] Keys = [.. m_Cache.Keys];
            Array.Sort(Keys);
            for (int i = 0; i < exceedingItemCount; i++)
            {
                m_Cache.Remove(Keys[i]);
            }
        }
    }
}
