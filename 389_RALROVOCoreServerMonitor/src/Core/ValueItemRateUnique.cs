/*
 * Counts how many distinct string keys were reported within the rate interval. RateIt stamps each
 * key with the current UTC time, and RecountSamplesRateMinute evicts keys whose last stamp is
 * older than the interval and publishes the remaining count; SampleMaker does nothing here.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Monitors the count of different values for a specified time
    /// </summary>
    public class ValueItemRateUnique : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;

        private object m_Value;

        /// <summary>
        /// Maps each key to the UTC time it was last reported; a repeated key only refreshes its
        /// time, so each key counts once.
        /// </summary>
        private Dictionary<string, DateTime> m_CounterUniqueKeys;

        /// <summary>
        /// Unique rate measurement
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="rateInterval">Interval for count the unique keys</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItemRateUnique(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }
            m_RateInterval = rateInterval;
            Value = 0.0;
            m_CounterUniqueKeys = new Dictionary<string, DateTime>();
        }

        /// <summary>
        /// The matter in that this method add value to unique values counter
        /// </summary>
        /// <param name="value">Value</param>
        public void RateIt(string value)
        {
            // A null key makes the dictionary throw ArgumentNullException.
            if (m_CounterUniqueKeys.ContainsKey(value))
            {
                m_CounterUniqueKeys[value] = DateTime.UtcNow;
            }
            else
            {
                m_CounterUniqueKeys.Add(value, DateTime.UtcNow);
            }
            SetLastTimeValueSet();
        }

        public override object Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }
        
        /// <summary>
        /// No per-sample state is kept, because each key carries its own timestamp.
        /// </summary>
        public void SampleMaker(object sender, DateTime elapsedUtcTime)
        {
        }

        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            DateTime thresholdTime = DateTime.UtcNow - m_RateInterval;
            // Expired keys are gathered first and removed afterwards, since a Dictionary cannot be
            // changed while it is being enumerated.
            List<string> rabish = new List<string>();
            foreach (KeyValuePair<string, DateTime> counter in m_CounterUniqueKeys)
            {
                if (counter.Value < thresholdTime)
                {
                    rabish.Add(counter.Key);
                }
            }
            foreach (string key in rabish)
            {
                m_CounterUniqueKeys.Remove(key);
            }
            // Stores an int count, while the constructor starts the value as the double 0.0.
            // Example: keys a and b reported 10 s ago and c reported 90 s ago, with a 60 s
            // interval, leave a value of 2.
            m_Value = m_CounterUniqueKeys.Count;
        }
    }
}
