using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RALROVO.Db.Server.DataStorage
{
	[Serializable]
	[DebuggerDisplay("{ToString()}")]
	public partial struct StoredValue
	{
		public static readonly IComparer<StoredValue> TimestampComparer = new TimestampComparerImpl();
		public static readonly IComparer<StoredValue> GoodThroughComparer = new GoodThroughComparerImpl();
		public static readonly IComparer<StoredValue> ValueComparer = new ValueComparerImpl();

		/// <summary>
		/// Every object that is larger than this limit is allocated in the Large Object Heap.
		/// </summary>
		public const int LimitForLOH = 1600;

		public DateTime Timestamp;
		public DateTime GoodThrough;
		public object Value;
		public DateTime GoodThroughProlongationLimit;

		/// <summary>
		/// If true, then the value will be saved even if it is the same as 
		/// the value right after it or right before it.
		/// </summary>
		public bool ForceSave;

		/// <summary>
		/// StoredValue interval. Expected time between storing two consecutive values.
		/// </summary>
		public TimeSpan Interval;


		public StoredValue (DateTime timestamp, DateTime goodThrough, object value, TimeSpan interval, bool forceSave)
		{
			this.Timestamp = timestamp;
			this.GoodThrough = goodThrough;
			this.Value = value;
			this.Interval = interval;
			// The value may be extended up to 1.1 intervals past GoodThrough; e.g. GoodThrough
			// 10:00:00 with a 10 s interval gives a limit of 10:00:11.
			this.GoodThroughProlongationLimit = this.GoodThrough + TimeSpan.FromSeconds (1.1 * interval.TotalSeconds);
			this.ForceSave = forceSave;
		}

		public void CalculateProlongationLimit ()
		{
			this.GoodThroughProlongationLimit = this.GoodThrough + TimeSpan.FromSeconds (1.1 * Interval.TotalSeconds);
		}


		/// <summary>
		/// Creates a fictive storedvalue that has no information about its interval nor its forceSave status.
		/// </summary>
		public static StoredValue CreateFictive (DateTime stamp)
		{
			// The stamp is also used as the value, so it never compares equal to real data of
			// another type.
			return new StoredValue (stamp, stamp, stamp, TimeSpan.Zero, false);
		}



		#region IEquatable implementation Structure implementation

		public static bool operator != (StoredValue x, StoredValue y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Interval and the prolongation limit take no part in equality.
		/// </summary>
		public static bool operator == (StoredValue x, StoredValue y)
		{
			if ((x.Timestamp == y.Timestamp) && (x.GoodThrough == y.GoodThrough) && x.ValueEquals (ref y) && (x.ForceSave == y.ForceSave))
				return true;
			return false;
		}

		/// <summary>With the 9 bytes before it, the 43-byte header a value chunk of a permanent file starts with (425 PermanentFile).</summary>
		internal const int HeaderSize = 34;

		internal static bool CompareArrays<T> (T[] a, T[] b)
		{
			if (ReferenceEquals (a, b))
				return true;
			if (a == null || b == null || a.Length != b.Length)
				return false;
			var comparer = System.Collections.Generic.EqualityComparer<T>.Default;
			for (int i = 0; i < a.Length; i++)
				if (!comparer.Equals (a[i], b[i]))
					return false;
			return true;
		}

		internal bool ValueEquals (ref StoredValue x)
		{
			if (this.Value is byte[])
			{
				if (!(x.Value is byte[]))
					return false;

				return CompareArrays<byte> ((byte[])this.Value, (byte[])x.Value);
			}

			// Two null values are equal; a null and a non-null value are not.
			return object.Equals (this.Value, x.Value);
		}


		/// <see href="IEquatable{T}.Equals(T)"/>
		public override bool Equals (object obj)
		{
			if (!(obj is StoredValue))
				return false;

			return this == (StoredValue)obj;
		}

		/// <see href="IEquatable{T}.Equals(T)"/>
		public override int GetHashCode ()
		{
			// Hashes only the timestamp, which is consistent with == because equal values share
			// it.
			return Timestamp.GetHashCode ();
		}

		#endregion // IEquatable implementation Structure implementation

		/// <returns>A string that represents the current object.</returns>
		public override string ToString ()
		{
			return string.Format ("{0}->{1} [{2}]: {3}", Timestamp, GoodThrough, GoodThroughProlongationLimit, Value);
		}

		// modify this storedValue so that it doesn't stay in [from, to]
		// if a storedValue needs to be split, isOther is true and other carries the rest Value
		internal bool ModifyForDeleteAndReturnTrueIfValid (DateTime deleteFrom, DateTime deleteTo, out bool isOther, ref StoredValue other)
		{
			isOther = false;

			// no intervals intersect
			if (this.GoodThrough < deleteFrom || this.Timestamp > deleteTo)
				return true;

			// cut on the front
			if (this.Timestamp >= deleteFrom)
			{
				// stays nowhere
				if (this.GoodThrough <= deleteTo)
					return false;

				// stays in [deleteTo, GoodThrough]
				this.Timestamp = deleteTo;
				return true;
			}

			// now [Timestamp, GoodThrough] can only sit inside [deleteFrom, deleteTo] or [deleteFrom, MaxGT]

			// is in [deleteFrom, deleteTo]
			if (this.GoodThrough <= deleteTo)
			{
				this.GoodThrough = deleteFrom; // does not cause additonal optimizations since this is to be deleted
				this.CalculateProlongationLimit ();
				return true;
			}

			// is in [deleteFrom, MaxGT], get split into [Tstamp, deleteFrom] and [deleteTo, GoodThrough]
			other = this;

			// Only the left part's limit is recalculated; the right part keeps the original
			// GoodThrough and limit.
			this.GoodThrough = deleteFrom; // do not safely apply CreateForInitializing -> unoptimized bcs of artefacts
			this.CalculateProlongationLimit ();

			isOther  = true;
			other.Timestamp = deleteTo; // do not safely apply CreateForInitializing

			return true;
		}

		/// <summary>
		/// Estimates how many raw samples one merged value stood for; e.g. a 60 s span with a 10 s
		/// interval gives 1 + 6 = 7.
		/// </summary>
		public static int EstimateUncompressedCount(StoredValue value)
		{
			if (value.ForceSave)
				return 1;

			if (value.GoodThrough < value.Timestamp)
				throw new System.IO.InvalidDataException("Goodthrough < Timestamp");

			if (value.Timestamp == value.GoodThrough)
				return 1;

			if (value.Interval.Ticks == 0)
				return 1;

			double diff = (value.GoodThrough - value.Timestamp).TotalSeconds / value.Interval.TotalSeconds;
			// A span shorter than one interval still had a start and an end sample.
			if (diff < 1.0)
				return 2;

			return 1 + (int)Math.Round(diff);
		}

		/// <summary>
		/// Overwrites steps. A zero interval yields no points, which also prevents an endless loop.
		/// </summary>
		public static void EstimateTimePoints(List<DateTime> steps, StoredValue value)
		{
			steps.Clear();

			if (value.ForceSave)
			{
				steps.Add(value.Timestamp);
				return;
			}

			if (value.GoodThrough < value.Timestamp)
				throw new System.IO.InvalidDataException("Goodthrough < Timestamp");

			if (value.Interval.Ticks == 0)
				return;

			DateTime timeStep = value.Timestamp;
			while (timeStep < value.GoodThrough)
			{
				steps.Add(timeStep);
				timeStep += value.Interval;
			}
			steps.Add(value.GoodThrough);
		}

		public static bool IsLessThan(StoredValue x, StoredValue y)
		{
			return IsGreaterThan(y, x);
		}

		/// <summary>
		/// Values of different types, or one null, are neither greater nor less, so ValueComparer
		/// reports them as equal.
		/// </summary>
		public static bool IsGreaterThan(StoredValue x, StoredValue y)
		{
			if (x.Value == null && y.Value == null)
				return false;

			if (x.Value is bool && y.Value is bool)
				// filter out false == false and true == true
				return ((bool)x.Value) && !((bool)y.Value);

			if (x.Value is long && y.Value is long)
				return ((long)x.Value) > ((long)y.Value);

			if (x.Value is double && y.Value is double)
				return ((double)x.Value) > ((double)y.Value);

			if (x.Value is string && y.Value is string)
				return string.Compare((string)x.Value, (string)y.Value) > 0;

			return false;
		}
		
		private class TimestampComparerImpl : IComparer<StoredValue>
		{
			public int Compare(StoredValue x, StoredValue y)
			{
				return x.Timestamp.CompareTo(y.Timestamp);
			}
		}

		private class GoodThroughComparerImpl : IComparer<StoredValue>
		{
			public int Compare(StoredValue x, StoredValue y)
			{
				return x.GoodThrough.CompareTo(y.GoodThrough);
			}
		}

		private class ValueComparerImpl : IComparer<StoredValue>
		{
			public int Compare(StoredValue x, StoredValue y)
			{
				if (StoredValue.IsGreaterThan(x, y))
					return 1;

				if (StoredValue.IsLessThan(x, y))
					return -1;

				return 0;
			}
		}
	}
}
