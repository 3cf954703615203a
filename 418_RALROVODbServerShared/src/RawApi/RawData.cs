/*
 * Holds the records of one body and reads them line by line until the next heading or the end of
 * input.
 */
using System.Collections.Generic;

namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents an abstraction for data section in <see cref="RawBody"/>
/// </summary>
public class RawData
{
    /// <summary>
    /// Gets or sets records.
    /// </summary>
    public List<RawRecord> Records { get; set; } = new List<RawRecord>();

    internal void ReadFrom(ReadContext cx)
    {
        while (!cx.IsEndOrHeading())
        {
            // Surpass empty lines
            if (cx.CurrentLineValue == string.Empty)
            {
                // Comment lines also arrive here as empty lines, because ReadContext blanks them.
                cx.ReadLine();
                continue;
            }

            RawRecord record = new RawRecord();
            record.ReadFrom(cx);

            // A line whose field count is neither 2 nor at least 7 leaves every part null, so the
            // record is dropped silently.
            if (record.IsValid())
            {
                Records.Add(record);
            }

            cx.ReadLine();
        }
    }

    internal void WriteTo(WriteContext cx)
    {
        foreach (var record in Records)
        {
            record.WriteTo(cx);
            cx.Write('\n');
        }

        // The trailing blank line closes the body's data.
        cx.Write('\n');
    }
}
