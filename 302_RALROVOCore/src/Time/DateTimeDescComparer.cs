/*
 * Orders DateTime values newest first by swapping the arguments to DateTime.Compare.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Time
{
	public class DateTimeDescComparer : IComparer<DateTime>
	{
		public static readonly DateTimeDescComparer Default = new DateTimeDescComparer();

		public int Compare(DateTime x, DateTime y)
		{
			return DateTime.Compare(y, x);
		}
	}
}
