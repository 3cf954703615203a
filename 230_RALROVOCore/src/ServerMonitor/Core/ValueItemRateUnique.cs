/*
 * Counts distinct string keys seen within a sliding time window. RateIt records each key with the
 * current UTC time and overwrites the time of a repeated key. Reading Value or calling
 * RecountSamplesRateMinute removes keys last seen before the window and reports how many remain.
 * No periodic samples are kept, so SampleMaker does nothing.
 */
using RALROVO.Core.ServerMonitor.Core;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRateUnique : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;
        private object m_Value;
        private Dictionary<string, DateTime> m_CounterUniqueKeys;


        public ValueItemRateUnique(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }

            m_RateInterval = rateInterval;
            Value = 0d;
            m_CounterUniqueKeys = new Dictionary<string, DateTime>();
        }

        public void RateIt(string value)
        {
            // A repeated key counts once. Refreshing its time keeps it alive for a full interval
            // after its latest sighting.
            if (m_CounterUniqueKeys.ContainsKey(value))
            {
                m_CounterUniqueKeys[value] = DateTime.UtcNow;
            }
            else
            {
                m_CounterUniqueKeys.Add(value, DateTime.UtcNow);
            }
        }

        public override object Value
        {
            get
            {
                RecountRate();
                return m_Value;
            }

            set
            {
                m_Value = value;
            }
        }

        private void RecountRate()
        {
            DateTime minSampleElapsedTime = DateTime.UtcNow - m_RateInterval;
            List<string> removeList = new List<string>();

            // Keys are collected first and removed afterwards because a Dictionary cannot be
            // changed while its keys are being enumerated.
            foreach (string key in m_CounterUniqueKeys.Keys)
            {
                if (m_CounterUniqueKeys[key] < minSampleElapsedTime)
                {
                    removeList.Add(key);
                }
            }
            foreach (string key in removeList)
            {
                m_CounterUniqueKeys.Remove(key);
            }

            m_Value = m_CounterUniqueKeys.Count;
        }

        public void SampleMaker(DateTime elapsedUtcTime)
        {
            return;
        }

        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            RecountRate();
        }
    }
}
