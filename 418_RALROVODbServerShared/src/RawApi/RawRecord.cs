/*
 * Represents one time series line in a data section: ID keys, other keys, and then optionally an
 * interval, a value type and a run of values, all separated by unescaped ';'. ReadFrom splits the
 * current line and parses each field with Helper. WriteTo produces the same layout and leaves out
 * the interval, type and values when there is nothing to write. RawData keeps a record only if
 * IsValid reports that it has keys or values.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents an abstraction for a record in raw payload.
/// </summary>
public class RawRecord
{
    /// <summary>
    /// Gets or sets keys representing identifiers of a time series.
    /// </summary>
    public RawKeys IdKeys { get; set; }

    /// <summary>
    /// Gets or sets other keys associated with the time series.
    /// </summary>
    public RawKeys Keys { get; set; }

    /// <summary>
    /// Gets or sets the time span between data points for the time series.
    /// </summary>
    public TimeSpan Interval { get; set; }

    /// <summary>
    /// Gets or sets the type of value or values.
    /// </summary>
    public RawValueType Type { get; set; }

    /// <summary>
    /// Gets or sets values.
    /// </summary>
    public IList<RawValue> Values { get; set; }

    internal void ReadFrom(ReadContext cx)
    {
        string lineContent = cx.CurrentLineValue;
        var lineSplit = new List<string>();

        // Split based on ;, but ignore escaped ;
        char prevChar = ' ';
        int beginIndex = 0;
        const char delem = ';';
        for (int i = 0; i < lineContent.Length; i++)
        {
            char currentChar = lineContent[i];
            // A backslash keeps a ';' inside the field. The backslash itself stays, and
            // Helper.ReadKeys removes it later.
            if (currentChar == delem && prevChar != '\\')
            {
                lineSplit.Add(lineContent.Substring(beginIndex, i - beginIndex));
                beginIndex = i + 1;
            }

            prevChar = currentChar;
        }

        // Add the last split
        lineSplit.Add(lineContent.Substring(beginIndex, lineContent.Length - beginIndex));

        // Two fields mean keys only, so a line such as "a=1;b=2" sets IdKeys and Keys and leaves
        // Values null.
        if (lineSplit.Count == 2)
        {
            // Only IdKeys and keys received. No data => disregard
            IdKeys = Helper.ReadKeys(lineSplit[0]);
            Keys = Helper.ReadKeys(lineSplit[1]);
        }
        else if (lineSplit.Count >= 7)
        {
            // We have some data to analyze
            IdKeys = Helper.ReadKeys(lineSplit[0]);
            Keys = Helper.ReadKeys(lineSplit[1]);
            Interval = Helper.ReadTimeSpan(lineSplit[2]);
            // The type name is matched case-insensitively, and an unknown name throws with the
            // message "InvalidValue - RawValueType".
            Type = Helper.ReadEnum<RawValueType>(lineSplit[3], nameof(RawValueType));

            // Each value takes three fields: start, good-through and value. With 7 fields there is
            // one value, with 10 there are two, and fields beyond the last full triple are
            // ignored.
            var valueCount = (lineSplit.Count - 4) / 3;
            Values = new RawValue[valueCount];
            for (var i = 0; i < valueCount; i++)
            {
                // For example, "a=1;b=2;60;Double;2024-01-01T00:00:00Z;;1.5" gives a 60 s interval
                // and one Double value of 1.5 whose start and good-through are both midnight UTC.
                var fromStr = lineSplit[4 + (i * 3)];
                var goodThroughStr = lineSplit[5 + (i * 3)];
                var valueStr = lineSplit[6 + (i * 3)];

                var from = Helper.ReadDateTime(fromStr);
                var goodThrough = from;
                // An empty good-through field means the value holds only at its start. This
                // matches RawValue.WriteTo, which omits good-through when both times are equal.
                if (goodThroughStr != string.Empty)
                {
                    goodThrough = Helper.ReadDateTime(goodThroughStr);
                }

                // Based on value type, parse the value accordingly
                Values[i] = Type switch
                {
                    RawValueType.String => RawValue.String(from, goodThrough, valueStr),
                    RawValueType.Long => RawValue.Long(from, goodThrough, Helper.ReadLong(valueStr)),
                    RawValueType.Double => RawValue.Double(from, goodThrough, Helper.ReadDouble(valueStr)),
                    RawValueType.DateTime => RawValue.DateTime(from, goodThrough, Helper.ReadDateTime(valueStr)),
                    RawValueType.Bool => RawValue.Bool(from, goodThrough, Helper.ReadBool(valueStr)),
                    RawValueType.Blob => RawValue.Blob(from, goodThrough, Helper.ReadBlob(valueStr)),
                    _ => throw new NotImplementedException(Type.ToString()),
                };
            }
        }
    }

    internal void WriteTo(WriteContext cx)
    {
        // Determine the type, only if not explicitly defined.
        if (Type == RawValueType.Unknown)
        {
            // With no explicit type, the first value's type is used for the whole record.
            if (Values?.Count > 0)
            {
                Type = Values[0].Type;
            }
        }

        // Write first part of data.
        if (IdKeys != null)
        {
            cx.WriteKeys(IdKeys);
        }

        // The separator is written even when IdKeys is null, so the field positions stay fixed.
        cx.Write(';');

        // Write second part of data
        if (Keys != null)
        {
            cx.WriteKeys(Keys);
        }

        // Write third and fourth parts of the data only if there are real values.
        if (Type == RawValueType.Unknown)
        {
            // Stopping here yields the two-field form that ReadFrom treats as keys only.
            if (Values == null || Values.Count == 0)
            {
                return;
            }
        }

        cx.Write(';');

        // Write interval
        cx.Write(Interval);
        cx.Write(';');

        // Write type
        cx.Write((Enum)Type);
        cx.Write(';');

        // Write values
        if (Values?.Count > 0)
        {
            for (int i = 0; i < Values.Count; i++)
            {
                if (i > 0)
                {
                    cx.Write(';');
                }

                // Each value writes its own three fields, so a ';' is needed only between values.
                Values[i].WriteTo(cx);
            }
        }
    }

    internal bool IsValid()
    {
        // A record counts as valid if any one of its parts was set.
        return Values != null || Keys != null || IdKeys != null;
    }
}
