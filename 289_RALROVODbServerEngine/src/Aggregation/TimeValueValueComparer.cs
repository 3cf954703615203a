/*
 * Orders TimeValue items by their Value alone, ascending, with equal values giving 0 and
 * timestamps playing no part; Default is one shared instance.
 */
using System.Collections.Generic;
namespace RALROVO.Db.Server.Engine.Aggregation {
	internal class TimeValueValueComparer: IComparer<TimeValue> {
		internal readonly static TimeValueValueComparer Default = new TimeValueValueComparer();

		#region IComparer<TimeValue> Members
		public int Compare(TimeValue x, TimeValue y) {
			if (x.Value > y.Value) {
				return 1;
			}
			if (x.Value < y.Value) {
				return -1;
			}
			return 0;
		}
		#endregion
	}
}
