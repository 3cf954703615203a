using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Pooled weighted mean: the sum of values divided by the sum of weights, over all samples in
    /// the window.
    /// </summary>
    public class ValueItemRateWeightedAverage : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;

        private object m_Value;

        private double m_Counter;

        private double m_CounterCount;

        private List<Tuple<double, int, DateTime>> m_Samples;

        /// <summary>
        /// Average measurement with weighted values
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="rateInterval">If RateIt method is not invoke during this interval the value is reset to 0 (represent inactivity)</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItemRateWeightedAverage(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }
            m_RateInterval = rateInterval;
            Value = 0.0;
            m_Counter = 0.0;
            m_CounterCount = 0;
            m_Samples = new List<Tuple<double, int, DateTime>>();
        }

        /// <summary>
        /// Rating the set value which will contribute to the average. The second number shows the average number of values that can be used within one interval representative comparative
        /// </summary>
        /// <param name="value">Count value</param>
        /// <param name="weight">Weighted count value</param>
        public void RateIt(double value, double weight)
        {
            // Totals accumulate until the next sample is taken, which resets them.
            try
            {
                m_Counter += value;
                m_CounterCount += weight;
            }
            catch (OverflowException)
            {
                m_Counter = 0;
                m_CounterCount = 0;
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

        public void SampleMaker(object sender, DateTime elapsedUtcTime)
        {
            try
            {
                // The weight is truncated to int when stored. Example: 2.7 is stored as 2.
                m_Samples.Add(new Tuple<double, int, DateTime>(m_Counter, (int)m_CounterCount, elapsedUtcTime));
                m_Counter = 0;
                m_CounterCount = 0;
            }
            catch (OverflowException)
            {
                m_Counter = 0;
                m_CounterCount = 0;
            }
        }

        /// <summary>
        /// Example: in-window samples (sum 30, count 3) and (sum 50, count 5) give 80 / 8 = 10.
        /// </summary>
        public void RecountSamplesRateMinute(DateTime elapsedUtcTime) 
        {
            // weighted mean
            double sumAll = 0.0;
            int count = 0;

            if (m_Samples.Count > 0)
            {
                // remove too old samples
                DateTime thresholdTime = DateTime.UtcNow - m_RateInterval;
                for (int i = 0; i < m_Samples.Count; i++)
                {
                    if (m_Samples[i].Item3 >= thresholdTime)
                    {
                        sumAll += m_Samples[i].Item1;
                        count += m_Samples[i].Item2;
                    }
                    else
                    {
                        // mark first found sample that is out of interval
                        m_Samples.RemoveAt(i);
                        i--;
                    }
                }
            }

            try
            {
                m_Value = count != 0 ? sumAll / count : 0;
            }
            catch (Exception)
            {
                m_Value = 0;
            }

        }

    }
}
