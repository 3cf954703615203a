using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Evaluates the median of the rated values over a time interval
    /// </summary>
    public class ValueItemRateMedian : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;

        private object m_Value;

        /// <summary>
        /// Raw values rated during the current sampling period.
        /// </summary>
        private List<double> m_SubValue;

        /// <summary>
        /// The first value is the median of the sub values,
        /// the second the time the sample was made and the third the number of sub values in the sample
        /// </summary>
        private List<Tuple<double, DateTime, int>> m_Samples;

        /// <summary>
        /// Median item represents the median of a series of rated values.
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="rateInterval">Interval for calculate median from samples, time base is not monitor nominal interval,
        /// different value of nominal monitor interval and interval for median counting</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItemRateMedian(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }
            m_RateInterval = rateInterval;
            Value = 0.0;
            ResetSubValue();
            m_Samples = new List<Tuple<double, DateTime, int>>();
        }

        /// <summary>
        /// Registers the value to the list of sub values.
        /// </summary>
        public void RateIt(double value)
        {
            m_SubValue.Add(value);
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
        /// Treats the samples, in their current list order, as a flat run in which each sample
        /// repeats Item3 times, and finds the sample covering each target index. Index 0 always
        /// resolves to the first sample. Example: counts 2 and 3 put indices 0–1 in the first
        /// sample and 2–4 in the second.
        /// </summary>
        private Tuple<bool, bool> TryGetSampleOnNumberIndex(int targetIndex1, out Tuple<double, DateTime, int> result1, int targetIndex2, out Tuple<double, DateTime, int> result2)
        {
            result1 = m_Samples[0];
            result2 = m_Samples[0];

            bool result1find = false;
            bool result2find = false;
            if (targetIndex1 == 0)
            {
                result1find = true;
            }
            if (targetIndex2 == 0)
            {
                result2find = true;
            }
            if (!result1find || !result2find)
            {
                int index = 0;
                foreach (var sample in m_Samples)
                {
                    index += sample.Item3;

                    if (!result1find && index > targetIndex1)
                    {
                        result1 = sample;
                        result1find = true;
                    }

                    if (!result2find && index > targetIndex2)
                    {
                        result2 = sample;
                        result2find = true;
                    }

                    if (result1find && result2find)
                    {
                        break;
                    }
                }

                // After the loop, the index can equal the target only when the target equals the
                // total count.
                if (!result1find && index == targetIndex1)
                {
                    result1find = true;
                }

                if (!result2find && index == targetIndex2)
                {
                    result2find = true;
                }
            }
            return new Tuple<bool, bool>(result1find, result2find);
        }

        private void ResetSubValue()
        {
            m_SubValue = new List<double>();
        }

        public void SampleMaker(object sender, DateTime elapsedUtcTime)
        {
            // subvalue must be set to median of nominal monitor interval
            if (m_SubValue.Count > 0)
            {
                // the value One used here took into account cpu values are not so extreme
                // median = odd number have a single figure, a pair of different computation than a regular odd  (see wikipedia)
                // the odd number medium = [number of record - 1] / 2 
                // se if the result is equal to integer
                // if yes, average values of the second and third on a position in the list
                m_SubValue.Sort();

                // Example: 4 values give 1.5, so the mean of positions 1 and 2 is used; 5 values
                // give 2, so position 2 is used.
                double indexMedialValue = (double)(m_SubValue.Count - 1) / 2.0;
                if (indexMedialValue % 1 == 0)
                {
                    m_Samples.Add(new Tuple<double, DateTime, int>(m_SubValue[(int)indexMedialValue], elapsedUtcTime, m_SubValue.Count));
                }
                else
                {
                    m_Samples.Add(new Tuple<double, DateTime, int>((m_SubValue[(int)Math.Floor(indexMedialValue)] + m_SubValue[(int)Math.Ceiling(indexMedialValue)]) / 2.0, elapsedUtcTime, m_SubValue.Count));
                }

                ResetSubValue();
            }
        }

        /// <summary>
        /// Median of the period medians, each weighted by the number of values it summarises.
        /// Example: medians 10 (count 3) and 20 (count 1) give a count of 4 and index 1.5;
        /// positions 1 and 2 both fall in the first sample, so the result is 10.
        /// </summary>
        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            double medianValue = 0.0;

            int count = 0;
            if (m_Samples.Count > 0)
            {
                // remove too old samples
                DateTime thresholdTime = DateTime.UtcNow - m_RateInterval;

                for (int i = 0; i < m_Samples.Count; i++)
                {
                    if (m_Samples[i].Item2 >= thresholdTime)
                    {
                        count += m_Samples[i].Item3;
                    }
                    else
                    {
                        // remove sample that is out of interval
                        m_Samples.RemoveAt(i);
                        // Steps back so the element that moved into slot i is still checked.
                        i--;
                    }
                }
            }

            if (m_Samples.Count > 0)
            {
                // Sorting by median makes the flat index walk go in value order.
                m_Samples = m_Samples.OrderBy(x => x.Item1).ToList();

                double indexMedialValue = (double)(count - 1) / 2.0;
                if (indexMedialValue % 1 == 0)
                {
                    Tuple<double, DateTime, int> sample1, sample2;
                    // The second target is a placeholder; only the first result is used.
                    Tuple<bool, bool> found = TryGetSampleOnNumberIndex((int)indexMedialValue, out sample1, 0, out sample2);
                    if (found.Item1)
                    {
                        medianValue = sample1.Item1;
                    }
                }
                else
                {
                    Tuple<double, DateTime, int> sample1, sample2;
                    Tuple<bool, bool> found = TryGetSampleOnNumberIndex((int)Math.Floor(indexMedialValue), out sample1, (int)Math.Ceiling(indexMedialValue), out sample2);
                    if (found.Item1 && found.Item2)
                    {
                        medianValue = (sample1.Item1 + sample2.Item1) / 2.0;
                    }
                }
            }

            m_Value = medianValue;
        }
    }
}
