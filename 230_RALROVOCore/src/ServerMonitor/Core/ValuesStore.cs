/*
 * Keeps named monitoring values in memory and reports them as a ServerInfo snapshot. Plain values
 * are set, incremented, or kept as a running minimum or maximum. Rate values live in items that
 * are also listed in m_RatingValues; a timer gives every rate item a sample at a fixed interval,
 * and a background task recounts them once a minute. Every method that reads or changes values,
 * the timer callback and the task all lock on m_Values, so that one lock guards both the
 * dictionary and the rate list. The constructor starts the timer and the task at once.
 */
using RALROVO.Core.ServerMonitor.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValuesStore : IMonitoredDataProvider
    {
        private readonly string m_Id;
        private readonly string m_DataSource;
        /// <summary>
        /// Keyed by value name; each key keeps whatever kind of ValueItem first created it.
        /// </summary>
        private readonly Dictionary<string, ValueItem> m_Values;

        /// <summary>
        /// Holds only the rate items, which are also in m_Values, so the timer and the minute loop
        /// can reach them without scanning the dictionary.
        /// </summary>
        private List<IValueItemRate> m_RatingValues;

        /// <summary>
        /// Kept in a field so the timer stays referenced and is not garbage-collected while the
        /// store is alive.
        /// </summary>
        private Timer m_SampleTimer;
        private DateTime m_NextRecountSamples;
        private Task m_InfinityLoopTask;

        /// <summary>
        /// CheckValue compares types for equality, so only these exact five types pass.
        /// </summary>
        private static Type[] m_AllowedValueTypes = new Type[] { typeof(int), typeof(long), typeof(double), typeof(string), typeof(DateTime) };

        public string Id { get { return m_Id; } }

        public string DataSource { get { return m_DataSource; } }

        /// <summary>
        /// Inside ValuesStore, this nested type takes precedence over the imported generic
        /// KeyValuePair.
        /// </summary>
        public struct KeyValuePair
        {
            public string Key;
            public object Value;
            public string Unit;

            public KeyValuePair (string key, object value)
            {
                Key = key;
                Value = value;
                // The two-argument form uses an empty unit, which SetValues passes on when it
                // creates an item.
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
                // Formats as "cpu:42(%)", or as "cpu:42" when no unit is set.
                return string.Format("{0}:{1}{2}", Key, Value, string.IsNullOrEmpty(Unit) ? string.Empty : string.Format("({0})", Unit));
            }
        }

        /// <summary>
        /// Uses a 50 ms sample interval, so the timer fires 20 times a second.
        /// </summary>
        public ValuesStore(string id, string dataSource = null)
            : this(id, 50, dataSource)
        {
        }

        public ValuesStore(string id, double sampleIntervalMiliseconds, string dataSource = null)
        {
            m_Id = id;
            m_DataSource = dataSource;
            m_Values = new Dictionary<string, ValueItem>();

            // Starts the sampling timer and the minute loop before the constructor returns.
            InitalizeRateStore(TimeSpan.FromMilliseconds(sampleIntervalMiliseconds));
        }

        public void SetMetadata(string key, string unit)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                // Creates an entry with no value, which GetInfo leaves out until a value is set;
                // an existing entry only gets the new unit.
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    valueItem = new ValueItem(key);
                    m_Values.Add(key, valueItem);
                }
                valueItem.Unit = unit;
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

        private void SetValuePrivate(string key, object value, string unit)
        {
            // The check runs before the lock, so a null string throws ArgumentNullException and
            // nothing is stored.
            CheckValue(value);
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    // The unit is used only when the key is first created; later calls with a
                    // different unit leave it unchanged.
                    valueItem = new ValueItem(key, unit);
                    m_Values.Add(key, valueItem);
                }
                // The new value replaces the old one whatever its type, so a key can switch from a
                // double to a string.
                valueItem.Value = value;
            }
        }

        public void SetValues(KeyValuePair[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            // Every value is checked before anything is written, so one bad entry rejects the
            // whole batch.
            for (int i = 0; i < data.Length; i++)
            {
                CheckValue(data[i].Value);
            }
            lock (m_Values)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    ValueItem valueItem;
                    if (!m_Values.TryGetValue(data[i].Key, out valueItem))
                    {
                        // If a key appears twice in the batch, the later value wins.
                        valueItem = new ValueItem(data[i].Key, data[i].Unit);
                        m_Values.Add(data[i].Key, valueItem);
                    }
                    valueItem.Value = data[i].Value;
                }
            }
        }

        public void IncrementValue(string key, double increment, string unit = null)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    valueItem = new ValueItem(key, 0d, unit);
                    m_Values.Add(key, valueItem);
                }

                // An entry made by SetMetadata has no value yet, so it starts from 0.
                if (valueItem.Value == null)
                {
                    valueItem.Value = 0d;
                }
                // Only a stored double is changed; a key that holds an int set through SetValue,
                // for example 5, stays at 5.
                if (valueItem.Value.GetType() == typeof(double))
                {
                    try
                    {
                        valueItem.Value = (double)valueItem.Value + increment;
                    }
                    catch (OverflowException)
                    {
                        valueItem.Value = 0d;
                    }
                }
            }
        }

        public void SetMinValue(string key, double value, string unit = null)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    // The first call stores its value as given, and later calls keep the smaller
                    // one, so 5, 3 and 4 leave 3.
                    valueItem = new ValueItem(key, value, unit);
                    m_Values.Add(key, valueItem);
                    return;
                }
                if (valueItem.Value != null && valueItem.Value.GetType() != typeof(double))
                {
                    // A key that holds a non-double, for example an int from SetValue, makes this
                    // throw instead of comparing.
                    throw new ArgumentException("Not compatible stored value type: " + valueItem.Value.GetType()?.ToString());
                }
                if (valueItem.Value == null || value < (double)valueItem.Value)
                {
                    valueItem.Value = value;
                }
            }
        }

        /// <summary>
        /// Mirrors SetMinValue but keeps the larger value, so 5, 8 and 6 leave 8.
        /// </summary>
        public void SetMaxValue(string key, double value, string unit = null)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    valueItem = new ValueItem(key, value, unit);
                    m_Values.Add(key, valueItem);
                    return;
                }
                if (valueItem.Value != null && valueItem.Value.GetType() != typeof(double))
                {
                    throw new ArgumentException("Not compatible stored value type: " + valueItem.Value.GetType()?.ToString());
                }
                if (valueItem.Value == null || value > (double)valueItem.Value)
                {
                    valueItem.Value = value;
                }
            }
        }

        /// <summary>
        /// Throws for every value it rejects, and otherwise returns true.
        /// </summary>
        private bool CheckValue(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException();
            }

            bool typeOk = false;
            foreach (Type type in m_AllowedValueTypes)
            {
                if (type == value.GetType())
                {
                    typeOk = true;
                    break;
                }
            }
            if (!typeOk)
            {
                throw new ArgumentException("Not compatible type: " + value.GetType()?.ToString());
            }

            return true;
        }

        public ServerInfo GetInfo()
        {
            // The ServerInfo is built outside the lock; the lock is held only while reading
            // m_Values.
            ServerInfo info = new ServerInfo(m_Id, m_DataSource);
            lock (m_Values)
            {
                foreach (ValueItem value in m_Values.Values)
                {
                    if (value.Value != null)
                    {
                        // Each value is reported with the full name of its runtime type, such as
                        // System.Double, and formatted with the invariant culture, so 1.5 becomes
                        // "1.5" in every locale.
                        info.MonitoredValues.Add(new MonitoredValue(value.Id, value.Value.GetType().FullName, string.Format(CultureInfo.InvariantCulture, "{0}", value.Value), value.Unit));
                    }
                }
            }
            return info;
        }

        private void InitalizeRateStore(TimeSpan sampleInterval)
        {
            // The rate list must exist before the timer can fire; the first tick comes one
            // interval after creation.
            m_RatingValues = new List<IValueItemRate>();

            m_SampleTimer = new Timer(SampleMaker, null, sampleInterval, sampleInterval);
            // Set before the task starts, because the task computes its first delay from it.
            m_NextRecountSamples = DateTime.UtcNow.AddMinutes(1);
            m_InfinityLoopTask = RecountSamplesRateMinute_InfinityLoop();
            // A task built with new Task does not run until Start, so this call is what launches
            // the minute loop on the thread pool.
            m_InfinityLoopTask.Start();
        }

        public void CalculateRateMinute(string key, double increment, string unit = null)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    // Rate items measure a 60-second window. A given unit gets a "/min" suffix, so
                    // "req" becomes "req/min", and a missing unit stays null.
                    valueItem = new ValueItemRate(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit + "/min");
                    m_Values.Add(key, valueItem);
                    m_RatingValues.Add((IValueItemRate)valueItem);
                }

                ValueItemRate item = valueItem as ValueItemRate;
                // A key that already holds an item which is not a ValueItemRate, such as a plain
                // value, throws here.
                if (item == null)
                {
                    throw new ArgumentException("Internal error, this key is not rate type: " + key);
                }
                item.RateIt(increment);
            }
        }

        public void CalculateUniqueValueRateMinute(string key, string value, string unit = null)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    // Unlike the other rate kinds, a missing unit here defaults to
                    // uniqueValues/min.
                    valueItem = new ValueItemRateUnique(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? "uniqueValues/min" : unit + "/min");
                    m_Values.Add(key, valueItem);
                    m_RatingValues.Add((IValueItemRate)valueItem);
                }
                ValueItemRateUnique item = valueItem as ValueItemRateUnique;
                if (item == null)
                {
                    throw new ArgumentException("Internal error, this key is not rate type: " + key);
                }
                item.RateIt(value);
            }
        }

        public void CalculateMaxValueRateMinute(string key, double value, string unit = null)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    valueItem = new ValueItemRateMax(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit + "/min");
                    m_Values.Add(key, valueItem);
                    m_RatingValues.Add((IValueItemRate)valueItem);
                }

                ValueItemRateMax item = valueItem as ValueItemRateMax;
                if (item == null)
                {
                    throw new ArgumentException("Internal error, this key is not rate type: " + key);
                }
                item.RateIt(value);
            }
        }

        public void CalculateAverageValueRateMinute(string key, double value, string unit = null)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    valueItem = new ValueItemRateAverage(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit + "/min");
                    m_Values.Add(key, valueItem);
                    m_RatingValues.Add((IValueItemRate)valueItem);
                }

                ValueItemRateAverage item = valueItem as ValueItemRateAverage;
                if (item == null)
                {
                    throw new ArgumentException("Internal error, this key is not rate type: " + key);
                }
                item.RateIt(value);
            }
        }

        public void CalculateWeightedAverageValueRateMinute(string key, double value, double weight, string unit = null)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    valueItem = new ValueItemRateWeightedAverage(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit + "/min");
                    m_Values.Add(key, valueItem);
                    m_RatingValues.Add((IValueItemRate)valueItem);
                }

                ValueItemRateWeightedAverage item = valueItem as ValueItemRateWeightedAverage;
                if (item == null)
                {
                    throw new ArgumentException("Internal error, this key is not rate type: " + key);
                }
                item.RateIt(value, weight);
            }
        }

        public void CalculateMedianValueRateMinute(string key, double value, string unit = null)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    valueItem = new ValueItemRateMedian(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? null : unit + "/min");
                    m_Values.Add(key, valueItem);
                    m_RatingValues.Add((IValueItemRate)valueItem);
                }

                ValueItemRateMedian item = valueItem as ValueItemRateMedian;
                if (item == null)
                {
                    throw new ArgumentException("Internal error, this key is not rate type: " + key);
                }
                item.RateIt(value);
            }
        }

        public void CalculateLossRateMinute(string key, double valueS, double valueC, string unit = null)
        {
            lock (m_Values)
            {
                ValueItem valueItem;
                if (!m_Values.TryGetValue(key, out valueItem))
                {
                    // The unit is used as given, with no /min suffix, and defaults to %/min.
                    valueItem = new ValueItemRateLossRate(key, new TimeSpan(0, 0, 60), string.IsNullOrEmpty(unit) ? "%/min" : unit);
                    m_Values.Add(key, valueItem);
                    m_RatingValues.Add((IValueItemRate)valueItem);
                }

                ValueItemRateLossRate item = valueItem as ValueItemRateLossRate;
                if (item == null)
                {
                    throw new ArgumentException("Internal error, this key is not rate type: " + key);
                }
                item.RateIt(valueS, valueC);
            }
        }

        private void SampleMaker(object state)
        {
            lock (m_Values)
            {
                // One timestamp is taken per tick and shared by every rate item, so all samples
                // from that tick line up.
                DateTime now = DateTime.UtcNow;
                for (int i = 0; i < m_RatingValues.Count; i++)
                {
                    m_RatingValues[i].SampleMaker(now);
                }
            }
        }

        private Task RecountSamplesRateMinute_InfinityLoop()
        {
            return new Task(() =>
            {
                while (true)
                {
                    // Each pass moves the target forward by exactly one minute, not from the
                    // current time, so the passes stay on a fixed grid. Started at t0, the loop
                    // wakes near t0+60 s; if it wakes 30 ms late, the next delay is about 59 970
                    // ms.
                    int delay = (int)(m_NextRecountSamples - DateTime.UtcNow).TotalMilliseconds;
                    // After a late pass the delay is zero or negative, so the wait is skipped and
                    // the loop catches up.
                    if (delay > 0)
                    {
                        Task.Delay(delay).Wait();
                    }
                    lock (m_Values)
                    {
                        // Advanced inside the lock and before recounting, so the next delay is
                        // measured from the new target.
                        m_NextRecountSamples = m_NextRecountSamples.AddMinutes(1);
                        DateTime now = DateTime.UtcNow;
                        for (int i = 0; i < m_RatingValues.Count; i++)
                        {
                            m_RatingValues[i].RecountSamplesRateMinute(now);
                        }
                    }
                }
            });
        }
    }
}
