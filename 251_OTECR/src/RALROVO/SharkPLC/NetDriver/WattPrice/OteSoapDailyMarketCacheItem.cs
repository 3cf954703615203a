/*
 * Turns one day's quarter-hour price items from a SOAP response into lookup values under
 * case-insensitive names. The constructor checks the items: a single date, a count that matches
 * that local day's quarter hours, unique in-range indexes, and prices present only as a leading
 * run. It then fills m_ComputedValues, or logs a warning and leaves IsValid false. A leading run
 * yields per-quarter-hour prices and IsValid, and only a full day adds minimum, maximum and
 * average and sets IsComplete. TryGetValue serves the stored values, except "pricecurrent", which
 * is looked up at call time from the current UTC time.
 */
using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.WattPrice;

public class OteSoapDailyMarketCacheItem : IDailyMarketCacheItem
{
	/// <summary>
	/// An item whose EmergencyState equals this value counts as having no price.
	/// </summary>
	private const decimal EMERGENCY_STATE = decimal.One;
	private static readonly TimeSpan QUARTER_HOUR = TimeSpan.FromMinutes(15);

	/// <summary>
	/// NextAllowedRequestTimeUtc lands 300 s plus a random 0 to 299 s after TimeStampUtc, that is,
	/// 5 to just under 10 minutes later.
	/// </summary>
	private const int UPDATE_INTERVAL_FAKE_RANDOM_BASE_SECONDS = 300;
	private const int UPDATE_INTERVAL_FAKE_RANDOM_SECONDS = 300;

	public DateTime TimeStampUtc { get; private set; }
	public TimeZoneInfo PriceApiTimeZoneInfo { get; private set; }
	public int DateShiftDays { get; private set; }
	/// <summary>
	/// Prices are stored as double and the counts as int, so TryGetValue&lt;T&gt; succeeds only
	/// when T fits the stored boxed type.
	/// </summary>
	private Dictionary<string, object> m_ComputedValues = new(StringComparer.InvariantCultureIgnoreCase);
	public bool IsValid { get; private set; }
	public bool IsComplete { get; private set; }

	private DateTime m_DayStartUtc;
	private DateTime m_DayEndUtc;

	public DateTime NextAllowedRequestTimeUtc { get; }

	public OteSoapDailyMarketCacheItem(DateTime timeStampUtc, IEnumerable<OTE_CR.GetDamPricePeriodEResponseItem> damPricePeriodEResponseItems, TimeZoneInfo priceApiTimeZoneInfo, int dateShiftDays)
	{
		TimeStampUtc = timeStampUtc;
		PriceApiTimeZoneInfo = priceApiTimeZoneInfo;
		DateShiftDays = dateShiftDays;
		IsValid = false;
		NextAllowedRequestTimeUtc = TimeStampUtc.AddSeconds(UPDATE_INTERVAL_FAKE_RANDOM_BASE_SECONDS + Random.Shared.Next(0, UPDATE_INTERVAL_FAKE_RANDOM_SECONDS));
		PrecomputeValues(damPricePeriodEResponseItems);
	}

	/// <summary>
	/// A wrong type, an unknown name or an unavailable current price all return false with the
	/// default value.
	/// </summary>
	public bool TryGetValue<T>(string variableIdentifier, out T value)
	{
		if (string.Equals(variableIdentifier, "pricecurrent", StringComparison.InvariantCultureIgnoreCase))
		{
			if (TryGetPriceCurrentValue(out var valueObject) && valueObject is T tValue)
			{
				value = tValue;
				return true;
			}
		}
		else if (m_ComputedValues.TryGetValue(variableIdentifier, out var computedValue))
		{
			if (computedValue is T tValue)
			{
				value = tValue;
				return true;
			}
		}

		value = default;
		return false;
	}

	private bool TryGetPriceCurrentValue(out object value)
	{
		// For a shifted (future) day there is no current quarter hour, so no value is
		// reported.
		if (DateShiftDays != 0)
		{
			value = null;
			return false;
		}

		// Uses the live clock rather than TimeStampUtc. Example: 20 minutes after the day start,
		// the offset divided by 15 minutes is 1, so index 2 reads priceinqh_002; outside the day,
		// or past the available quarter hours, nothing is returned.
		var utcNow = DateTime.UtcNow;
		if (utcNow >= m_DayStartUtc && utcNow < m_DayEndUtc)
		{
			var offsetTicks = (utcNow - m_DayStartUtc).Ticks;
			var quarterHourIndex = (int)(offsetTicks / QUARTER_HOUR.Ticks) + 1;

			if (m_ComputedValues.TryGetValue($"priceinqh_{quarterHourIndex:000}", out value))
			{
				return true;
			}
		}

		value = null;
		return false;
	}

