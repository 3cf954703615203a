/*
 * Counts the distinct strings reported within the rate interval. RateIt records each key with the
 * current UTC time, or refreshes that time if the key is already known. Reading Value or calling
 * RecountSamplesRateMinute removes keys last seen before the start of the interval and reports how
 * many keys remain. SampleMaker does nothing, because the keys carry their own times.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRateUnique : ValueItem, IValueItemRate
    {
      private TimeSpan m_RateInterval;
      private object m_Value;

      /// <summary>
      /// Each key maps to the last UTC time it was reported; this map is the only state the result
      /// is computed from.
      /// </summary>
      Dictionary<string, DateTime> m_CounterUniqueKeys;

      public ValueItemRateUnique(string id, TimeSpan rateInterval, string unit)
        : base(id)
      {
        if (rateInterval.TotalMilliseconds < 1000)
          throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");

        this.m_RateInterval = rateInterval;
        this.Value = 0d;
        this.Unit = unit;
        this.m_CounterUniqueKeys = new Dictionary<string, DateTime>();
      }

      /// <summary>
      /// Repeated reports of a key only move its time forward, so a key counts once however often
      /// it appears.
      /// </summary>
      public void RateIt(string value)
      {
        if (m_CounterUniqueKeys.ContainsKey(value))
          m_CounterUniqueKeys[value] = DateTime.UtcNow;
        else
          m_CounterUniqueKeys.Add(value, DateTime.UtcNow);
      }

      public override object Value
      {
        get
        {
          RecountRate();
          return this.m_Value;
        }

        set
        {
          this.m_Value = value;
        }
      }

      private void RecountRate()
      {
        DateTime borderTime = DateTime.UtcNow - m_RateInterval;
        // Expired keys are collected first and removed after the loop, because removing entries
        // from a Dictionary while enumerating its Keys throws.
        List<string> keysToRemove= new List<string>();

        foreach (string key in m_CounterUniqueKeys.Keys)
        {
          if (m_CounterUniqueKeys[key] < borderTime)
            keysToRemove.Add(key);
        }

        foreach (string key in keysToRemove)
        {
          m_CounterUniqueKeys.Remove(key);
        }

        this.m_Value = m_CounterUniqueKeys.Count;
      }

      public void SampleMaker(object sender, DateTime elapsedUtcTime)
      {
      }

      public void RecountSamplesRateMinute(object sender, DateTime elapsedUtcTime)
      {
        this.RecountRate();
      }
    }
}
