/*
 * Reports the largest value seen within the rate interval. RateIt keeps the maximum since the last
 * sample, and each SampleMaker call stores that maximum with its time and resets it to 0. Reading
 * Value or calling RecountSamplesRateMinute drops samples older than the interval and returns the
 * largest one left.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRateMax : ValueItem, IValueItemRate
    {
      private TimeSpan m_RateInterval;
      private object m_Value;

      /// <summary>
      /// Maximum since the last SampleMaker call; because it restarts at 0, a period containing
      /// only negative values is stored as 0.
      /// </summary>
      private double m_SubValue;
      private List<Tuple<double, DateTime>> m_Samples;


      public ValueItemRateMax(string id, TimeSpan rateInterval, string unit)
        : base(id)
      {
        if (rateInterval.TotalMilliseconds < 1000)
          throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");

        this.m_RateInterval = rateInterval;
        this.Value = 0d;
        this.Unit = unit;
        this.ResetSubValue();
        this.m_Samples = new List<Tuple<double, DateTime>>();
      }

      public void RateIt(double value)
      {
        if (value > m_SubValue)
          m_SubValue = value;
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
        // recount old samples
        if (m_Samples.Count > 0)
        {
          DateTime borderTime = DateTime.UtcNow - m_RateInterval;

          while (m_Samples.Count > 0)
          {
            if (m_Samples[0].Item2 < borderTime)
              m_Samples.RemoveAt(0);
            else
              break;
          }
        }

        // recount from rested samples
        double maxValue = 0;
        // maxValue starts at 0, so the result is never negative and is 0 when no samples remain.
        for (int i = 0; i < m_Samples.Count; i++)
        {
          if (m_Samples[i].Item1 > maxValue)
            maxValue = m_Samples[i].Item1;
        }

        this.m_Value = maxValue;
      }

      private void ResetSubValue()
      {
        this.m_SubValue = 0;
      }

      public void SampleMaker(object sender, DateTime elapsedUtcTime)
      {
        // A sample is stored on every tick, even when no value arrived, in which case it carries
        // 0.
        m_Samples.Add(new Tuple<double, DateTime>(m_SubValue, elapsedUtcTime));
        this.ResetSubValue();
      }

      public void RecountSamplesRateMinute(object sender, DateTime elapsedUtcTime)
      {
        this.RecountRate();
      }
    }
}
