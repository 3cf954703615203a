using System;
using System.Collections.Generic;
using RALROVO.Core.Collections;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.DataStorage
{
	/// <summary>
	/// One variable's values. m_SortedValues is kept ordered by GoodThrough; out of order inserts
	/// wait in m_TemporaryUnsortedValues until the next read rebuilds the sorted list.
	/// </summary>
	public class TimeLine
	{
		private const int InitialListCapacity = 16;
		private const int MaxSegmentLength = 1200;

		// order of time [(goodthrough, timestamp) pairs]
		// since for every ValueUnit OTime.GoodThrough >= OTime.Timestamp
		private string m_Id;

		private SegmentedList<StoredValue> m_SortedValues;
		private SegmentedList<StoredValue> m_TemporaryUnsortedValues;

		public string Id
		{
			get
			{
				return m_Id;
			}
		}

		/// <summary>
		/// Every reader calls this first so it sees the buffered values. The smaller list is
		/// appended to the larger one to copy less; everything is sorted and then reinserted
		/// without buffering so adjacent equal values merge again.
		/// </summary>
		private void OptimizeValues()
		{
			if (m_TemporaryUnsortedValues.Count <= 0)
				return;

			SegmentedList<StoredValue> allValues;
			if (m_TemporaryUnsortedValues.Count > m_SortedValues.Count)
			{
				m_TemporaryUnsortedValues.AddRange(m_SortedValues);
				allValues = m_TemporaryUnsortedValues;
			}
			else
			{
				m_SortedValues.AddRange(m_TemporaryUnsortedValues);
				allValues = m_SortedValues;
			}

			allValues.Sort(StoredValue.GoodThroughComparer);

			InitValueBuffers();
			foreach (StoredValue sv in allValues)
				InsertData(sv, false);
		}

		public IList<StoredValue> Values
		{
			get
			{
				OptimizeValues();
				return m_SortedValues;
			}
		}

		/// <param name="minTs">Smallest timestamp within the timeline</param>
		/// <param name="maxTs">Largest timestamp within the timeline</param>
		/// <param name="maxGt">Largest goodThrough within the timeline</param>
		public void GetTimeInterval(out DateTime minTs, out DateTime maxTs, out DateTime maxGt)
		{
			minTs = DateTime.MaxValue;
			maxTs = DateTime.MinValue;
			maxGt = DateTime.MinValue;

			OptimizeValues ();
			foreach (StoredValue v in m_SortedValues)
			{
				if (minTs > v.Timestamp)
					minTs = v.Timestamp;
				if (maxTs < v.Timestamp)
					maxTs = v.Timestamp;
				if (maxGt < v.GoodThrough)
					maxGt = v.GoodThrough;
			}
		}

		private void InitValueBuffers()
		{
			m_SortedValues = new SegmentedList<StoredValue>(InitialListCapacity, MaxSegmentLength);
			m_TemporaryUnsortedValues = new SegmentedList<StoredValue>(Math.Max(20, 4), MaxSegmentLength);
		}

		public TimeLine(string id)
		{
			this.m_Id = id;
			InitValueBuffers();
		}

		/// <summary>
		/// Values are inserted one by one, so out of order input lands in the buffer until first
		/// read.
		/// </summary>
		public TimeLine(string id, IEnumerable<StoredValue> collection)
			: this(id)
		{
			if (collection != null)
			{
				foreach (StoredValue val in collection)
				{
					InsertData(val);
				}
			}
		}

		/// <summary>
		/// Takes the list as is without sorting or merging; the caller must supply it ordered by
		/// GoodThrough.
		/// </summary>
		public static TimeLine CreateFrom(string id,SegmentedList<StoredValue> values)
		{
			TimeLine tl = new TimeLine(id);
			if (values != null)
				tl.m_SortedValues = values;

			return tl;
		}

		public void ClearData()
		{
			m_SortedValues.Clear();
			m_TemporaryUnsortedValues.Clear();
		}

		public void ExtractValues(IList<StoredValue> result)
		{
			OptimizeValues();

			int count = m_SortedValues.Count;
			for (int ix = 0; ix < count; ix++)
			{
				result.Add(m_SortedValues[ix]);
			}
		}

		/// <summary>
		/// Finds the first value touching [delFrom, delTo]. A value that only touches an end of the
		/// range with that boundary is ignored, unless it is a zero-length point at that time.
		/// </summary>
		public bool ClippingRequired(DateTime delFrom, DateTime delTo, out int startIx)
		{
			OptimizeValues();

			for (int i = 0; i < m_SortedValues.Count; i++)
			{
				StoredValue val = m_SortedValues[i];
				if ((val.GoodThrough < delFrom) || ((val.GoodThrough == delFrom) && (val.Timestamp < val.GoodThrough)))
					continue;

				if ((delTo < val.Timestamp) || ((delTo == val.Timestamp) && (val.Timestamp < val.GoodThrough)))
					continue;

				startIx = i;
				return true;
			}

			startIx = m_SortedValues.Count;
			return false;
		}

		/// <summary>
		/// Builds a new list and leaves this line unchanged; returns null if any step throws. Split
		/// values add a second entry right after the first.
		/// </summary>
		public SegmentedList<StoredValue> TryDeleteData(DateTime from, DateTime to, int startDeleteIx = 0)
		{
			OptimizeValues();
			if (startDeleteIx > m_SortedValues.Count)
				throw new IndexOutOfRangeException("startDeleteIx");

			try
			{
				SegmentedList<StoredValue> newValues = new SegmentedList<StoredValue>(InitialListCapacity, MaxSegmentLength);

				// previous values remain
				for (int i = 0; i < startDeleteIx; i++)
					newValues.Add(m_SortedValues[i]);

				// modify from first affected value to the last
				StoredValue other = new StoredValue();
				bool otherValid;
				for (int cnt = startDeleteIx; cnt < m_SortedValues.Count; cnt++)
				{
					StoredValue oldValue = m_SortedValues[cnt];
					if (oldValue.ModifyForDeleteAndReturnTrueIfValid(from, to, out otherValid, ref other))
					{
						newValues.Add(oldValue);
						if (otherValid)
							newValues.Add(other);
					}
				}

				return newValues;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Replaces the values only when the new list was built, and clears the buffer, which
		/// OptimizeValues has already emptied.
		/// </summary>
		public void DeleteData(DateTime from, DateTime to, int startDeleteIx = 0)
		{
			SegmentedList<StoredValue> newValues = TryDeleteData(from, to, startDeleteIx);
			if (newValues != null)
			{
				this.m_SortedValues = newValues;
				this.m_TemporaryUnsortedValues.Clear();
			}
		}

		internal void InsertData(InsertDataParameters insertParams)
		{
			StoredValue val = new StoredValue(insertParams.Timestamp, insertParams.GoodThrough, insertParams.Value, insertParams.Interval, insertParams.ForceSave);
			InsertData(val);
		}

		public void InsertData(StoredValue newValue)
		{
			InsertData(newValue, true);
		}

		private void InsertData(StoredValue newValue, bool canUseTemporaryBuffer)
		{
			// Once anything is buffered, later values also go to the buffer so their arrival order
			// relative to it is kept until the merge.
			if (canUseTemporaryBuffer && (m_TemporaryUnsortedValues.Count > 0))
			{
				m_TemporaryUnsortedValues.Add(newValue);
				return;
			}

			//
			// Find the value right after newValue
			//
			int iVal = int.MinValue;
			int iLen = m_SortedValues.Count;
			if (iLen > 0)
			{
				// A value ending at or after the last GoodThrough is appended directly; ~iLen
				// makes the step below point at the last element.
				if (m_SortedValues[iLen - 1].GoodThrough <= newValue.GoodThrough)
					iVal = ~iLen;
			}
			else
			{
				if (iLen == 0)
				{
					// this is a first element being added
					m_SortedValues.Add(newValue);
					return;
				}
			}

			// Out of order values go to the buffer when allowed; during the rebuild in
			// OptimizeValues a binary search places them instead.
			if (iVal == int.MinValue)
			{
				// Unoptimized
				if (canUseTemporaryBuffer)
				{
					m_TemporaryUnsortedValues.Add(newValue);
					return;
				}

				iVal = m_SortedValues.BinarySearch(newValue, StoredValue.GoodThroughComparer);
			}

			// find the first right one
			if (iVal >= 0)
			{
				// Among values with equal GoodThrough, the last one is taken as the start of the
				// backward scan.
				if ((iVal < m_SortedValues.Count - 1) && m_SortedValues[iVal + 1].GoodThrough == newValue.GoodThrough)
					iVal++;
			}
			else
				iVal = ~iVal - 1;


			//
			// Now, the value right at the ix-th position or close (but after to) 
			// the newValue has just been located. Try to optimize using this values,
			// maybe extend it or prolonganged it
			//

			bool canInsert = true;
			bool needToFixPreceeding = false;

			if (!newValue.ForceSave)
			{
				//
				// Try to fix immediatelly preceeding
				//
				int startIndex = iVal;
				// Scans backwards over the neighbours whose prolongation limit reaches the new
				// timestamp and whose value is equal, folding them into one entry. Force-saved
				// values are never merged.
				for (; iVal >= 0; --iVal)
				{
					StoredValue elem = m_SortedValues[iVal];

					// try to optimize with the preceeding stored value

					if (elem.GoodThroughProlongationLimit < newValue.Timestamp)
						break; // cannot optimize with preceeding values

					if (!elem.ValueEquals(ref newValue))
						break; // cannot optimize with preceeding values because the values differ

					if (elem.ForceSave)
						break; // we cannot optimize with values that are explicitly marked as must-store

					// the preceeding value can be optimized with the new value

					if (elem.Timestamp < newValue.Timestamp)
					{
						// extend the new value interval to the left (update the old entry can be removed => do not insert)
						newValue.Timestamp = elem.Timestamp;
						needToFixPreceeding = true;
					}


					// update the old value with possibly updated timestamp
					m_SortedValues[iVal] = newValue;

					// has the new value been inserted before? If so, we can remove it
					if (!canInsert)
					{
						// delete the preceeding value (actually, the new value duplicate)
						m_SortedValues.RemoveAt(iVal + 1);
						// Removing the entry after iVal shifts later indexes down by one, so the
						// saved start position follows.
						if (iVal < startIndex)
							--startIndex;
					}

					// herein we are sure that we do not need to insert new value and are updating ]<<<|] or [|To||]
					// where ]|] must be removed
				
					canInsert = false;
				}

				iVal = startIndex + 1;

				//
				// Now, try to fix all the values that follow
				//
				if (iVal >= 0)
				{
					for (; (iVal < m_SortedValues.Count); ++iVal)
					{
						StoredValue elem = m_SortedValues[iVal];

						// try to optimize with the new values

						// cannot optimize with following values && we are sure the stored value is not at [[To]>>|] (we have searched for a first "right one" before)
						// because we know that further stored values are always starting later and later
						if (elem.Timestamp > newValue.GoodThroughProlongationLimit)
							break;

						// values that differ or are explicitly marked as must-store end the scan
						if (!elem.ValueEquals(ref newValue) || elem.ForceSave)
							break;

						if (elem.Timestamp > newValue.Timestamp)
						{
							// extend the new value (by changing timestap
							elem.Timestamp = newValue.Timestamp;
						}

						// delete the new value
						m_SortedValues[iVal] = elem;

						// The preceding entry, already folded into the new value, is now covered
						// by this entry and is removed.
						if (needToFixPreceeding)
						{
							if (iVal > 0)
								m_SortedValues.RemoveAt(iVal - 1);

							needToFixPreceeding = false;
						}

						canInsert = false;
					}

					iVal = startIndex;
				}
			}
	
			//
			// fill to the appropriate index 
			//
			if (canInsert)
			{
				// Inserting after iVal keeps the list ordered by GoodThrough.
				++iVal;
				if (iVal >= m_SortedValues.Count)
					m_SortedValues.Add(newValue);
				else
					m_SortedValues.Insert(iVal, newValue);
			}
		}

		/// <summary>
		/// ValueOffset and ValueCount are not applied here; every overlapping value is returned.
		/// </summary>
		internal IList<StoredValue> GetData(GetDataParameters getDataParams, bool sortByTimestamp)
		{
			OptimizeValues();

			// result list
			List<StoredValue> result = new List<StoredValue>();

			// int boundaries for faster processing
			DateTime from = getDataParams.From;
			DateTime to = getDataParams.To;

			// add all ValueUnits from the first one that fits
			foreach (StoredValue item in m_SortedValues)
			{
				if (IntervalOverlap(item.Timestamp, item.GoodThrough, from, to))
				{
					result.Add(item);
				}
			}

			if (sortByTimestamp)
				result.Sort(StoredValue.TimestampComparer);

			return result;
		}

		/// <summary>
		/// The window is ±10 entries clamped to the list; it is empty (max below min) when the list
		/// is empty.
		/// </summary>
		private void SuggestSeekRange(int index, out int minIndex, out int maxIndex)
		{
			OptimizeValues();

			minIndex = index - 10;
			if (minIndex < 0)
				minIndex = 0;

			maxIndex = index + 10;
			if (maxIndex >= m_SortedValues.Count)
				maxIndex = m_SortedValues.Count - 1;
		}

		private void GetIntersectionsAndEqualValues(IList<StoredValue> result, int minIx, int maxIx, DateTime refTime, RALROVO.Db.Server.Shared.ParticularDataSpecification dataSpec)
		{
			OptimizeValues();

			for (int i = minIx; i <= maxIx; i++)
			{
				StoredValue vsu = m_SortedValues[i];
				bool success = false;

				if ((vsu.Timestamp < refTime) && (refTime < vsu.GoodThrough))
				{
					success = true;
				}
				else if (dataSpec == ParticularDataSpecification.ClosestButLessOrEqualToReferenceTime)
				{
					// interval [Timestamp,from] and is closed at the end
					// [Timestamp>>from]
					if ((vsu.Timestamp < refTime) && (vsu.GoodThrough == refTime))
						success = true;
				}
				else if (dataSpec == ParticularDataSpecification.ClosestButGreaterOrEqualToReferenceTime)
				{
					// interval [from, GoodThrough] and is closed at the start
					// [from|<<GoodThrough]
					if ((refTime == vsu.Timestamp) && (refTime < vsu.GoodThrough))
						success = true;
				}
				else if ((dataSpec == ParticularDataSpecification.EqualToTheReferenceTime) || (dataSpec == ParticularDataSpecification.DefinedAsTheReferenceTime))
				{
					// interval [to] = [from,to], GoodThrough = to 
					// [Timestamp|from], GoodThrough = to
					if ((vsu.Timestamp == refTime) || (vsu.GoodThrough == refTime))
						success = true;
				}

				if (success)
					result.Add(vsu);
			}
		}

		/// <summary>
		/// Keeps every value sharing the latest GoodThrough before refTime.
		/// </summary>
		private void GetFirstLessThanValues(IList<StoredValue> result, int minIx, int maxIx, DateTime refTime)
		{
			OptimizeValues();

			for (int i = minIx; i <= maxIx; i++)
			{
				StoredValue vsu = m_SortedValues[i];
				if (vsu.GoodThrough < refTime)
				{
					if (result.Count == 0)
					{
						result.Add(vsu);
					}
                    else if (result[0].GoodThrough < vsu.GoodThrough)
					{
						result.Clear();
						result.Add(vsu);
					}
					else if (result[0].GoodThrough == vsu.GoodThrough)
					{
						result.Add(vsu);
					}
				}
			}
		}

		/// <summary>
		/// Keeps every value sharing the earliest Timestamp after refTime.
		/// </summary>
		private void GetFirstGreaterThanValues(IList<StoredValue> result, int minIx, int maxIx, DateTime refTime)
		{
			OptimizeValues();

			for (int i = minIx; i <= maxIx; i++)
			{
				StoredValue vsu = m_SortedValues[i];
				if (refTime < vsu.Timestamp)
				{
					if (result.Count == 0)
					{
						result.Add(vsu);
					}
                    else if (vsu.Timestamp < result[0].Timestamp)
					{
						result.Clear();
						result.Add(vsu);
					}
					else if (vsu.Timestamp == result[0].Timestamp)
					{
						result.Add(vsu);
					}
				}
			}
		}

		public IList<StoredValue> GetParticularData(GetParticularDataParameters getPartDataParams)
		{
			OptimizeValues();

			// result list
			List<StoredValue> result = new List<StoredValue>();

			var specification = getPartDataParams.DataSpec;

			switch (specification)
			{
				case ParticularDataSpecification.MinimalTimestamp:
					{
						DateTime minGT = DateTime.MaxValue;

						for (int i = 0; i < m_SortedValues.Count; i++)
						{
							StoredValue vsu = m_SortedValues[i];
							// Ties with the current minimum are kept, so all values sharing the
							// earliest Timestamp are returned.
							bool equalsTo = minGT >= vsu.Timestamp;

							if (minGT > vsu.Timestamp)
								result.Clear();

							if (equalsTo)
							{
								minGT = vsu.Timestamp;
								result.Add(vsu);
							}
						}
						break;
					}

				case ParticularDataSpecification.MaximalGoodThrough:
					{
						DateTime maxGT = DateTime.MinValue;
						// Walks from the end, which has the largest GoodThrough, and stops once
						// GoodThrough drops, so only the tied last values are returned.
						for (int i = m_SortedValues.Count - 1; i >= 0; i--)
						{
							StoredValue vsu = m_SortedValues[i];
							if (maxGT > vsu.GoodThrough)
								break;

							maxGT = vsu.GoodThrough;
							result.Add(vsu);
						}
						break;
					}

				case ParticularDataSpecification.MaximalGoodThroughFictive:
				{
					if (m_SortedValues.Count > 0)
					{
						DateTime maxGTStamp = m_SortedValues[m_SortedValues.Count - 1].GoodThrough;
						StoredValue fictiveValue = new StoredValue(maxGTStamp, maxGTStamp, maxGTStamp, TimeSpan.Zero, false);
						result.Add(fictiveValue);
					}
					break;
				}

				case ParticularDataSpecification.ClosestButLessOrEqualToReferenceTime:
				case ParticularDataSpecification.EqualToTheReferenceTime:
				{
					// find the closest appropriate record respecting the specification
					DateTime refTime = getPartDataParams.ReferenceTime.Value;
					StoredValue refValue = new StoredValue(refTime, refTime, null, TimeSpan.Zero, false);

					// find the closest stamp
					int valueIX = m_SortedValues.BinarySearch(refValue, StoredValue.GoodThroughComparer);
					if (valueIX < 0)
						valueIX = ~valueIX;

					// A reference after every GoodThrough falls back to the last entry; on an
					// empty list this gives -1 and the search below finds nothing.
					if (valueIX >= m_SortedValues.Count)
						valueIX = m_SortedValues.Count - 1;

					// before we enter a cyclus, note that there are max [-10;10] stadnard deviations spread.
					int minIx;
					int maxIx;
					SuggestSeekRange(valueIX, out minIx, out maxIx);

					GetIntersectionsAndEqualValues(result, minIx, maxIx, refTime, getPartDataParams.DataSpec);

					// try to find the closest stamp if we didn't succeed 
					if (result.Count <= 0)
						GetFirstLessThanValues(result, minIx, maxIx, refTime);
					break;
				}

				case ParticularDataSpecification.ClosestButGreaterOrEqualToReferenceTime:
				case ParticularDataSpecification.DefinedAsTheReferenceTime:
				{
					// find the greatest time
					DateTime refTime = getPartDataParams.ReferenceTime.Value;
					StoredValue refValue = new StoredValue(refTime, refTime, null, TimeSpan.Zero, false);

					// find the time
					int valueIX = m_SortedValues.BinarySearch(refValue, StoredValue.GoodThroughComparer);
					if (valueIX < 0)
						valueIX = ~valueIX;

					// going outside the bounds of the underlying list
					if (valueIX >= m_SortedValues.Count)
						valueIX = m_SortedValues.Count - 1;

					// frame the range where we look for the value
					int minIx;
					int maxIx;
					SuggestSeekRange(valueIX, out minIx, out maxIx);

					GetIntersectionsAndEqualValues(result, minIx, maxIx, refTime, getPartDataParams.DataSpec);

					if (result.Count <= 0)
						GetFirstGreaterThanValues(result, minIx, maxIx, refTime);
					break;
				}

				default:
					throw new NotImplementedException("Unknown particular data specification '" + getPartDataParams.DataSpec + "'");
			}

			return result;
		}

		internal void UpdateVariableStats(VariableStatistics variableStatistics, DateTime utcExpiration)
		{
			OptimizeValues();

			variableStatistics.ValueCount += m_SortedValues.Count;

			IList<StoredValue> list;

			list = GetParticularData(new GetParticularDataParameters(null, ParticularDataSpecification.MinimalTimestamp, utcExpiration));
			if ((list != null) && (list.Count > 0) && (list[0].Timestamp < variableStatistics.MinTime))
			{
				variableStatistics.MinTime = list[0].Timestamp;
			}

			list = GetParticularData(new GetParticularDataParameters(null, ParticularDataSpecification.MaximalGoodThrough, utcExpiration));
			if ((list != null) && (list.Count > 0) && (list[0].GoodThrough > variableStatistics.MaxTime))
			{
				variableStatistics.MaxTime = list[0].GoodThrough;
			}
		}

		/// <summary>
		/// An empty line takes the values without merging them, so neighbouring equal values stay
		/// separate until later inserts.
		/// </summary>
		public void Merge(IList<StoredValue> timeLineValues)
		{
			OptimizeValues();

			if (m_SortedValues.Count <= 0)
			{
				m_SortedValues.AddRange(timeLineValues);
			}
			else
			{
				for (int i = 0; i < timeLineValues.Count; i++)
				{
					InsertData(timeLineValues[i]);
				}
			}

			OptimizeValues();
		}

		/// <summary>
		/// Closed interval test: intervals touching at a single point count as overlapping.
		/// </summary>
		public static bool IntervalOverlap(DateTime from, DateTime to, DateTime intervalStart, DateTime intervalEnd)
		{
			return
				((intervalStart <= from) && (intervalEnd >= from)) || // << from >>
				((intervalStart <= to) && (intervalEnd >= to)) ||	// << to >>
				((intervalStart > from) && (intervalEnd < to)); // from << >> to
		}

		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"ID:{0} Sorted ValCount:{1} temp buffer ValCount:{2}", 
                m_Id, (m_SortedValues != null) ? m_SortedValues.Count : -1, (m_TemporaryUnsortedValues != null) ? m_TemporaryUnsortedValues.Count : -1);
		}

		internal int AllocatedCapacity
		{
			get
			{
				return m_SortedValues.Capacity + m_TemporaryUnsortedValues.Capacity;
			}
		}

		internal int ValueCount
		{
			get
			{
				return m_SortedValues.Count + m_TemporaryUnsortedValues.Count;
			}
		}
	}
}
