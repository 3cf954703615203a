using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Takes the maximum within each sampling period, then the maximum of those period maxima over
    /// the window.
    /// </summary>
    public class ValueItemRateMax : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;

        private object m_Value;

        private double m_SubValue;

        private List<Tuple<double, DateTime>> m_Samples;

        /// <summary>
        /// Maximum value can only increases and set great or equal value that was so far.
        /// The maximum value for a specified period (rateInterval) is determined from samples (average eg. for RS1)
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="rateInterval">Interval for calculate maximum from samples of average countings,
        /// not nominal monitor interva, different eg 4 seconds for one event and maximum</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItemRateMax(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }
            m_RateInterval = rateInterval;
            Value = 0.0;
            ResetSubValue();
            m_Samples = new List<Tuple<double, DateTime>>();
        }

        /// <summary>
        /// The matter in that this method increments the actual value up to the maximum
        /// </summary>
        public void RateIt(double value)
        {
            // Each period starts at 0, so values of 0 or below never register and input that is
            // all negative yields 0.
            if (value > m_SubValue)
            {
                m_SubValue = value;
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

        private void ResetSubValue()
        {
            m_SubValue = 0;
        }

        /// <summary>
        /// Each call closes a period: it stores that period's maximum and restarts it at 0.
        /// </summary>
        public void SampleMaker(object sender, DateTime elapsedUtcTime)
        {
            // subValue se ma nastavit maximum z nominalniho monitorovaciho intervalu
            m_Samples.Add(new Tuple<double, DateTime>(m_SubValue, elapsedUtcTime));
            ResetSubValue();
        }

        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            // Example: period maxima 3, 7 and 5 in the window give 7. An empty window gives 0.
            double maxValue = 0.0;

            if (m_Samples.Count > 0)
            {
                // delete old samples
                DateTime thresholdTime = DateTime.UtcNow - m_RateInterval;
                bool firstSampleFound = false;

                for (int i = m_Samples.Count - 1; i >= 0; --i)
                {
                    if (firstSampleFound)
                    {
                        // delete all previous
                        m_Samples.RemoveAt(i);
                    }
                    else
                    {
                        Tuple<double, DateTime> sample = m_Samples[i];
                        if (sample.Item2 >= thresholdTime)
                        {
                            if (sample.Item1 > maxValue)
                            {
                                maxValue = sample.Item1;
                            }
                        }
                        else
                        {
                            // mark first found sample that is out of interval
                            firstSampleFound = true;
                            m_Samples.RemoveAt(i);
                        }
                    }
                }
            }

            m_Value = maxValue;
        }

    }
}
