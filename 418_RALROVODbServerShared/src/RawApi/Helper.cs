/*
 * Converts between the text encoding of the raw payload and .NET values: enums, time spans, UTC
 * dates as ISO text or epoch seconds, numbers in the invariant culture, base64 blobs, and
 * comma-separated key=value lists with backslash escapes. Each reader takes one field string
 * already cut out by ReadContext or RawRecord and throws on malformed input. Each writer appends
 * to an IContent. CreateExceptionResponseBody builds a whole one-body payload around a
 * StatusMessageResponse, so errors go out in the same format as ordinary responses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Helper class for serialization and deserialization.
/// </summary>
public static class Helper
{
    /// <summary>
    /// Reads/parses an enum.
    /// </summary>
    /// <typeparam name="T">Enum type.</typeparam>
    /// <param name="value">Enum value to be parsed.</param>
    /// <param name="keyForExcMessage">Property key for exception message.</param>
    /// <returns>Enum value.</returns>
    /// <exception cref="DeserializationException">Invalid enum value.</exception>
    public static T ReadEnum<T>(string value, string keyForExcMessage)
          where T : struct
    {
        // Matching ignores case, so "epoch" and "EPOCH" both give GetTimeFormat.Epoch.
        // Enum.TryParse also accepts numeric strings.
        if (Enum.TryParse(value, true, out T enumValue))
        {
            return enumValue;
        }

        // The key name becomes the message, giving for example "InvalidValue - time_format".
        throw new DeserializationException(DeserializationErrorCode.InvalidValue, keyForExcMessage);
    }

    /// <summary>
    /// Reads/parses a time span.
    /// </summary>
    /// <param name="value">Value to be parsed.</param>
    /// <returns>Parsed timespan.</returns>
    public static TimeSpan ReadTimeSpan(string value)
    {
        // An empty field means zero, which mirrors WriteTimeSpan writing nothing for a zero span.
        if (value == string.Empty)
        {
            return default;
        }

        // A colon marks TimeSpan text such as "01:30:00" (90 minutes). Otherwise the field counts
        // seconds, so "90" and "1.5" become 90 s and 1.5 s.
        if (value.Contains(":"))
        {
            return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }
        else
        {
            var valueInSeconds = ReadDouble(value);
            return TimeSpan.FromSeconds(valueInSeconds);
        }
    }

    /// <summary>
    /// Writes a time span.
    /// </summary>
    /// <param name="value">Time span value to be written.</param>
    /// <param name="content">Raw write context.</param>
    public static void WriteTimeSpan(TimeSpan value, IContent content)
    {
        // A zero span is left empty. Any other span uses the constant format, which always
        // contains ':' and so reads back through TimeSpan.Parse.
        if (value != default)
        {
            content.Append(value.ToString(null, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Reads/parses a date time value.
    /// </summary>
    /// <param name="value">Value to be parsed.</param>
    /// <returns>Parsed date time value.</returns>
    public static DateTime ReadDateTime(string value)
    {
        // ISO text contains '-' between its date parts and plain epoch seconds don't, which
        // selects the parser. For example, "1.5" becomes 1500 ms after 1970-01-01 UTC.
        if (value.Contains("-"))
        {
            return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
        }

        var timeInSeconds = ReadDouble(value);
        // The cast to long cuts off any fraction finer than a millisecond.
        var epoch = DateTimeOffset.FromUnixTimeMilliseconds((long)(timeInSeconds * 1000));
        return epoch.UtcDateTime;
    }

    /// <summary>
    /// Writes a date time value.
    /// </summary>
    /// <remarks>
    /// Meant for ISO format.
    /// </remarks>
    /// <param name="value">Date time value to be written.</param>
    /// <param name="content">Raw write context.</param>
    /// <exception cref="ArgumentException">Date time is not in UTC.</exception>
    public static void WriteDateTime(DateTime value, IContent content)
    {
        // Local or Unspecified values are rejected rather than converted, so callers must supply
        // values of UTC kind.
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("DateTime must be in UTC format.");
        }

        var dateTimeStr = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);
        content.Append(dateTimeStr);
    }

    /// <summary>
    /// Writes a date time value.
    /// </summary>
    /// <remarks>
    /// Meant for epoch format.
    /// </remarks>
    /// <param name="value">Date time value to be written.</param>
    /// <param name="content">Raw write context.</param>
    public static void WriteDateTime(double value, IContent content)
    {
        WriteDouble(value, content);
    }

    /// <summary>
    /// Writes a date time value.
    /// </summary>
    /// <param name="value">Date time value to be written.</param>
    /// <param name="content">Raw write context.</param>
    /// <param name="format">Get time format.</param>
    /// <exception cref="ArgumentException">Date time is not in UTC.</exception>
    public static void WriteDateTime(DateTime value, IContent content, GetDataRequest.GetTimeFormat format)
    {
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("DateTime must be in UTC format.");
        }

        if (format == GetDataRequest.GetTimeFormat.Epoch)
        {
            // A UTC kind gives a zero offset. Whole milliseconds are divided back into seconds, so
            // 1500 ms is written as 1.5, which ReadDateTime parses back.
            var epoch = new DateTimeOffset(value).ToUnixTimeMilliseconds() / 1000.0;
            WriteDateTime(epoch, content);
        }
        else
        {
            WriteDateTime(value, content);
        }
    }

    /// <summary>
    /// Reads/parses a bool value.
    /// </summary>
    /// <param name="strVal">Value to be parsed.</param>
    /// <returns>Parsed bool value.</returns>
    public static bool ReadBool(string strVal)
    {
        // Only "true", in any case, yields true. "1", "yes" or an empty string all give false
        // rather than an error.
        return strVal.ToLowerInvariant() == "true" ? true : false;
    }

    /// <summary>
    /// Reads/parses a byte array value.
    /// </summary>
    /// <param name="strVal">Value to be parsed.*</param>
    /// <returns>Parsed blob value.</returns>
    public static byte[] ReadBlob(string strVal)
    {
        // Malformed base64 throws FormatException from Convert.
        return Convert.FromBase64String(strVal);
    }

    /// <summary>
    /// Reads/parses a double value.
    /// </summary>
    /// <param name="value">Value to be parsed.</param>
    /// <returns>Parsed double value.</returns>
    public static double ReadDouble(string value)
    {
        // The invariant culture keeps '.' as the decimal separator whatever the server locale is.
        // The write side uses the same culture, so values read back unchanged.
        return double.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Writes a double value.
    /// </summary>
    /// <param name="value">Value to be written.</param>
    /// <param name="content">Raw write context.</param>
    public static void WriteDouble(double value, IContent content)
    {
        content.Append(value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Reads/parses a long value.
    /// </summary>
    /// <param name="value">Value to be parsed.</param>
    /// <returns>Parsed long value.</returns>
    public static long ReadLong(string value)
    {
        return long.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads/parses an int value.
    /// </summary>
    /// <param name="value">Value to be parsed.</param>
    /// <returns>Parsed int value.</returns>
    public static int ReadInt(string value)
    {
        return int.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads/parses raw keys.
    /// </summary>
    /// <param name="value">Value to be parsed.</param>
    /// <returns>Parsed raw keys value.</returns>
    public static RawKeys? ReadKeys(string value)
    {
        // Empty text means no keys and yields null rather than an empty RawKeys.
        if (value == string.Empty)
        {
            return null;
        }

        var rawKeys = new RawKeys();
        var key = string.Empty;
        // The previous character is kept so that a delimiter preceded by a backslash is treated as
        // literal text.
        char prevChar = ' ';

        var beginIndex = 0;
        // Holds the positions of escape backslashes, relative to beginIndex, that must be removed
        // from the current value once its end is known.
        var delimitersEscapeIndexes = new List<int>();
        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            if (prevChar == '\\')
            {
                if (c == '=' || c == ',' || c == ':' || c == ';')
                {
                    // Records the backslash position. In "b=x\,y", with the value starting at 'x',
                    // the backslash sits at offset 1.
                    delimitersEscapeIndexes.Add(i - 1 - beginIndex);
                }
            }
            else if (c == '=') // This also means a new key started
            {
                // The text since the last delimiter becomes the pending key, and the value starts
                // after the '='.
                key = value.Substring(beginIndex, i - beginIndex);
                beginIndex = i + 1;
            }
            else if (c == ',') // This also means a key ended
            {
                var keyValue = value.Substring(beginIndex, i - beginIndex);
                for (int j = 0; j < delimitersEscapeIndexes.Count; j++)
                {
                    // Each earlier removal shifts later positions left by one, hence the -j.
                    // "x\,y" with stored offset 1 becomes "x,y".
                    keyValue = keyValue.Remove(delimitersEscapeIndexes[j] - j, 1);
                }

                // Dictionary.Add throws if the same key appears twice in one list.
                rawKeys.Add(key, keyValue);
                beginIndex = i + 1;
                delimitersEscapeIndexes.Clear();
            }

            prevChar = c;
        }

        // Extract the value of last key
        var lastKeyValue = value.Substring(beginIndex, value.Length - beginIndex);
        // The text after the final comma has no closing delimiter, so it is finished here with the
        // same backslash removal; "a=1,b=2" adds b=2 at this point.
        for (int j = 0; j < delimitersEscapeIndexes.Count; j++)
        {
            lastKeyValue = lastKeyValue.Remove(delimitersEscapeIndexes[j] - j, 1);
        }

        rawKeys.Add(key, lastKeyValue);
        return rawKeys;
    }

    /// <summary>
    /// Writes keys.
    /// </summary>
    /// <param name="keyValuePairs">Key value pairs.</param>
    /// <param name="content">Raw write context.</param>
    public static void WriteKeys(RawKeys? keyValuePairs, IContent content)
    {
        var firstKvp = true;
        // Pairs are written as key=value and joined by commas. For example, a="1" and b="x,y"
        // become "a=1,b=x\,y".
        foreach (var keyValue in keyValuePairs)
        {
            string key = keyValue.Key;
            string? value = keyValue.Value;
            if (!firstKvp)
            {
                content.Append(',');
            }
            else
            {
                firstKvp = false;
            }

            content.Append(key);
            content.Append('=');

            // Keys cannot be escaped, so a key holding ',', '=' or ';' is rejected with
            // SerializationException.
            if (key.Contains(',') || key.Contains('=') || key.Contains(';'))
            {
                throw new SerializationException(SerializationErrorCode.IllegalKey, key);
            }

            // A null value writes just "key=", which ReadKeys later reads back as an empty string.
            if (value != null)
            {
                // A newline would split the record across lines of the payload, so such values are
                // rejected.
                if (value.Contains('\n'))
                {
                    throw new SerializationException(SerializationErrorCode.IllegalValue, value);
                }

                // Escape the , = and ; characters
                if (value.Contains(',') || value.Contains('=') || value.Contains(';'))
                {
                    // These backslash escapes are the ones that RawRecord's field splitter and
                    // ReadKeys undo on read.
                    content.Append(
                        value
                            .Replace(",", "\\,")
                            .Replace("=", "\\=")
                            .Replace(";", "\\;"));
                }
                else
                {
                    content.Append(value);
                }
            }
        }
    }

    /// <summary>
    /// Creates the response content that represents and error.
    /// </summary>
    /// <param name="message">Error message.</param>
    /// <param name="status">HTTP status code.</param>
    /// <param name="traceId">HTTP trace ID.</param>
    /// <param name="content">Raw write context.</param>
    public static void CreateExceptionResponseBody(string message, int status, Guid? traceId, IContent content)
    {
        // Builds a version "1" header and a single body whose metadata is the status message. Data
        // stays null, so RawBody.WriteTo writes no records.
        var payload = new RawPayload()
        {
            Header = new RawHeader("1"),
            Bodies =
            [
                new RawBody()
                {
                    Metadata = new StatusMessageResponse
                    {
                        Status = status,
                        Message = message,
                        TraceId = traceId?.ToString(),
                    },
                },
            ],
        };
        // A plain WriteContext is enough here, since the body carries no GetDataRequest time
        // format.
        payload.WriteTo(new WriteContext(content));
    }
}
