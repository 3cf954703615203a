using System.Collections.Generic;
using RALROVO.Db.Server.Shared;
namespace RALROVO.Db.Server.Engine.Aggregation {
	/// <summary>
	/// Comparer z daneho timePointu, tedy i z hodnot v databazi predstavujicich time points
	/// </summary>
	internal class TimePointValueComparer: IComparer<TimePoint> {
		#region IComparer<TimePoint> Members
		/// <summary>
		/// Orders time points by value and ignores the stamp. Equal values count as equal, so
		/// ordering among them is left to the sort.
		/// </summary>
		public int Compare(TimePoint x, TimePoint y) {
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
