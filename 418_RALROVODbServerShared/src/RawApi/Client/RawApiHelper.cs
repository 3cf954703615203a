/*
 * Converts between the history types (ValueRecord, HistoryValueType, ValueItem) and the raw API
 * types (RawRecord, RawValue, RawValueType, RawKeys). It also provides the helpers
 * RawApiDataReducer uses to split, normalize and fingerprint key lists. The two enum converters
 * map the same seven pairs in opposite directions, so a round trip returns the starting value. Any
 * other enum value throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RALROVO.Db.Server.Shared.RawApi.Client;

public static class RawApiHelper
{
    public static RawValueType ConvertToRawValueType(HistoryValueType historyValueType)
    {
        return historyValueType switch
        {
            HistoryValueType.Double => RawValueType.Double,
            HistoryValueType.Blob => RawValueType.Blob,
            HistoryValueType.String => RawValueType.String,
            HistoryValueType.Int64 => RawValueType.Long,
            HistoryValueType.NotDefined => RawValueType.Undefined,
            HistoryValueType.ISODateTime => RawValueType.DateTime,
            HistoryValueType.Boolean => RawValueType.Bool,
            _ => throw new ArgumentOutOfRangeException(nameof(historyValueType), historyValueType,
                "Unsupported HistoryValueType.")
        };
    }

    public static HistoryValueType ConvertToHistoryValueType(RawValueType rawValueType)
    {
        return rawValueType switch
        {
            RawValueType.Undefined => HistoryValueType.NotDefined,
            RawValueType.String => HistoryValueType.String,
            RawValueType.Long => HistoryValueType.Int64,
            RawValueType.Double => HistoryValueType.Double,
            RawValueType.DateTime => HistoryValueType.ISODateTime,
            RawValueType.Bool => HistoryValueType.Boolean,
            RawValueType.Blob => HistoryValueType.Blob,
            _ => throw new ArgumentOutOfRangeException(nameof(rawValueType), rawValueType, "Unsupported RawValueType.")
        };
    }

    /// <summary>
    /// A GoodThrough of DateTime.MinValue is replaced with the record's timestamp, so each RawValue
    /// built here carries a real GoodThrough.
    /// </summary>
    public static RawValue MapToRawValue(ValueRecord valueRecord)
    {
        return new RawValue
        {
            Value = ValueRecordHelper.GetValue(valueRecord),
            Timestamp = valueRecord.UtcTimeStamp,
            Type = ConvertToRawValueType(valueRecord.HistoryValueType),
            GoodThrough = DateTime.MinValue.Equals(valueRecord.GoodThrough)
                ? valueRecord.UtcTimeStamp
                : valueRecord.GoodThrough
        };
    }

    public static List<ValueItem> MapToValueItems(RawRecord record)
    {
        // The interval is read once and passed to every item, so a RawRecord with a 60-second
        // Interval yields items built with 60.
        var intervalSeconds = record.Interval.TotalSeconds;
        return record.Values.Select(value => MapToValueItem(value, intervalSeconds)).ToList();
    }

    public static ValueItem MapToValueItem(RawValue value, double intervalSeconds)
    {
        var valueItem = new ValueItem(value.Timestamp, value.GoodThrough, intervalSeconds);
        // Each case requires the boxed value to be exactly the declared CLR type. For example, a
        // Long holding a boxed int, or a Double holding a boxed float, fails the pattern test and
        // throws ArgumentException.
        switch (value.Type)
        {
            case RawValueType.String:
                if (value.Value is not string stringValue)
                    throw new ArgumentException("RawValue.Type is set to String but couldn't be parsed to string.");

                valueItem.StringValue = stringValue;
                break;

            case RawValueType.Long:
                if (value.Value is not long longValue)
                    throw new ArgumentException("RawValue.Type is set to Long but couldn't be parsed to long.");

                valueItem.Int64Value = longValue;
                break;

            case RawValueType.Double:
                if (value.Value is not double doubleValue)
                    throw new ArgumentException("RawValue.Type is set to Double but couldn't be parsed to double.");

                valueItem.DoubleValue = doubleValue;
                break;

            case RawValueType.DateTime:
                if (value.Value is not DateTime dateValue)
                    throw new ArgumentException(
                        "RawValue.Type is set to DateTime but couldn't be parsed to DateTime.");

                valueItem.DateTimeValue = dateValue;
                break;

            // bool.TryParse ignores case, so a string payload such as "TRUE" maps to true. A null
            // Value gives null text, fails TryParse and throws.
            case RawValueType.Bool:
                // When the value is not a boxed bool, parsing falls back to the text of the
                // RawValue's payload.
                if (value.Value is not bool boolValue && !bool.TryParse(value.Value?.ToString(), out boolValue))
                    throw new ArgumentException("RawValue.Type is set to Bool but couldn't be parsed to bool.");

                valueItem.BooleanValue = boolValue;
                break;

            case RawValueType.Blob:
                if (value.Value is not byte[] byteValue)
                    throw new ArgumentException("RawValue.Type is set to Blob but couldn't be parsed to byte[].");

                valueItem.BlobValue = byteValue;
                break;

            // ConvertToRawValueType produces Undefined from NotDefined, so a RawValue built from a
            // NotDefined record cannot be mapped back here.
            case RawValueType.Undefined:
                throw new ArgumentException("RawValueType should never be Undefined");

            default:
                throw new ArgumentOutOfRangeException(nameof(value), value,
                    "Unsupported RawValueType of provided value.");
        }

        return valueItem;
    }

    public static bool IsDateTimeDefaultValue(DateTime dateTime)
    {
        return dateTime == DateTime.MinValue;
    }

    /// <summary>
    ///     Converts list of <see cref="KeyValuePair" />s to a simple string, that acts as a key.
    ///     The list is copied and sorted by <see cref="KeyValuePair.Key" /> and converted into a string with the format
    ///     <see cref="KeyValuePair.Key" />:<see cref="KeyValuePair.Value" />;.
    /// </summary>
    /// <param name="keys">List of keys that shall be joined into a string.</param>
    /// <returns>
    ///     A string with the format <see cref="KeyValuePair.Key" />:<see cref="KeyValuePair.Value" />;, based on the
    ///     provided list of keys.
    /// </returns>
    /// <exception cref="ArgumentException">Thrown if method was called with null.</exception>
    public static string GetSimpleCacheKeyUnfiltered(List<KeyValuePair> keys)
    {
        // An empty list returns the empty string, so in RawApiDataReducer a record with no
        // leftover keys adds nothing to its cache key. Example: [b=2, a=1] becomes "a:1;b:2;". A
        // null Value is formatted as empty text.
        if (keys == null)
            throw new ArgumentException("No keys provided");

        if (keys.Count == 0)
            return string.Empty;

        var sortedCopy = keys.ToList();
        sortedCopy.Sort(KeyValuePairKeyComparer.Default);

        var stringBuilder = new StringBuilder();
        for (var i = 0; i < sortedCopy.Count; ++i)
        {
            var kvp = sortedCopy[i];
            stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1};", kvp.Key, kvp.Value);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    ///     Maps a list of <see cref="KeyValuePair" />s to a non-null <see cref="RawKeys" /> object.
    /// </summary>
    /// <param name="keys">List of keys to map.</param>
    /// <returns>
    ///     <see cref="RawKeys" /> object, containing all elements from <paramref name="keys" />.
    ///     The returned object is guaranteed to be non-null.
    /// </returns>
    public static RawKeys MapToRawKeys(List<KeyValuePair> keys)
    {
        // Iterating a null list throws NullReferenceException. The reducer only passes lists from
        // SplitIdKeysAndKeys, which are never null.
        var rawKeys = new RawKeys();
        foreach (var keyValuePair in keys) rawKeys.Add(keyValuePair.Key, keyValuePair.Value);

        return rawKeys;
    }

    public static (List<KeyValuePair> idKeys, List<KeyValuePair> keys) SplitIdKeysAndKeys(KeyValuePair[] keys)
    {
        var idKeys = new List<KeyValuePair>();
        var keysOnly = new List<KeyValuePair>();

        // Null or empty input yields two new empty lists rather than null, so callers can use
        // RemoveRange and RemoveAll on the result without checks. Otherwise IsId sends each pair
        // to one list, keeping input order. The lists are new but hold the same pair objects as
        // the array.
        if (keys == null || keys.Length.Equals(0))
            return (idKeys, keysOnly);

        foreach (var keyValuePair in keys)
            if (keyValuePair.IsId)
                idKeys.Add(keyValuePair);
            else
                keysOnly.Add(keyValuePair);

        return (idKeys, keysOnly);
    }

    public static void EnsureNonNullKvpValues(IEnumerable<KeyValuePair> keys)
    {
        // The assignment changes the pair object itself, so every list or array holding that pair
        // sees it, including the ValueRecord's Keys. Afterwards, no Value in the sequence is null.
        foreach (var keyValuePair in keys)
            if (keyValuePair.Value is null)
                keyValuePair.Value = string.Empty;
    }
}
