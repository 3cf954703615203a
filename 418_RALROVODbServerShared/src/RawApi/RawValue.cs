/*
 * Represents a single time-stamped value with its good-through time, a type tag and the value
 * boxed as object. The typed factories set Type to match the stored object, and WriteTo and Equals
 * rely on that match when they cast Value back. RawRecord creates values through these factories
 * while reading and writes them with WriteTo.
 */
using System;
using System.Globalization;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents a raw value.
/// </summary>
public class RawValue : IEquatable<RawValue?>
{
    /// <summary>
    /// Value timestamp field.
    /// </summary>
    public DateTime Timestamp;

    /// <summary>
    /// GoodThrough timestamp field.
    /// </summary>
    public DateTime GoodThrough;

    /// <summary>
    /// Value type.
    /// </summary>
    public RawValueType Type;

    /// <summary>
    /// The actual value.
    /// </summary>
    public object Value;

    /// <summary>
    /// Create new string value.
    /// </summary>
    /// <param name="timestamp">Timestamp.</param>
    /// <param name="goodThrough">GoodThrough.</param>
    /// <param name="value">Actual value.</param>
    /// <returns>New RawValue instance.</returns>
    public static RawValue String(DateTime timestamp, DateTime goodThrough, string value)
    {
        // The factories keep Type and the runtime type of Value in step, which the casts in
        // WriteTo and Equals depend on.
        return new RawValue
        {
            Timestamp = timestamp,
            GoodThrough = goodThrough,
            Type = RawValueType.String,
            Value = value,
        };
    }

    /// <summary>
    /// Create new long value.
    /// </summary>
    /// <param name="timestamp">Timestamp.</param>
    /// <param name="goodThrough">GoodThrough.</param>
    /// <param name="value">Actual value.</param>
    /// <returns>New RawValue instance.</returns>
    public static RawValue Long(DateTime timestamp, DateTime goodThrough, long value)
    {
        return new RawValue
        {
            Timestamp = timestamp,
            GoodThrough = goodThrough,
            Type = RawValueType.Long,
            Value = value,
        };
    }

    /// <summary>
    /// Create new double value.
    /// </summary>
    /// <param name="timestamp">Timestamp.</param>
    /// <param name="goodThrough">GoodThrough.</param>
    /// <param name="value">Actual value.</param>
    /// <returns>New RawValue instance.</returns>
    public static RawValue Double(DateTime timestamp, DateTime goodThrough, double value)
    {
        return new RawValue
        {
            Timestamp = timestamp,
            GoodThrough = goodThrough,
            Type = RawValueType.Double,
            Value = value,
        };
    }

    /// <summary>
    /// Create new date time value.
    /// </summary>
    /// <param name="timestamp">Timestamp.</param>
    /// <param name="goodThrough">GoodThrough.</param>
    /// <param name="value">Actual value.</param>
    /// <returns>New RawValue instance.</returns>
    public static RawValue DateTime(DateTime timestamp, DateTime goodThrough, DateTime value)
    {
        return new RawValue
        {
            Timestamp = timestamp,
            GoodThrough = goodThrough,
            Type = RawValueType.DateTime,
            Value = value,
        };
    }

    /// <summary>
    /// Create new bool value.
    /// </summary>
    /// <param name="timestamp">Timestamp.</param>
    /// <param name="goodThrough">GoodThrough.</param>
    /// <param name="value">Actual value.</param>
    /// <returns>New RawValue instance.</returns>
    public static RawValue Bool(DateTime timestamp, DateTime goodThrough, bool value)
    {
        return new RawValue
        {
            Timestamp = timestamp,
            GoodThrough = goodThrough,
            Type = RawValueType.Bool,
            Value = value,
        };
    }

    /// <summary>
    /// Create new blob value.
    /// </summary>
    /// <param name="timestamp">Timestamp.</param>
    /// <param name="goodThrough">GoodThrough.</param>
    /// <param name="value">Actual value.</param>
    /// <returns>New RawValue instance.</returns>
    public static RawValue Blob(DateTime timestamp, DateTime goodThrough, byte[] value)
    {
        // The array is stored as given, not copied.
        return new RawValue
        {
            Timestamp = timestamp,
            GoodThrough = goodThrough,
            Type = RawValueType.Blob,
            Value = value,
        };
    }

    internal virtual void WriteTo(WriteContext cx)
    {
        // Writes three fields (start, good-through and value) joined by ';', matching the triple
        // that RawRecord.ReadFrom reads.
        cx.Write(Timestamp);
        cx.Write(';');

        // Good-through is left empty when it equals the start, so a point value is written as
        // "start;;value" and read back with both times equal.
        if (Timestamp != GoodThrough)
        {
            cx.Write(GoodThrough);
        }

        cx.Write(';');

        switch (Type)
        {
            case RawValueType.String:
                // Only ';' is escaped, because it is the field separator within a record line.
                cx.Write(((string)Value)
                    .Replace(";", "\\;")
                    .ToString(CultureInfo.InvariantCulture));
                break;
            case RawValueType.Long:
                // Each cast assumes Type matches the boxed value; a long stored under the Double
                // tag would throw InvalidCastException.
                cx.Write((long)Value);
                break;
            case RawValueType.Double:
                cx.Write((double)Value);
                break;
            case RawValueType.DateTime:
                cx.Write((DateTime)Value);
                break;
            case RawValueType.Bool:
                cx.Write((bool)Value);
                break;
            case RawValueType.Blob:
                cx.Write((byte[])Value);
                break;
            // Unknown, or any other unhandled type, throws NotImplementedException naming the
            // type.
            default:
                throw new NotImplementedException(Type.ToString());
        }
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        // Anything that is not a RawValue, including null, compares unequal.
        return Equals(obj as RawValue);
    }

    /// <inheritdoc/>
    public bool Equals(RawValue? other)
    {
        // Both times and the type must match before the values themselves are compared.
        if (other != null &&
            Timestamp == other.Timestamp &&
            GoodThrough == other.GoodThrough &&
            Type == other.Type)
        {
            if (Type == RawValueType.Blob)
            {
                // Byte arrays are compared element by element, because array Equals compares
                // references.
                return (Value as byte[]).SequenceEqual(other.Value as byte[]);
            }

            // Other types use the boxed value's own Equals, so two boxed long 5 values are equal,
            // and so are two double NaN values.
            return Value.Equals(other.Value);
        }

        return false;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        return HashCode.Combine(Timestamp, GoodThrough, Type, Value);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Meant for display only; it formats with the current culture, unlike WriteTo.
        return $"{Timestamp}->{GoodThrough}: {Value} [{Type}]";
    }
}
