/*
 * Keeps named monitored values in one dictionary, with every read and write done under a lock on
 * that dictionary. Plain setters store values directly, min, max and increment setters keep or
 * replace a typed item, and the Calculate methods create per-minute rate items that are also
 * listed in m_RatingValues. A timer calls SampleMaker on each rate item at the sample interval,
 * and a background task calls RecountSamplesRateMinute on each one every second so it recomputes
 * its value from recent samples. GetInfo snapshots all values and drops items not set within the
 * maximum age. The constructor starts both the timer and the task, so the store must be disposed
 * to stop them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using RALROVO.Core.ServerMonitor.Shared;
using System.Timers;

namespace RALROVO.Core.ServerMonitor.Core
{
	public class ValuesStore : IMonitoredDataProvider, IDisposable
	{
		private readonly string m_Id;
		private readonly string m_DataSource;
		/// <summary>
		/// Fixed one-second period of the recount loop.
		/// </summary>
		private readonly TimeSpan m_RecountSamplesInterval = new TimeSpan(0, 0, 0, 0, 1000);

		/// <summary>
		/// Entry for the batch SetValues call; ToString renders, for example, "cpu:5(%)", or
		/// "cpu:5" when Unit is empty.
		/// </summary>
		public struct KeyValuePair
		{
			public string Key;
			public object Value;
			public string Unit;
			public KeyValuePair(string key, object value)
			{
				Key = key;
				Value = value;
				Unit = string.Empty;
			}
			public KeyValuePair(string key, object value, string unit)
			{
				Key = key;
				Value = value;
				Unit = unit;
			}

			public override string ToString()
			{
				return string.Format("{0}:{1}{2}", Key, Value, string.IsNullOrEmpty(Unit) ? string.Empty : string.Format("({0})", Unit));
			}
		}

		public string Id
		{
			get
			{
				return m_Id;
			}
		}

		public string DataSource
		{
			get
			{
				return m_DataSource;
			}
		}

		/// <summary>
		/// Uses a 50 ms sample interval.
		/// </summary>
		public ValuesStore(string id, string dataSource = null)
			: this(id, 50, dataSource)
		{ }
		
		/// <summary>
		/// Starts sampling and recounting immediately through InitalizeRateStore.
		/// </summary>
		public ValuesStore(string id, double sampleIntervalMiliseconds, string dataSource = null, int maxItemAgeInDays = 7)
		{
			m_Id = id;
			m_DataSource = dataSource;
			m_Values = new Dictionary<string, ValueItem>();

			if (maxItemAgeInDays < 1)
			{
				maxItemAgeInDays = 1;
			}
			// The age is the given days plus 2.4 hours per day, rounded: 7 days gives 7 days and
			// 17 hours (16.8 rounded), 1 day gives 1 day and 2 hours.
			m_MaxItemAge = new TimeSpan(maxItemAgeInDays, (int)Math.Round(maxItemAgeInDays * 2.4), 0, 0);

			InitalizeRateStore(sampleIntervalMiliseconds);
		}

		/// <summary>
		/// Only changes the unit; a missing key gets a new plain item.
		/// </summary>
		public void SetMetadata(string key, string unit)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItem(key);
					m_Values.Add(key, item);
				}
				item.Unit = unit;
			}
		}

		public void SetValue(string key, int value, string unit = null)
		{
			SetValuePrivate(key, value, unit);
		}

		public void SetValue(string key, long value, string unit = null)
		{
			SetValuePrivate(key, value, unit);
		}

		public void SetValue(string key, double value, string unit = null)
		{
			SetValuePrivate(key, value, unit);
		}

		public void SetValue(string key, string value, string unit = null)
		{
			SetValuePrivate(key, value, unit);
		}

		public void SetValue(string key, DateTime value, string unit = null)
		{
			SetValuePrivate(key, value, unit);
		}

		/// <summary>
		/// The value is validated before the lock is taken. An existing item keeps its type and
		/// unit, and only its Value is replaced; the unit argument matters only when the item is
		/// created.
		/// </summary>
		private void SetValuePrivate(string key, object value, string unit)
		{
			CheckValue(value);


			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItem(key, unit);
					m_Values.Add(key, item);
				}
				item.Value = value;
			}
		}

		/// <summary>
		/// Every value is validated before anything is stored, so one bad entry throws and leaves
		/// the store unchanged. Repeated keys in the array end with the later value.
		/// </summary>
		public void SetValues(KeyValuePair[] data)
		{

			if (data == null || data.Length == 0)
			{
				return;
			}

			#region Check
			for (int i = 0; i < data.Length; i++)
			{
				CheckValue(data[i].Value);
			}
			#endregion

			lock (m_Values)
			{
				ValueItem item;
				for (int i = 0; i < data.Length; i++)
				{
					if (!m_Values.TryGetValue(data[i].Key, out item))
					{
						item = new ValueItem(data[i].Key, data[i].Unit);
						m_Values.Add(data[i].Key, item);
					}
					item.Value = data[i].Value;
				}
			}
		}

		/// <summary>
		/// An item of any other exact type is replaced by a fresh increment item starting at 0. The
		/// unit is overwritten on every call, including with null.
		/// </summary>
		public void IncrementValue(string key, double increment, string unit = null)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItemIncrement(key, 0, unit);
					m_Values.Add(key, item);
				}
				if (item.GetType() != typeof(ValueItemIncrement))
				{
					item = new ValueItemIncrement(key, 0, unit);
					m_Values.Remove(key);
					m_Values.Add(key, item);
				}
				item.Unit = unit;
				// Adds only when the stored value is a double; any other stored type is left
				// unchanged.
				if (item.Value.GetType() == typeof(double))
				{
					try
					{
						item.Value = ((double)item.Value) + increment;
					}
					catch (OverflowException)
					{
						item.Value = 0.0;
					}
				}
			}
		}

		/// <summary>
		/// The first value for a key, or a value that replaces an item of another type, is stored
		/// as is and returns. Otherwise the smaller value wins: stored 5 with value 3 gives 3, with
		/// value 7 stays 5. A stored non-double value throws.
		/// </summary>
		public void SetMinValue(string key, double value, string unit = null)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItemMin(key, value, unit);
					m_Values.Add(key, item);
					return;
				}
				if (item.GetType() != typeof(ValueItemMin))
				{
					item = new ValueItemMin(key, value, unit);
					m_Values.Remove(key);
					m_Values.Add(key, item);
					return;
				}
				item.Unit = unit;
				if (item.Value.GetType() != typeof(double))
				{
					throw new ArgumentException("Not compatible stored value type: " + item.Value.GetType()?.ToString());
				}
				if (
					value < (double)item.Value
					)
				{
					item.Value = value;
				}
			}
		}

		/// <summary>
		/// Mirror of SetMinValue keeping the larger value: stored 5 with value 7 gives 7, with
		/// value 3 stays 5.
		/// </summary>
		public void SetMaxValue(string key, double value, string unit = null)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItemMax(key, value, unit);
					m_Values.Add(key, item);
					return;
				}
				if (item.GetType() != typeof(ValueItemMax))
				{
					item = new ValueItemMax(key, value, unit);
					m_Values.Remove(key);
					m_Values.Add(key, item);
					return;
				}
				item.Unit = unit;
				if (item.Value.GetType() != typeof(double))
				{
					throw new ArgumentException("Not compatible stored value type: " + item.Value.GetType()?.ToString());
				}
				if (
					value > (double)item.Value
					)
				{
					item.Value = value;
				}
			}
		}

		/// <summary>
		/// Types are matched exactly, so values such as float, short or decimal are rejected.
		/// </summary>
		static Type[] m_AllowedValueTypes = { typeof(int), typeof(long), typeof(double), typeof(string), typeof(DateTime) };

		/// <summary>
		/// Throws on null or on a type not in the allowed list; it never returns false.
		/// </summary>
		private bool CheckValue(object value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}

			bool ok = false;
			foreach (Type t in m_AllowedValueTypes)
			{
				if (t == value.GetType())
				{
					ok = true;
					break;
				}
			}
			if (!ok)
			{
				throw new ArgumentException("Not compatible type: " + value.GetType()?.ToString());
			}

			return true;
		}

		/// <summary>
		/// Builds a ServerInfo snapshot under the lock. Items whose Value is null are left out of
		/// the snapshot but still age out like the others.
		/// </summary>
		public ServerInfo GetInfo()
		{
			ServerInfo info = new ServerInfo(m_Id, m_DataSource);

			lock (m_Values)
			{
				List<ValueItem> obsolets = new List<ValueItem>();

				foreach (ValueItem item in m_Values.Values)
				{
					if (
						item.Value != null
						)
					{
						// Invariant culture keeps the text form independent of the server locale,
						// so 1.5 is always written "1.5".
						info.MonitoredValues.Add(
							new MonitoredValue(
								item.Id,
								item.Value.GetType().FullName,
								string.Format(CultureInfo.InvariantCulture, "{0}", item.Value),
								item.Value,
								item.Unit
							)
						);
					}
					// An item expires once its last set time plus the maximum age is in the past;
					// with the default 7 days that means no update for 7 days and 17 hours.
					if (
						item.LastTimeValueSet.Add(m_MaxItemAge) < DateTime.UtcNow
						)
					{
						obsolets.Add(item);
					}
				}

				// Expired items are removed only after the enumeration, because changing a
				// dictionary while enumerating it throws.
				foreach (ValueItem item in obsolets)
				{
					// Also takes rate items off the sampling list so the timer and loop stop
					// updating them.
					DeleteRateItem_NeedToLock(item);
					m_Values.Remove(item.Id);
				}
			}
			return info;
		}

		#region Implementation of IDispose
		private Boolean m_Disposed;
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Only the first call does any work; later calls are ignored.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			if (!m_Disposed)
			{
				if (disposing)
				{
					DisposeRatItem();
				}

				m_Disposed = true;
			}
		}
		#endregion

		#region Rate stores
		private List<IValueItemRate> m_RatingValues;
		private System.Timers.Timer m_SampleTimer;
		private DateTime m_NextRecountSamples;
		private TimeSpan m_MaxItemAge;

		/// <summary>
		/// The rate list must exist before the timer starts, because its handler runs on a pool
		/// thread and reads the list at once. The next recount time and the cancellation source are
		/// set before the cold task is started, since the loop reads both.
		/// </summary>
		private void InitalizeRateStore(double sampleIntervalMiliseconds)
		{
			m_RatingValues = new List<IValueItemRate>();

			m_SampleTimer = new System.Timers.Timer();
			m_SampleTimer.Elapsed += new ElapsedEventHandler(SampleMaker);
			m_SampleTimer.Interval = sampleIntervalMiliseconds;
			m_SampleTimer.AutoReset = true;
			m_SampleTimer.Start();

			m_NextRecountSamples = DateTime.UtcNow + m_RecountSamplesInterval;
			m_InfinityLoopTaskCancelToken = new CancellationTokenSource();
			m_InfinityLoopTask = RecountSamplesRateMinute_InfinityLoop();
			m_InfinityLoopTask.Start();
		}

		#region Set rated value
		/// <summary>
		/// Counts increments per 60-second window. A unit gets a single "/min" suffix, so "req" and
		/// "req/min" both become "req/min"; a null or empty unit stays null. RemoveValues then
		/// returns the same item with its unit refreshed, or swaps in a new rate item if the key
		/// held another type.
		/// </summary>
		public void CalculateRateMinute(string key, double increment, string unit = null)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItemRate(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit.Replace("/min", "") + "/min");
					m_Values.Add(key, item);
					m_RatingValues.Add((IValueItemRate)item);
				}
				item = RemoveValues(key, item, () =>
				{
					return new ValueItemRate(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit.Replace("/min", "") + "/min");
				}, unit);
				(item as ValueItemRate).RateIt(increment);
			}
		}

		/// <summary>
		/// Same flow as CalculateRateMinute, with "uniqueValues/min" as the default unit.
		/// </summary>
		public void CalculateUniqueValueRateMinute(string key, string value, string unit = null)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItemRateUnique(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? "uniqueValues/min" : unit.Replace("/min", "") + "/min");
					m_Values.Add(key, item);
					m_RatingValues.Add((IValueItemRate)item);
				}
				item = RemoveValues(key, item, () =>
				{
					return new ValueItemRateUnique(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? "uniqueValues/min" : unit.Replace("/min", "") + "/min");
				}, unit);
				(item as ValueItemRateUnique).RateIt(value);
			}
		}

		/// <summary>
		/// Same flow; the unit is kept as given, with no "/min" suffix.
		/// </summary>
		public void CalculateMaxValueRateMinute(string key, double value, string unit = null)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItemRateMax(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit);
					m_Values.Add(key, item);
					m_RatingValues.Add((IValueItemRate)item);
				}
				item = RemoveValues(key, item, () =>
				{
					return new ValueItemRateMax(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit);
				}, unit);
				(item as ValueItemRateMax).RateIt(value);
			}
		}

		/// <summary>
		/// Same flow; the unit is kept as given.
		/// </summary>
		public void CalculateAverageValueRateMinute(string key, double value, string unit = null)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItemRateAverage(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit);
					m_Values.Add(key, item);
					m_RatingValues.Add((IValueItemRate)item);
				}
				item = RemoveValues(key, item, () =>
				{
					return new ValueItemRateAverage(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit);
				}, unit);
				(item as ValueItemRateAverage).RateIt(value);
			}
		}

		/// <summary>
		/// The "as T" test lets an item of type T or a subtype through unchanged except for its
		/// unit. Any other item is replaced by the creator's result in the dictionary, and every
		/// rate-list entry with the same Id is removed before the new one is added, so each key is
		/// sampled once. Unit rules for a kept item match those used when creating it. The final
		/// throw fires only when the creator's result is not a T.
		/// </summary>
		private T RemoveValues<T>(string key, ValueItem item, Func<T> creator, string unit) where T : ValueItem
		{
			var ret = item as T;
			if (ret == null)
			{
				item = creator();
				m_Values.Remove(key);
				m_Values.Add(key, item);
				// Removes the rate entry of this key from the sampling list, and then adds the new
				// item.
				for (int i = 0; i < m_RatingValues.Count; i++)
				{
					if (
						(m_RatingValues[i] as ValueItem)?.Id == key
						)
					{
						m_RatingValues.RemoveAt(i);
						// Steps back so the entry that moved into this index is also checked.
						i--;
					}
				}
				m_RatingValues.Add((IValueItemRate)item);
				ret = item as T;
			}
			else if (
				item.GetType() == typeof(ValueItemRateWeightedAverage) ||
				item.GetType() == typeof(ValueItemRateMedian) ||
				item.GetType() == typeof(ValueItemRateAverage) ||
				item.GetType() == typeof(ValueItemRateMax)
				)
			{
				item.Unit = string.IsNullOrEmpty(unit) ? null : unit;
			}
			else if (item.GetType() == typeof(ValueItemRateLossRate))
			{
				item.Unit = string.IsNullOrEmpty(unit) ? "%/min" : unit;
			}
			else if (item.GetType() == typeof(ValueItemRateUnique))
			{
				item.Unit = string.IsNullOrEmpty(unit) ? "uniqueValues/min" : unit.Replace("/min", "") + "/min";
			}
			else if (item.GetType() == typeof(ValueItemRate))
			{
				item.Unit = string.IsNullOrEmpty(unit) ? null : unit.Replace("/min", "") + "/min";
			}

			if (ret == null)
			{
				throw new ArgumentException("Internal error, this key is not rate type: " + key);
			}

			return ret;
		}
		/// <summary>
		/// Same flow, passing both the value and its weight; the unit is kept as given.
		/// </summary>
		public void CalculateWeightedAverageValueRateMinute(string key, double value, double weight, string unit = null)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItemRateWeightedAverage(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit);
					m_Values.Add(key, item);
					m_RatingValues.Add((IValueItemRate)item);
				}
				item = RemoveValues(key, item, () =>
				{
					return new ValueItemRateWeightedAverage(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit);
				}, unit);
				(item as ValueItemRateWeightedAverage).RateIt(value, weight);
			}
		}

		/// <summary>
		/// Same flow; the unit is kept as given.
		/// </summary>
		public void CalculateMedianValueRateMinute(string key, double value, string unit = null)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItemRateMedian(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit);
					m_Values.Add(key, item);
					m_RatingValues.Add((IValueItemRate)item);
				}
				item = RemoveValues(key, item, () =>
				{
					return new ValueItemRateMedian(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit);
				}, unit);
				(item as ValueItemRateMedian).RateIt(value);
			}
		}

		/// <summary>
		/// Same flow, passing both values, with "%/min" as the default unit.
		/// </summary>
		public void CalculateLossRateMinute(string key, double valueS, double valueC, string unit = null)
		{
			lock (m_Values)
			{
				ValueItem item;
				if (!m_Values.TryGetValue(key, out item))
				{
					item = new ValueItemRateLossRate(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? "%/min" : unit);
					m_Values.Add(key, item);
					m_RatingValues.Add((IValueItemRate)item);
				}
				item = RemoveValues(key, item, () =>
				{
					return new ValueItemRateLossRate(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? "%/min" : unit);
				}, unit);
				(item as ValueItemRateLossRate).RateIt(valueS, valueC);
			}
		}
		#endregion

		/// <summary>
		/// Timer handler. The lock keeps sampling from interleaving with setters and recounts, and
		/// every item gets the same UTC signal time as its sample stamp.
		/// </summary>
		private void SampleMaker(object sender, ElapsedEventArgs e)
		{
			lock (m_Values)
			{
				DateTime utcElapsedTime = e.SignalTime.ToUniversalTime();
				for (int i = 0; i < m_RatingValues.Count; i++)
				{
					m_RatingValues[i].SampleMaker(sender, utcElapsedTime);
				}
			}
		}

		CancellationTokenSource m_InfinityLoopTaskCancelToken;
		Task m_InfinityLoopTask;
		/// <summary>
		/// Each pass waits until the scheduled time, then moves the schedule forward by exactly one
		/// interval instead of from the current time, so recounts stay on a one-second grid. If a
		/// pass runs late the delay is not positive and the next pass starts at once to catch up.
		/// Example: next recount at t+1000 ms and now t+300 ms gives a 700 ms wait. Cancellation is
		/// checked only at the top of the loop.
		/// </summary>
		Task RecountSamplesRateMinute_InfinityLoop()
		{
			return new Task(() =>
			{
				while (!m_InfinityLoopTaskCancelToken.IsCancellationRequested)
				{
					int delay = (int)(m_NextRecountSamples - DateTime.UtcNow).TotalMilliseconds;
					if (delay > 0)
					{
						Task.Delay(delay).Wait();
					}
					m_NextRecountSamples += m_RecountSamplesInterval;

					DateTime utcElapsedTime = DateTime.UtcNow;
					lock (m_Values)
					{
						for (int i = 0; i < m_RatingValues.Count; i++)
						{
							m_RatingValues[i].RecountSamplesRateMinute(utcElapsedTime);
						}
					}
				}
			}, m_InfinityLoopTaskCancelToken.Token);
		}

		/// <summary>
		/// The caller must already hold the lock on m_Values; items that are not rate items are
		/// ignored.
		/// </summary>
		private void DeleteRateItem_NeedToLock(ValueItem item)
		{
			if (
				typeof(IValueItemRate).IsAssignableFrom(item.GetType())
				)
			{
				m_RatingValues.Remove((IValueItemRate)item);
			}
		}

		/// <summary>
		/// Unhooks, stops and disposes the timer, then cancels the loop and polls its status every
		/// 50 ms. After 20 polls, about one second, it throws with the current status; otherwise
		/// the task is disposed and cleared.
		/// </summary>
		private void DisposeRatItem()
		{
			if (m_SampleTimer != null)
			{
				m_SampleTimer.Elapsed -= new ElapsedEventHandler(SampleMaker);
				m_SampleTimer.Stop();
				m_SampleTimer.Dispose();
			}

			m_InfinityLoopTaskCancelToken.Cancel();

			if (m_InfinityLoopTask != null)
			{
				int i = 0;
				while (
					m_InfinityLoopTask.Status != TaskStatus.RanToCompletion &&
					m_InfinityLoopTask.Status != TaskStatus.Faulted &&
					m_InfinityLoopTask.Status != TaskStatus.Canceled
					)
				{
					if (i == 20)
					{
						throw new Exception("Dispose rate item can not be called. Task is in state " + m_InfinityLoopTask.Status.ToString());
					}
					Task.Delay(50).Wait();
					i++;
				}
				m_InfinityLoopTask.Dispose();
				m_InfinityLoopTask = null;
			}
		}
		#endregion

		/// <summary>
		/// Also serves as the lock object for every item and rate-list access.
		/// </summary>
		private Dictionary<string, ValueItem> m_Values;
	}
}
