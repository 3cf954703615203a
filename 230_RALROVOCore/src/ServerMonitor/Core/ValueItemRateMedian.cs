/*
 * Reports a median over a sliding time window. RateIt collects raw values, and SampleMaker reduces
 * them to their median and stores it with a timestamp and the count of values it came from.
 * Reading Value or calling RecountSamplesRateMinute drops expired samples and takes a median of
 * the stored medians, each weighted by its count. The result approximates the median of all raw
 * values in the window but is not always equal to it.
 */
using RALROVO.Core.ServerMonitor.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRateMedian : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;
        private object m_Value;
        private List<double> m_SubValue;
        /// <summary>
        /// Each sample holds the period's median, its time, and the number of raw values behind it.
        /// </summary>
        private List<Tuple<double, DateTime, int>> m_Samples;


        public ValueItemRateMedian(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }

            m_RateInterval = rateInterval;
            Value = 0d;
            ResetSubValue();
            m_Samples = new List<Tuple<double, DateTime, int>>();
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
                return m_Value;
            }

            set
            {
                m_Value = value;
            }
        }

        private void RecountRate()
        {
            if (m_Samples.Count > 0)
            {
                DateTime minSampleElapsedTime = DateTime.UtcNow - m_RateInterval;
                m_Samples.RemoveAll(x => x.Item2 < minSampleElapsedTime);
            }

            double median = 0;
            if (m_Samples.Count > 0)
            {
                int totalCount = 0;
                foreach (var item in m_Samples)
                {
                    totalCount += item.Item3;
                }
                // The list is sorted and kept sorted by value, so time order is lost after the
                // first recount. Expiry therefore checks the time of every sample.
                m_Samples = m_Samples.OrderBy(x => x.Item1).ToList();
                // This is the middle position in the samples when each is expanded by its count.
                // Example: counts of 2 and 3 give 5 positions and index 2, which is an exact
                // position. Counts of 2 and 2 give index 1.5, so positions 1 and 2 are averaged.
                double idnex = (totalCount - 1) / 2.0;

                if ((idnex % 1) == 0)
                {
                    if (TryGetSampleOnNumberIndex((int)idnex, out Tuple<double, DateTime, int> sample))
                    {
                        median = sample.Item1;
                    }
                }
                else
                {
                    if (TryGetSampleOnNumberIndex((int)(Math.Floor(idnex)), out Tuple<double, DateTime, int> sample1) &&
                        TryGetSampleOnNumberIndex((int)(Math.Ceiling(idnex)), out Tuple<double, DateTime, int> sample2))
                    {
                        median = (sample1.Item1 + sample2.Item1) / 2.0;
                    }
                }
            }
            m_Value = median;
        }

        /// <summary>
        /// Finds the sample that covers a position in the count-expanded list by adding counts in
        /// sorted order until the sum passes the position. Example: with counts of 2 then 3 and
        /// position 2, the sum reaches 2 after the first sample, which is not past 2, so the second
        /// sample is returned.
        /// </summary>
        private bool TryGetSampleOnNumberIndex(int targetIndex, out Tuple<double, DateTime, int> result)
        {

            result = m_Samples[0];
            // Position 0 always falls in the first sample, because every stored count is at least
            // one.
            if (targetIndex == 0) { return true; }

            int sumIndex = 0;
            foreach(var item in m_Samples)
            {
                sumIndex += item.Item3;
                result = item;
                if (sumIndex > targetIndex)
                {
                    return true;
                }
            }

            if (sumIndex == targetIndex) //on __|__ border like [0,1][2|3][4,5...]  targetIndex == 2, sumIndex == 2
            {
                return true;
            }

            return false;
        }

        private void ResetSubValue()
        {
            m_SubValue = new List<double>();
        }

        public void SampleMaker(DateTime elapsedUtcTime)
        {
            // Nothing is stored for a period with no values, so such periods do not pull the
            // median toward zero.
            if (m_SubValue.Count > 0)
            {
                m_SubValue.Sort();
                // Example: sorted values 1, 4, 9 and 10 give index 1.5, so the stored median is (4
                // + 9) / 2 = 6.5 with a count of 4.
                double idnex = (m_SubValue.Count - 1) / 2.0;
                if ((idnex % 1) == 0)
                {
                    m_Samples.Add(new Tuple<double, DateTime, int>(m_SubValue[(int)idnex], elapsedUtcTime, m_SubValue.Count));
                }
                else
                {
                    m_Samples.Add(new Tuple<double, DateTime, int>((m_SubValue[(int)(Math.Floor(idnex))] + m_SubValue[(int)(Math.Ceiling(idnex))]) / 2.0, elapsedUtcTime, m_SubValue.Count));
                }
                ResetSubValue();
            }
        }

        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            RecountRate();
        }
    }
}
