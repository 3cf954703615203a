/*
 * Measures how much a running counter grew over a sliding time window. RateIt adds increments to
 * the counter, and SampleMaker records the counter with a timestamp. Reading Value or calling
 * RecountSamplesRateMinute drops samples older than the window and returns the last recorded
 * counter minus the first. Samples must be added in time order, because expiry only trims from the
 * front.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRate : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;
        /// <summary>
        /// Hides the base field. The overridden Value property reads and writes this one, so the
        /// constructor's Value assignment lands here.
        /// </summary>
        private object m_Value;
        private double m_Counter;
        private List<Tuple<double, DateTime>> m_Samples;


        public ValueItemRate(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }

            m_RateInterval = rateInterval;
            Value = 0d;
            m_Counter = 0;
            m_Samples = new List<Tuple<double, DateTime>>();
        }

        public void RateIt(double increment)
        {
            try
            {
                m_Counter = m_Counter + increment;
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
                while (m_Samples.Count > 0 && m_Samples[0].Item2 < minSampleElapsedTime)
                {
                    m_Samples.RemoveAt(0);

                }
            }

            // Fewer than two samples in the window gives 0. Example: window samples of 100 and
            // then 160 give 60.
            double sumVal = 0;
            if (m_Samples.Count > 1)
            {
                // If the last counter is lower than the first, the difference is taken as the
                // remainder up to Double.MaxValue plus the last value.
                if (m_Samples[m_Samples.Count - 1].Item1 < m_Samples[0].Item1)
                {
                    sumVal = Double.MaxValue - m_Samples[0].Item1 + m_Samples[m_Samples.Count - 1].Item1;
                }
                else
                {
                    sumVal = m_Samples[m_Samples.Count - 1].Item1 - m_Samples[0].Item1;
                }
            }
            m_Value = sumVal;
        }

        public void SampleMaker(DateTime elapsedUtcTime)
        {
            m_Samples.Add(new Tuple<double, DateTime>(m_Counter, elapsedUtcTime));
        }

        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            RecountRate();
        }
    }
}
