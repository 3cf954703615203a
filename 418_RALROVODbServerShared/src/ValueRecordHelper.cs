/*
 * Returns the payload of a ValueRecord by reading the typed property that its HistoryValueType
 * selects, boxed as object.
 */
using System;

// ReSharper disable once CheckNamespace

// Ignore Spelling: RecordHelper

namespace RALROVO.Db.Server.Shared
{
    /// <summary>
    /// Helper class for <see cref="ValueRecord"/>.
    /// </summary>
    public static class ValueRecordHelper
    {
        /// <summary>
        /// Gets the actual value for a NT value record.
        /// </summary>
        /// <param name="record">NT value record.</param>
        /// <returns>Actual value.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Unsupported NT value.</exception>
        public static object? GetValue(ValueRecord record)
        {
            // Only the property selected by the type is read, and the others are ignored whatever
            // they hold. NotDefined yields null. Any enum value without a case throws
            // ArgumentOutOfRangeException carrying the record itself, so a new value type needs a
            // case here.
            return record.HistoryValueType switch
            {
                HistoryValueType.Double => record.DoubleValue,
                HistoryValueType.Blob => record.BlobValue,
                HistoryValueType.String => record.StringValue,
                HistoryValueType.Int64 => record.Int64Value,
                HistoryValueType.ISODateTime => record.DateTimeValue,
                HistoryValueType.Boolean => record.BooleanValue,
                HistoryValueType.NotDefined => null,
                _ => throw new ArgumentOutOfRangeException(nameof(record), record, null),
            };
        }
    }
}
