/*
 * Approximates the median of the values reported within the rate interval. RateIt collects raw
 * values. Each SampleMaker call sorts them, stores their median as one sample together with the
 * time and the number of values, and clears the list. Reading Value or calling
 * RecountSamplesRateMinute drops expired samples, orders the rest by their median, and takes the
 * middle of that sequence, where each sample fills as many positions as the values it summarised.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRateMedian : ValueItem, IValueItemRate
    {
      private TimeSpan m_RateInterval;
      private object m_Value;

      // daný interval se rozdělí na x častí, v každé z nich se vypočte median, poté se vypočte dle mediánů celkový medián hodnot
      private List<double> m_SubValue;
      /// <summary>
      /// Kept oldest first because SampleMaker appends them in tick order, which lets RecountRate
      /// trim expired entries from the front.
      /// </summary>
      private List<Tuple<double, DateTime, int>> m_Samples; // value, time of creation, occurences of sumbValue


      public ValueItemRateMedian(string id, TimeSpan rateInterval, string unit)
        : base(id)
      {
        if (rateInterval.TotalMilliseconds < 1000)
          throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");

        this.m_RateInterval = rateInterval;
        this.Value = 0d;
        this.Unit = unit;
        this.ResetSubValue();
        this.m_Samples = new List<Tuple<double, DateTime, int>>();
      }

      public void RateIt(double value)
      {
        m_SubValue.Add(value);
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

        // Stays 0 when no samples remain or a position lookup fails.
        double median = 0;

        // recount from rested samples
        if (m_Samples.Count > 0)
        {
          //find total sample counter
          int sampleCounter = 0;
          foreach (Tuple<double, DateTime, int> item in m_Samples)
          {
            sampleCounter += item.Item3;
          }

          // setup ordering and find mid key range index
          List<Tuple<double, DateTime, int>> orderedSamples =
            m_Samples.OrderBy(x => x.Item1).ToList();

          // Zero-based middle position of the weighted sequence: a total of 5 gives 2.0, one exact
          // middle; a total of 4 gives 1.5, meaning the average of positions 1 and 2.
          double midKeyRangeDb = ((double)sampleCounter - 1) / (double)2;
          double midDec = midKeyRangeDb % 1;

          if (midDec == 0)
          {
            // odd
            Tuple<double, DateTime, int> sample;
            // Example: ordered samples (median 3, count 2) and (median 7, count 3) give a total of
            // 5 and a midpoint of 2; the running counts are 2 and then 5, so position 2 falls in
            // the second sample and the result is 7.
            if (TryGetSampleOnNumberIndex(orderedSamples, (int)midKeyRangeDb, out sample))
              median = sample.Item1;
          }
          else
          {
            // even
            Tuple<double, DateTime, int> sampleFromIndex;
            if (TryGetSampleOnNumberIndex(orderedSamples, (int)Math.Floor(midKeyRangeDb), out sampleFromIndex))
            {
              Tuple<double, DateTime, int> sampleToIndex;
              if (TryGetSampleOnNumberIndex(orderedSamples, (int)Math.Ceiling(midKeyRangeDb), out sampleToIndex))
              {
                median = (sampleFromIndex.Item1 + sampleToIndex.Item1) / 2;
              }
            }
          }
        }

        this.m_Value = median;
      }


      /// <summary>
      /// Finds the sample that covers a zero-based position in the sequence where each sample is
      /// repeated Item3 times, by adding up the counts in order and returning the first sample
      /// whose running total passes the position. Position 0 always maps to the first sample. The
      /// list must not be empty, because samples[0] is read first; RecountRate only calls this
      /// after checking that samples exist.
      /// </summary>
      private bool TryGetSampleOnNumberIndex(List<Tuple<double, DateTime, int>> samples, int targetIndex, out Tuple<double, DateTime, int> result)
      {
        result = samples[0];
        if (targetIndex == 0)
          return true;

        int processedIndex = 0;
        foreach (Tuple<double, DateTime, int> item in samples)
        {
          processedIndex += item.Item3;
          result = item;

          if (processedIndex > targetIndex)
            return true;
        }

        if (processedIndex == targetIndex)
          return true;

        return false;
      }

      private void ResetSubValue()
      {
        this.m_SubValue = new List<double>();
      }

      public void SampleMaker(object sender, DateTime elapsedUtcTime)
      {
        // Periods with no values add no sample, so idle periods do not pull the median toward 0.
        if (m_SubValue.Count > 0)
        {
          m_SubValue.Sort();
          // Same midpoint rule as in RecountRate, applied to the sorted raw values: [1, 4, 9, 10]
          // gives 1.5, so the stored median is (4 + 9) / 2 = 6.5 with a count of 4.
          double midKeyRangeDb = ((double)m_SubValue.Count - 1) / (double)2;
          double midDec = midKeyRangeDb % 1;

          if (midDec == 0)
          {
            // odd
            m_Samples.Add(new Tuple<double, DateTime, int>(
              m_SubValue[(int)midKeyRangeDb], elapsedUtcTime, m_SubValue.Count));
          }
          else
          {
            // even
            m_Samples.Add(new Tuple<double, DateTime, int>(
              (m_SubValue[(int)Math.Floor(midKeyRangeDb)] +
              m_SubValue[(int)Math.Ceiling(midKeyRangeDb)]) / (double)2,
              elapsedUtcTime, m_SubValue.Count));
          }

          // Raw values are cleared only after a sample has been stored, so each value counts in
          // exactly one sample.
          this.ResetSubValue();
        }
      }

      public void RecountSamplesRateMinute(object sender, DateTime elapsedUtcTime)
      {
        this.RecountRate();
      }
    }
}
