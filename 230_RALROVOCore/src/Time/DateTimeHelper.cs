using System;

namespace RALROVO.Core.Time
{
	public static class DateTimeHelper
	{
		public static readonly DateTime UtcMin = DateTime.MinValue.ToUniversalTime();
		public static readonly DateTime UtcMax = DateTime.MaxValue.ToUniversalTime();
		public static readonly DateTime EpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Returns the next time in interval from epoch. NextRun(timef,TimeSpan.Second) will return the time rounded to the next full second
		/// </summary>
		/// <param name="from">start time from where the next run should be calculated</param>
		public static DateTime NextRun(DateTime from, TimeSpan interval)
		{
			// Intervals are counted from the Unix epoch, so earlier times are rejected.
			if (from < EpochStart)
				throw new ArgumentException("from must be greater than EpochStart");

			// For example, 10:00:07 with a 5 s interval gives rem 2, so the result is 10:00:10; a
			// time already on a boundary comes back unchanged. A zero interval throws
			// DivideByZeroException.
			long div = Math.DivRem((from - EpochStart).Ticks, interval.Ticks, out long rem);
			return rem == 0 ? from : EpochStart.AddTicks((div + 1) * interval.Ticks);
		}
	}
}
