/*
 * Turns a running counter into a per-interval rate. Callers add increments with RateIt, and each
 * SampleMaker call, driven by a timer, stores the counter with its time. Reading Value or calling
 * RecountSamplesRateMinute drops snapshots older than the interval and reports how far the counter
 * moved between the oldest and newest snapshot left.
 */
using System;

using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
  public class ValueItemRate : ValueItem, IValueItemRate
  {
    private TimeSpan m_RateInterval;
    /// <summary>
    /// The Value override reads and writes this field, not the one in ValueItem.
    /// </summary>
    private object m_Value;

    /// <summary>
    /// Cumulative total that sampling never resets; the rate comes only from differences between
    /// snapshots.
    /// </summary>
    private double m_Counter;
    private List<Tuple<double, DateTime>> m_Samples;

    public ValueItemRate(string id, TimeSpan rateInterval, string unit)
      : base(id)
    {
      // Intervals shorter than one second are refused with ArgumentException.
      if (rateInterval.TotalMilliseconds < 1000)
        throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");

      this.m_RateInterval = rateInterval;
      this.Value = 0d;
      this.Unit = unit;
      this.m_Counter = 0;
      this.m_Samples = new List<Tuple<double, DateTime>>();
    }

    public void RateIt(double increment)
    {
      try
      {
        m_Counter += increment;
      }
      catch (OverflowException)
      {
        m_Counter = 0;
      }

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
      double rate = 0;
      // With fewer than two snapshots left the rate is 0; for example, snapshots of 10 and 40
      // inside the window give 30.
      if (m_Samples.Count > 1)
      {
        // A newest snapshot below the oldest is treated as the counter wrapping at
        // double.MaxValue, and the distance across the wrap is reported.
        if (m_Samples[m_Samples.Count - 1].Item1 < m_Samples[0].Item1)
          rate = double.MaxValue - m_Samples[0].Item1 +
            m_Samples[m_Samples.Count - 1].Item1;
        else
          rate = m_Samples[m_Samples.Count - 1].Item1 - m_Samples[0].Item1;
      }

      this.m_Value = rate;
    }

    public void SampleMaker(object sender, DateTime elapsedUtcTime)
    {
      // Snapshots are appended in call order, which keeps them oldest first so RecountRate can
      // trim from the front.
      m_Samples.Add(new Tuple<double, DateTime>(m_Counter, elapsedUtcTime));
    }

    public void RecountSamplesRateMinute(object sender, DateTime elapsedUtcTime)
    {
      this.RecountRate();
    }
  }
}
