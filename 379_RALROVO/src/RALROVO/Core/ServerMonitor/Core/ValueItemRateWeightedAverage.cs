/*
 * Computes a weighted average of the values reported within the rate interval. RateIt adds value
 * times weight, and the weight, into running sums, and each SampleMaker call stores both sums with
 * the time and resets them. Reading Value or calling RecountSamplesRateMinute drops samples older
 * than the interval and divides the remaining sum of value times weight by the remaining sum of
 * weights.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRateWeightedAverage : ValueItem, IValueItemRate
    {
      private TimeSpan m_RateInterval;
      private object m_Value;

      /// <summary>
      /// Running sums for the current sample period; ResetSubValue clears them after each stored
      /// sample.
      /// </summary>
      private double m_SubValueXWeight;
      private double m_SubValueWeights;
      /// <summary>
      /// Item1 is the sum of value times weight, Item2 the sum of weights, and Item3 the sample
      /// time; entries are kept oldest first so RecountRate can trim from the front.
      /// </summary>
      private List<Tuple<double, double, DateTime>> m_Samples;


      public ValueItemRateWeightedAverage(string id, TimeSpan rateInterval, string unit)
        : base(id)
      {
        if (rateInterval.TotalMilliseconds < 1000)
          throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");

        this.m_RateInterval = rateInterval;
        this.Value = 0d;
        this.Unit = unit;
        this.ResetSubValue();
        this.m_Samples = new List<Tuple<double, double, DateTime>>();
      }

      /// <summary>
      /// Virtual so that derived items can change how values are weighted; ValueItemRateAverage
      /// always calls it with weight 1.
      /// </summary>
      public virtual void RateIt(double value, double weight)
      {
        m_SubValueXWeight += value * weight;
        m_SubValueWeights += weight;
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
            if (m_Samples[0].Item3 < borderTime)
              m_Samples.RemoveAt(0);
            else
              break;
          }
        }

        // recount from rested samples
        double weightedAverage = 0;
        double sampleSumsXWeight = 0;
        double sampleSumsWeights = 0;

        if (m_Samples.Count > 0)
        {
          for (int i = 0; i < m_Samples.Count; i++)
          {
            sampleSumsXWeight += m_Samples[i].Item1;
            sampleSumsWeights += m_Samples[i].Item2;
          }

          // A zero total weight leaves the result at 0 instead of dividing by zero.
          if (sampleSumsWeights > 0)
          {
            // Example: samples (20, 4) and (10, 1) give 30 / 5 = 6.
            weightedAverage = sampleSumsXWeight / sampleSumsWeights;
          }
        }

        this.m_Value = weightedAverage;
      }

      private void ResetSubValue()
      {
        this.m_SubValueXWeight = 0;
        this.m_SubValueWeights = 0;
      }

      public void SampleMaker(object sender, DateTime elapsedUtcTime)
      {
        // Periods with no positive total weight add no sample.
        if (this.m_SubValueWeights > 0)
        {
          m_Samples.Add(new Tuple<double, double, DateTime>(m_SubValueXWeight, m_SubValueWeights, elapsedUtcTime));
          this.ResetSubValue();
        }
      }

      public void RecountSamplesRateMinute(object sender, DateTime elapsedUtcTime)
      {
        this.RecountRate();
      }
    }
}
