/*
 * Cuts a range into consecutive pieces of at most maxDuration, each starting where the previous
 * ended; the last piece is clipped to End, and a range whose Start is at or after End yields
 * nothing.
 */
using System;
using System.Collections.Generic;
namespace RALROVO.Core.Nt.Time
{
    public record struct DateTimeRange(DateTime Start, DateTime End)
    {
        public readonly IEnumerable<DateTimeRange> Split(TimeSpan maxDuration)
        {
            DateTime splitStart = Start;
            while (splitStart < End)
            {
                DateTime splitEnd = splitStart.Add(maxDuration);
                if (splitEnd > End)
                {
                    splitEnd = End;
                }
                yield return new DateTimeRange(splitStart, splitEnd);
                splitStart = splitEnd;
            }
        }
    }
}
