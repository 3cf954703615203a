/*
 * One entry with Start and End time spans, an ID, and one value field for each of several types.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
	public struct SplcTpgItem
	{
		public TimeSpan Start;

		public TimeSpan End;

		public bool BoolValue;

		public long Int64Value;

		public double DoubleValue;

		public string StringValue;

		public int ID;
	}
}