	private void PrecomputeValues(IEnumerable<OTE_CR.GetDamPricePeriodEResponseItem> damPricePeriodEResponseItems)
	{
		if (damPricePeriodEResponseItems is null)
		{
			WattPriceDriver.Logger?.LogWarning("GetDamPricePeriodEResponseItems is null.");
			return;
		}

		var responseItemsArray = damPricePeriodEResponseItems.ToArray();
		if (responseItemsArray.Length == 0)
		{
			WattPriceDriver.Logger?.LogWarning("GetDamPricePeriodEResponseItems is empty.");
			return;
		}

		var date = responseItemsArray[0].Date.Date;
		if (responseItemsArray.Any(responseItem => responseItem.Date.Date != date))
		{
			WattPriceDriver.Logger?.LogWarning("GetDamPricePeriodEResponseItems contain more than one date.");
			return;
		}

		// Unspecified kind makes ConvertTimeToUtc read the date as midnight in
		// PriceApiTimeZoneInfo.
		m_DayStartUtc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), PriceApiTimeZoneInfo);
		m_DayEndUtc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date.AddDays(1), DateTimeKind.Unspecified), PriceApiTimeZoneInfo);
		// Normally 96; a daylight-saving change makes the local day 92 or 100 quarter hours long.
		var quarterHoursInDay = (int)((m_DayEndUtc - m_DayStartUtc).Ticks / QUARTER_HOUR.Ticks);

		if (responseItemsArray.Length != quarterHoursInDay)
		{
			WattPriceDriver.Logger?.LogWarning("Unexpected number of items in GetDamPricePeriodEResponseItems: {0}. Expected {1} items for {2:yyyy-MM-dd}.", responseItemsArray.Length, quarterHoursInDay, date);
			return;
		}

		// Extract periodPrice, nulls are those quarter hours that we don't currently have and instead have emergency prices
		var periodPrices = new decimal?[quarterHoursInDay];
		var periodPricesSeen = new bool[quarterHoursInDay];
		foreach (var responseItem in responseItemsArray)
		{
			// PeriodIndex is 1-based, so valid values run from 1 to quarterHoursInDay, and each
			// may appear only once.
			if (responseItem.PeriodIndex < 1 || responseItem.PeriodIndex > quarterHoursInDay || periodPricesSeen[responseItem.PeriodIndex - 1])
			{
				WattPriceDriver.Logger?.LogWarning("Unexpected or duplicate PeriodIndex {0} in GetDamPricePeriodEResponseItems.", responseItem.PeriodIndex);
				return;
			}
			periodPricesSeen[responseItem.PeriodIndex - 1] = true;

			// A missing price, or an emergency price, leaves that slot null.
			bool isEmergencyPrice = responseItem.EmergencyStateSpecified && responseItem.EmergencyState == EMERGENCY_STATE;

			if (responseItem.PriceSpecified && !isEmergencyPrice)
			{
				periodPrices[responseItem.PeriodIndex - 1] = responseItem.Price;
			}
		}

		// Find the number of consecutive non-empty quarter hours starting from the beginning of the day
		var quarterHoursAvailable = 0;
		// Counts the unbroken run of prices from the first quarter hour.
		while (quarterHoursAvailable < quarterHoursInDay && periodPrices[quarterHoursAvailable] is not null)
		{
			quarterHoursAvailable++;
		}

		// Make sure that if some quarter hours are missing it's because the data is from the future, not because some
		// quarter hours are absent in the middle of the day
		if (periodPrices.Skip(quarterHoursAvailable).Any(periodPrice => periodPrice is not null))
		{
			WattPriceDriver.Logger?.LogWarning("OTE prices for {0:yyyy-MM-dd} are missing (emergency state) before the end of the day.", date);
			return;
		}
		else if (quarterHoursAvailable == 0)
		{ // Unclear if this should ever happen
			WattPriceDriver.Logger?.LogWarning("OTE prices for {0:yyyy-MM-dd} are not available (emergency state).", date);
			return;
		}

		// Starting from the extreme decimal values lets the first price replace both the minimum
		// and the maximum.
		const decimal DECIMAL_MAXIMUM = 79_228_162_514_264_337_593_543_950_335m;
		const decimal DECIMAL_MINIMUM = -79_228_162_514_264_337_593_543_950_335m;
		var priceMinimum = DECIMAL_MAXIMUM;
		var priceMaximum = DECIMAL_MINIMUM;
		var priceSum = 0m;

		for (var index = 1; index <= quarterHoursAvailable; index++)
		{
			// Cannot be null, because the loop stays within the leading run counted above.
			var periodPrice = periodPrices[index - 1]!.Value;
			priceMinimum = Math.Min(priceMinimum, periodPrice);
			priceMaximum = Math.Max(priceMaximum, periodPrice);
			priceSum += periodPrice;

			// Keys are zero-padded to three digits; index 7 becomes priceinqh_007.
			m_ComputedValues[$"priceinqh_{index:000}"] = (double)periodPrice;
		}

		m_ComputedValues["quarterhoursinday"] = quarterHoursInDay;
		m_ComputedValues["quarterhoursavailable"] = quarterHoursAvailable;

		// A partial day is already valid for per-quarter-hour lookups, but not complete.
		IsValid = true;

		if (quarterHoursAvailable < quarterHoursInDay)
		{ // Don't have all quarter hours until later in the day, so can't compute daily values
			WattPriceDriver.Logger?.LogInformation("OTE prices for {0:yyyy-MM-dd} are partial: {1} of {2} quarter-hours.", date, quarterHoursAvailable, quarterHoursInDay);
			return;
		}

		m_ComputedValues["priceminimum"] = (double)priceMinimum;
		m_ComputedValues["pricemaximum"] = (double)priceMaximum;
		// Reached only with every quarter hour priced, so the sum divided by quarterHoursInDay is
		// the full-day mean.
		m_ComputedValues["priceaverage"] = (double)(priceSum / quarterHoursInDay);

		IsComplete = true;
	}
}
