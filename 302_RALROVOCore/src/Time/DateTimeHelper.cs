/*
 * Static helpers for time arithmetic. The UTC reference instants are built once in the static
 * constructor. Truncation rebuilds a DateTime from its parts and keeps its Kind. The epoch
 * conversions and NextRun count from EpochStart.
 */
using System;

namespace RALROVO.Core.Time
{
	public static class DateTimeHelper
	{
		public static readonly DateTime UtcMin;
		public static readonly DateTime UtcMax;
		public static readonly DateTime EpochStart;
		public static readonly DateTime Year2000;

		static DateTimeHelper()
		{
			UtcMin = DateTime.MinValue.ToUniversalTime();
			UtcMax = DateTime.MaxValue.ToUniversalTime();
			EpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			Year2000 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		}

		public static DateTime TruncateToMilliseconds(DateTime dt)
		{
			// Rebuilding from components drops any ticks below one millisecond.
			return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, dt.Kind);
		}

		public static DateTime TruncateToSeconds(DateTime dt)
		{
			return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, 0, dt.Kind);
		}

		public static DateTime FromMillisecondsSinceEpoch(long milliseconds)
		{
			return EpochStart.AddTicks(milliseconds * TimeSpan.TicksPerMillisecond);
		}

		public static DateTime FromSecondsSinceEpoch(long seconds)
		{
			return EpochStart.AddTicks(seconds * TimeSpan.TicksPerSecond);
		}

		/// <summary>
		/// Returns next lap of the interval relative to the given time
		/// </summary>
		public static DateTime NextRun(DateTime from, TimeSpan interval)
		{
			if (from < EpochStart)
			{
				throw new ArgumentException("from must be greater than EpochStart");
			}

			// Example: from is the epoch plus 25 minutes and interval is 10 minutes, so k is 2 and
			// rem is 5 minutes, and the result is the epoch plus 30 minutes.
			var k = Math.DivRem((from - EpochStart).Ticks, interval.Ticks, out long rem);

			// A time already on the interval grid is returned unchanged.
			if (rem == 0)
			{
				return from;
			}

			// The result is always Utc-kind, whatever Kind from had; a zero interval makes DivRem
			// throw DivideByZeroException.
			return EpochStart.AddTicks((k + 1) * interval.Ticks);
		}
	}
}
