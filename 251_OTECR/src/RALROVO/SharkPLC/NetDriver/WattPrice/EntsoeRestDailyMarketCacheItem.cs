/*
 * Turns one ENTSO-E XML price response for a single local date into a lookup of quarter-hour
 * prices and daily aggregates. The constructor fixes the UTC bounds of the date in the price API's
 * time zone, then parses the document: it selects the day-ahead, first-classification time series,
 * checks their domain, currency, unit and curve type, and spreads each period's points over
 * 15-minute UTC slots. Precompute then keeps only the run of slots that starts at local midnight
 * and has no gap, and stores the results under case-insensitive keys. Any rejected element stops
 * the parse and leaves the item invalid and empty. TryGetValue serves the stored values and works
 * out "pricecurrent" from the clock on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.WattPrice
{
    public class EntsoeRestDailyMarketCacheItem : IDailyMarketCacheItem
    {
        /// <summary>
        /// Smallest slot unit: resolutions must be whole multiples of it, and day lengths and slot
        /// keys are counted in it.
        /// </summary>
        private static readonly TimeSpan QUARTER_HOUR = TimeSpan.FromMinutes(15d);

        private const string PUBLICATION_DOCUMENT_NAME = "Publication_MarketDocument";
        /// <summary>
        /// Only the prefix is compared, so any publication namespace that begins with it is
        /// accepted.
        /// </summary>
        private const string PUBLICATION_DOCUMENT_NAMESPACE_PREFIX = "urn:iec62325.351:tc57wg16:451-3:publicationdocument:";
        private const string ACKNOWLEDGEMENT_DOCUMENT_NAME = "Acknowledgement_MarketDocument";

        /// <summary>
        /// The contract type and the fixed-size curve type share the code "A01", but they are
        /// compared against different elements.
        /// </summary>
        private const string DAY_AHEAD_CONTRACT_TYPE = "A01";
        private const string SEQUENTIAL_FIXED_SIZE_BLOCKS_CURVE_TYPE = "A01";
        private const string VARIABLE_SIZED_BLOCKS_CURVE_TYPE = "A03";

        private const int FIRST_CLASSIFICATION_SEQUENCE = 1;

        /// <summary>
        /// The base delay and the random spread together give 300 to 599 seconds between requests.
        /// </summary>
        private const int RETRY_DELAY_SECONDS = 300;
        private const int RETRY_DELAY_RANDOMISATION_SECONDS = 300;

        /// <summary>
        /// Both formats require the literal Z suffix, so offsets other than UTC fail to parse.
        /// </summary>
        private readonly static string[] XML_TIME_FORMATS = ["yyyy-MM-dd'T'HH:mm'Z'", "yyyy-MM-dd'T'HH:mm:ss'Z'"];

        /// <summary>
        /// Start of the half-open UTC range [m_DayStartUtc, m_DayEndUtc) covering the local date;
        /// across a daylight-saving change the range is 23 or 25 hours long.
        /// </summary>
        private readonly DateTime m_DayStartUtc;
        private readonly DateTime m_DayEndUtc;

        private readonly string m_AreaEicCode;

        public DateTime TimeStampUtc { get; private set; }
        public DateOnly LocalDate { get; private set; }
        public TimeZoneInfo PriceApiTimeZoneInfo { get; private set; }
        public int DateShiftDays { get; private set; }

        public bool IsValid { get; private set; }

        /// <summary>
        /// True only if all quarter-hours of the local date are available.
        /// </summary>
        public bool IsComplete { get; private set; }

        /// <summary>
        /// Earliest time of the next query: 5 minutes plus up to 5 minutes of random jitter after <see cref="TimeStampUtc"/>.
        /// </summary>
        public DateTime NextAllowedRequestTimeUtc { get; }

        /// <summary>
        /// Holds quarter-hour prices and aggregates as double and the two counts as int; keys match
        /// regardless of case.
        /// </summary>
        private readonly Dictionary<string, object> m_ComputedValues = new(StringComparer.InvariantCultureIgnoreCase);

        public EntsoeRestDailyMarketCacheItem(DateTime timeStampUtc, DateOnly date, string xmlResponse, string areaEicCode, TimeZoneInfo priceApiTimeZoneInfo, int dateShiftDays)
        {
            TimeStampUtc = timeStampUtc;
            LocalDate = date;
            PriceApiTimeZoneInfo = priceApiTimeZoneInfo;
            DateShiftDays = dateShiftDays;
            m_AreaEicCode = areaEicCode;

            IsValid = false;

            // Random.Shared.Next(0, 300) returns 0 to 299, so the delay lies between 300 and 599
            // seconds after TimeStampUtc.
            NextAllowedRequestTimeUtc = TimeStampUtc.AddSeconds(RETRY_DELAY_SECONDS + Random.Shared.Next(0, RETRY_DELAY_RANDOMISATION_SECONDS));

            // Local midnight is converted with the API time zone; for example, midnight in a UTC+1
            // zone becomes 23:00 UTC of the previous day.
            m_DayStartUtc = TimeZoneInfo.ConvertTimeToUtc(date.ToDateTime(TimeOnly.MinValue), priceApiTimeZoneInfo);
            m_DayEndUtc = TimeZoneInfo.ConvertTimeToUtc(date.AddDays(1).ToDateTime(TimeOnly.MinValue), priceApiTimeZoneInfo);

            // Parsing runs once here; all later state is fixed, and any failure leaves IsValid
            // false with no computed values.
            ParseAndPrecompute(xmlResponse);
        }

        public bool TryGetValue<T>(string variableIdentifier, out T value)
        {
            // "pricecurrent" is never stored; it is looked up from the current clock on each call.
            if (string.Equals(variableIdentifier, "pricecurrent", StringComparison.InvariantCultureIgnoreCase))
            {
                // The type test needs the stored runtime type, so asking for a stored double as
                // int returns false.
                if (TryGetPriceCurrentValue(out var objectValue)
                    && objectValue is T)
                {
                    value = (T)objectValue;
                    return true;
                }
            }
            else if (m_ComputedValues.TryGetValue(variableIdentifier, out var computedValue)
                && computedValue is T)
            {
                value = (T)computedValue;
                return true;
            }

            // Unknown keys, a type mismatch, or no current price all end here with default and
            // false.
            value = default;
            return false;
        }

        /// <summary>
        /// Resolves <c>pricecurrent</c> to the price of the quarter-hour containing the current time. Only resolved
        /// for today (<see cref="DateShiftDays"/> 0); for shifted days no value is returned.
        /// </summary>
        private bool TryGetPriceCurrentValue(out object value)
        {
            // Shifted days have no current quarter-hour, so no value is reported.
            if (DateShiftDays != 0)
            {
                value = null;
                return false;
            }

            // Outside the date's UTC range there is no current quarter-hour, so false is returned.
            var currentTimeUtc = DateTime.UtcNow;
            if (currentTimeUtc >= m_DayStartUtc
                && currentTimeUtc < m_DayEndUtc)
            {
                // Quarter-hours are numbered from 1; for example, 40 minutes after day start gives
                // 40/15 = 2, plus 1 = 3, so key "priceinqh_003".
                var quarterHour = (int)((currentTimeUtc - m_DayStartUtc).Ticks / QUARTER_HOUR.Ticks) + 1;
                if (m_ComputedValues.TryGetValue(QuarterHourIdentifier(quarterHour), out value))
                {
                    return true;
                }
            }

            value = null;
            return false;
        }

        private void ParseAndPrecompute(string xmlResponse)
        {
            // An empty response leaves the item invalid, and no values are stored.
            if (string.IsNullOrWhiteSpace(xmlResponse))
            {
                WattPriceDriver.Logger?.LogWarning("ENTSO-E response XML is null or empty.");
                return;
            }

            XDocument document;
            try
            {
                document = XDocument.Parse(xmlResponse);
            }
            catch (XmlException exception)
            {
                WattPriceDriver.Logger?.LogError(exception, "Failed to parse ENTSO-E XML response.");
                return;
            }

            var rootElement = document.Root;

            // An acknowledgement root carries no prices; its Reason/text is logged and the item
            // stays invalid.
            if (rootElement.Name.LocalName == ACKNOWLEDGEMENT_DOCUMENT_NAME)
            {
                // No data for the requested day-ahead period, e.g. next day requests or before the next day prices are published.
                WattPriceDriver.Logger?.LogInformation(
                    "ENTSO-E returned no prices for local date {0}: {1}",
                    LocalDate,
                    (string)rootElement.Element(rootElement.Name.Namespace + "Reason")?.Element(rootElement.Name.Namespace + "text"));
                return;
            }

            // The root must be a publication document in a namespace starting with the expected
            // prefix; the child elements are then read in that same namespace.
            if (rootElement.Name.LocalName != PUBLICATION_DOCUMENT_NAME
                || !rootElement.Name.NamespaceName.StartsWith(PUBLICATION_DOCUMENT_NAMESPACE_PREFIX, StringComparison.Ordinal))
            {
                WattPriceDriver.Logger?.LogWarning("Unexpected ENTSO-E response root element {0}.", rootElement.Name);
                return;
            }

            var documentNamespace = rootElement.Name.Namespace;

            // Keyed by the UTC start of each quarter-hour; the resolution is kept so a finer
            // series can replace a coarser one for the same slot.
            var slotPrices = new Dictionary<DateTime, (double Price, TimeSpan Resolution)>();

            foreach (var timeSeries in rootElement.Elements(documentNamespace + "TimeSeries"))
            {
                // An unparseable classification sequence rejects the whole response, not just this
                // series.
                if (!TrySelectTimeSeries(timeSeries, documentNamespace, out var isSelected))
                {
                    return;
                }

                // A selected series that fails validation aborts the parse before Precompute, so
                // no partial values are kept.
                if (isSelected && !TryParseTimeSeries(timeSeries, documentNamespace, m_AreaEicCode, slotPrices))
                {
                    return;
                }
            }

            Precompute(slotPrices);
        }

        private static bool TrySelectTimeSeries(XElement timeSeries, XNamespace documentNamespace, out bool isSelected)
        {
            isSelected = false;

            // A series without a contract type element is treated as day-ahead.
            var contractType = (string)timeSeries.Element(documentNamespace + "contract_MarketAgreement.type");
            if (contractType != null && contractType != DAY_AHEAD_CONTRACT_TYPE)
            {
                // Only day-ahead prices are handled.
                return true;
            }

            var classificationSequence = (string)timeSeries.Element(documentNamespace + "classificationSequence_AttributeInstanceComponent.position");
            if (classificationSequence != null)
            {
                if (!int.TryParse(classificationSequence, NumberStyles.None, CultureInfo.InvariantCulture, out var sequenceValue))
                {
                    WattPriceDriver.Logger?.LogWarning("Cannot parse ENTSO-E classification sequence: '{0}'.", classificationSequence);
                    return false;
                }

                if (sequenceValue != FIRST_CLASSIFICATION_SEQUENCE)
                {
                    // Day-ahead prices are duplicated over several classification sequences, only the first one is relevant.
                    return true;
                }
            }

            // Reached when the contract type is day-ahead or absent and the sequence is 1 or
            // absent.
            isSelected = true;
            return true;
        }

        private static bool TryParseTimeSeries(XElement timeSeries, XNamespace documentNamespace, string areaEicCode, Dictionary<DateTime, (double Price, TimeSpan Resolution)> slotPrices)
        {
            // Filter by the domain mRIDs.
            var inDomain = (string)timeSeries.Element(documentNamespace + "in_Domain.mRID");
            var outDomain = (string)timeSeries.Element(documentNamespace + "out_Domain.mRID");
            // Both in and out domains must equal the configured code, ignoring case; a missing
            // domain element fails this check.
            if (!string.Equals(inDomain, areaEicCode, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(outDomain, areaEicCode, StringComparison.OrdinalIgnoreCase))
            {
                WattPriceDriver.Logger?.LogWarning("ENTSO-E series domain '{0}' / '{1}' does not match the configured EIC code '{2}'.", inDomain, outDomain, areaEicCode);
                return false;
            }

            var currency = (string)timeSeries.Element(documentNamespace + "currency_Unit.name");
            // A missing currency is accepted; only a present, non-EUR value is rejected.
            if (currency != null && !string.Equals(currency, "EUR", StringComparison.OrdinalIgnoreCase))
            {
                WattPriceDriver.Logger?.LogWarning("Unsupported ENTSO-E currency: '{0}'.", currency);
                return false;
            }

            // Documents use price_Measure_Unit.name; price_Measurement_Unit.name is kept as a fallback.
            var priceMeasurementUnit =
                (string)timeSeries.Element(documentNamespace + "price_Measure_Unit.name")
                ?? (string)timeSeries.Element(documentNamespace + "price_Measurement_Unit.name");
            // A missing unit is accepted; a present unit must be MWH, ignoring case.
            if (priceMeasurementUnit != null && !string.Equals(priceMeasurementUnit, "MWH", StringComparison.OrdinalIgnoreCase))
            {
                WattPriceDriver.Logger?.LogWarning("Unsupported ENTSO-E price unit: '{0}'.", priceMeasurementUnit);
                return false;
            }

            // curveType is optional in ENTSO-E publications.
            var curveType = (string)timeSeries.Element(documentNamespace + "curveType") ?? SEQUENTIAL_FIXED_SIZE_BLOCKS_CURVE_TYPE;
            // Curve type defaults to fixed-size blocks; any code other than the two supported ones
            // rejects the series.
            if (curveType != SEQUENTIAL_FIXED_SIZE_BLOCKS_CURVE_TYPE && curveType != VARIABLE_SIZED_BLOCKS_CURVE_TYPE)
            {
                WattPriceDriver.Logger?.LogWarning("Unsupported ENTSO-E curve type: '{0}'.", curveType);
                return false;
            }

            var isVariableSizedBlocks = curveType == VARIABLE_SIZED_BLOCKS_CURVE_TYPE;

            foreach (var period in timeSeries.Elements(documentNamespace + "Period"))
            {
                if (!TryParsePeriod(period, documentNamespace, isVariableSizedBlocks, slotPrices))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool TryParsePeriod(XElement period, XNamespace documentNamespace, bool isVariableSizedBlocks, Dictionary<DateTime, (double Price, TimeSpan Resolution)> slotPrices)
        {
            var timeInterval = period.Element(documentNamespace + "timeInterval");
            var intervalStart = (string)timeInterval?.Element(documentNamespace + "start");
            var intervalEnd = (string)timeInterval?.Element(documentNamespace + "end");

            // Both interval bounds must be present and in a Z-suffixed UTC format.
            if (!TryParseTimeUtc(intervalStart, out var periodStartUtc) || !TryParseTimeUtc(intervalEnd, out var periodEndUtc))
            {
                WattPriceDriver.Logger?.LogWarning("Cannot parse ENTSO-E period interval: '{0}' - '{1}'.", intervalStart, intervalEnd);
                return false;
            }

            var resolution = (string)period.Element(documentNamespace + "resolution");
            if (!TryParseResolution(resolution, out var resolutionTimeSpan))
            {
                WattPriceDriver.Logger?.LogWarning("Unsupported ENTSO-E period resolution: '{0}'.", resolution);
                return false;
            }

            var intervalTimeSpan = periodEndUtc - periodStartUtc;
            // The interval must be positive and a whole number of resolution steps; for example,
            // 24 h at PT60M fits, but 24 h at PT45M does not.
            if (intervalTimeSpan <= TimeSpan.Zero || intervalTimeSpan.Ticks % resolutionTimeSpan.Ticks != 0)
            {
                WattPriceDriver.Logger?.LogWarning("ENTSO-E period interval {0} - {1} does not fit resolution {2}.", intervalStart, intervalEnd, resolution);
                return false;
            }

            // For example, a 24 h interval at PT15M gives 96 points, and at PT60M gives 24.
            var pointCount = intervalTimeSpan.Ticks / resolutionTimeSpan.Ticks;

            // Nullable entries mark positions not yet seen, which lets the code detect both
            // duplicates and gaps.
            var periodPrices = new double?[pointCount];

            foreach (var point in period.Elements(documentNamespace + "Point"))
            {
                var positionText = (string)point.Element(documentNamespace + "position");
                // Positions are 1-based, must be plain digits, and must not exceed pointCount.
                if (!int.TryParse(positionText, NumberStyles.None, CultureInfo.InvariantCulture, out var position)
                    || position < 1
                    || position > pointCount)
                {
                    WattPriceDriver.Logger?.LogWarning("Invalid ENTSO-E point position: '{0}'.", positionText);
                    return false;
                }

                // A position given twice in the same period rejects the period.
                if (periodPrices[position - 1] != null)
                {
                    WattPriceDriver.Logger?.LogWarning("Duplicate ENTSO-E point position: {0}.", position);
                    return false;
                }

                var priceAmountText = (string)point.Element(documentNamespace + "price.amount");
                if (!TryParsePrice(priceAmountText, out var priceAmount))
                {
                    WattPriceDriver.Logger?.LogWarning("Cannot parse ENTSO-E price.amount: '{0}'.", priceAmountText);
                    return false;
                }

                periodPrices[position - 1] = priceAmount;
            }

            // Variable sized block curves omit repeated prices: equal successive ticks refer to the last provided value.
            for (var pointIndex = 0; pointIndex < periodPrices.Length; pointIndex++)
            {
                // Fixed-size curves need every position; variable-sized curves need position 1 and
                // copy the previous price into any later missing position.
                if (periodPrices[pointIndex] == null)
                {
                    if (!isVariableSizedBlocks || pointIndex == 0)
                    {
                        WattPriceDriver.Logger?.LogWarning("Missing ENTSO-E point at position {0} of period starting {1}.", pointIndex + 1, intervalStart);
                        return false;
                    }

                    // Filling in increasing order lets a run of missing positions all take the
                    // last given price; for example, prices at 1 and 4 fill 2 and 3 from 1.
                    periodPrices[pointIndex] = periodPrices[pointIndex - 1];
                }
            }

            // For example, PT60M gives 4 quarter-hours per point, so point index 2 covers the
            // slots at +120, +135, +150 and +165 minutes.
            var quarterHoursPerResolution = resolutionTimeSpan.Ticks / QUARTER_HOUR.Ticks;
            for (var pointIndex = 0; pointIndex < periodPrices.Length; pointIndex++)
            {
                var pointStartUtc = periodStartUtc + TimeSpan.FromTicks(resolutionTimeSpan.Ticks * pointIndex);
                for (var quarterHourIndex = 0; quarterHourIndex < quarterHoursPerResolution; quarterHourIndex++)
                {
                    // Each quarter-hour of the point gets the point's price, tagged with this
                    // period's resolution.
                    if (!TryAddSlotPrice(slotPrices, pointStartUtc + TimeSpan.FromTicks(QUARTER_HOUR.Ticks * quarterHourIndex), periodPrices[pointIndex].Value, resolutionTimeSpan))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool TryAddSlotPrice(Dictionary<DateTime, (double Price, TimeSpan Resolution)> slotPrices, DateTime slotStartUtc, double price, TimeSpan resolution)
        {
            // Slot merging keeps the finest resolution seen for a quarter-hour.
            if (slotPrices.TryGetValue(slotStartUtc, out var existing))
            {
                // An existing finer entry is kept and the coarser price is silently ignored.
                if (existing.Resolution < resolution)
                {
                    // A finer resolution has already been added for this quarter-hour.
                    return true;
                }

                // Two series of equal resolution must agree; differing prices reject the response.
                if (existing.Resolution == resolution && existing.Price != price)
                {
                    WattPriceDriver.Logger?.LogWarning("Conflicting ENTSO-E prices {0} and {1} for {2:u}.", existing.Price, price, slotStartUtc);
                    return false;
                }
            }

            // Reached when the slot is new, the existing entry is coarser, or the prices are
            // equal; the new entry overwrites.
            slotPrices[slotStartUtc] = (price, resolution);
            return true;
        }

        /// <summary>
        /// Precomputes all available quarter-hour prices of the day. Prices must start at local midnight and have
        /// no gaps. A partial day is marked valid but not complete; the aggregates are only computed once all
        /// quarter-hours of the day are available.
        /// </summary>
        private void Precompute(Dictionary<DateTime, (double Price, TimeSpan Resolution)> slotPrices)
        {
            // The quarter-hour count follows the UTC length of the local date: 96 normally, 92 on
            // a 23-hour day, 100 on a 25-hour day.
            var quarterHoursInDay = (int)((m_DayEndUtc - m_DayStartUtc).Ticks / QUARTER_HOUR.Ticks);

            var orderedPrices = new List<double>(quarterHoursInDay);
            // Collects the unbroken run of slots from local midnight; slots before the day start
            // or after the day end are never read.
            while (orderedPrices.Count < quarterHoursInDay
                && slotPrices.TryGetValue(m_DayStartUtc + TimeSpan.FromTicks(QUARTER_HOUR.Ticks * orderedPrices.Count), out var slotPrice))
            {
                orderedPrices.Add(slotPrice.Price);
            }

            // Any slot after the first missing one means a gap or a late start, and then nothing
            // is stored.
            for (var laterQuarterHour = orderedPrices.Count; laterQuarterHour < quarterHoursInDay; laterQuarterHour++)
            {
                if (slotPrices.ContainsKey(m_DayStartUtc + TimeSpan.FromTicks(QUARTER_HOUR.Ticks * laterQuarterHour)))
                {
                    // A quarter-hour exists after a gap, ENTSO-E does not provide Null values.
                    if (orderedPrices.Count == 0)
                    {
                        WattPriceDriver.Logger?.LogWarning("ENTSO-E prices for local date {0} do not start at local midnight.", LocalDate);
                    }
                    else
                    {
                        WattPriceDriver.Logger?.LogWarning("ENTSO-E prices for local date {0} have a gap after quarter-hour {1}.", LocalDate, orderedPrices.Count);
                    }

                    return;
                }
            }

            // With no slot at midnight and none later, there is nothing to store and the item
            // stays invalid.
            if (orderedPrices.Count == 0)
            {
                WattPriceDriver.Logger?.LogWarning("ENTSO-E response contained no price points for local date {0}.", LocalDate);
                return;
            }

            // Stored keys run from priceinqh_001 up to the number of available quarter-hours.
            for (var quarterHour = 0; quarterHour < orderedPrices.Count; quarterHour++)
            {
                m_ComputedValues[QuarterHourIdentifier(quarterHour + 1)] = orderedPrices[quarterHour];
            }

            m_ComputedValues["quarterhoursinday"] = quarterHoursInDay;
            m_ComputedValues["quarterhoursavailable"] = orderedPrices.Count;

            // Aggregates cover the whole local date and are only computed once all quarter-hours are available.
            if (orderedPrices.Count == quarterHoursInDay)
            {
                // The aggregates are only computed on a full day, so these starting values are
                // always replaced by real prices.
                var minimum = double.MaxValue;
                var maximum = double.MinValue;
                var sum = 0.0d;

                foreach (var price in orderedPrices)
                {
                    minimum = Math.Min(minimum, price);
                    maximum = Math.Max(maximum, price);
                    sum += price;
                }

                m_ComputedValues["priceminimum"] = minimum;
                m_ComputedValues["pricemaximum"] = maximum;
                // The average divides by the day's quarter-hour count, which equals the number of
                // prices on this branch.
                m_ComputedValues["priceaverage"] = sum / quarterHoursInDay;

                IsComplete = true;
            }
            else
            {
                WattPriceDriver.Logger?.LogInformation(
                    "ENTSO-E prices for local date {0} are partial: {1} of {2} quarter-hours.",
                    LocalDate,
                    orderedPrices.Count,
                    quarterHoursInDay);
            }

            // Reached for both complete and partial days; a partial day is valid but not complete,
            // and has no aggregates.
            IsValid = true;
        }

        /// <summary>
        /// AssumeUniversal with AdjustToUniversal yields a DateTime of UTC kind, matching the UTC
        /// day bounds.
        /// </summary>
        private static bool TryParseTimeUtc(string text, out DateTime timeUtc)
        {
            // ENTSO-E date times are given in UTC indicated by the char Z, with or without seconds (e.g. 2021-08-24T13:00Z).
            return DateTime.TryParseExact(text, XML_TIME_FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out timeUtc);
        }

        private static bool TryParseResolution(string text, out TimeSpan resolution)
        {
            resolution = TimeSpan.Zero;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            try
            {
                // XmlConvert.ToTimeSpan reads XML Schema durations such as "PT15M" or "PT1H".
                resolution = XmlConvert.ToTimeSpan(text);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }

            // Zero, negative, or non-quarter-hour resolutions such as PT10M are rejected.
            return resolution > TimeSpan.Zero && resolution.Ticks % QUARTER_HOUR.Ticks == 0;
        }

        private static bool TryParsePrice(string text, out double price)
        {
            price = 0.0d;
            if (text == null)
            {
                return false;
            }

            // Only a leading sign and a decimal point are allowed, so exponents, thousands
            // separators and surrounding whitespace fail; infinite results are also rejected.
            return double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out price)
                && double.IsFinite(price);
        }

        /// <summary>
        /// The number is zero-padded to three digits; for example, 3 gives "priceinqh_003" and 100
        /// gives "priceinqh_100".
        /// </summary>
        private static string QuarterHourIdentifier(int quarterHour) => "priceinqh_" + $"{quarterHour:000}";
    }
}
