/*
 * Reports the largest value seen over a sliding time window. RateIt tracks the peak since the last
 * sample, and SampleMaker stores that peak with a timestamp and resets it to zero. Reading Value
 * or calling RecountSamplesRateMinute drops expired samples and returns the largest remaining one.
 */
using RALROVO.Core.ServerMonitor.Core;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRateMax : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;
        private object m_Value;
        private double m_SubValue;
        private List<Tuple<double, DateTime>> m_Samples;


        public ValueItemRateMax(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }

            m_RateInterval = rateInterval;
            Value = 0d;
            ResetSubValue();
            m_Samples = new List<Tuple<double, DateTime>>();
        }

        public void RateIt(double value)
        {
            // Because the running peak restarts at zero, negative values never register.
            if (value > m_SubValue)
            {
                m_SubValue = value;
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
                // Expiry trims from the front only, so samples must be added in time order.
                while (m_Samples.Count > 0 && m_Samples[0].Item2 < minSampleElapsedTime)
                {
                    m_Samples.RemoveAt(0);
                }
            }

            // Starting from 0 means that an empty window, or one holding only zero or negative
            // peaks, reports 0. Example: stored peaks of 3, 7 and 5 report 7.
            double max = 0;
            for (int i = 0; i < m_Samples.Count; i++)
            {
                if (m_Samples[i].Item1 > max)
                {
                    max = m_Samples[i].Item1;
                }
            }
            m_Value = max;
        }

        private void ResetSubValue()
        {
            m_SubValue = 0;
        }

        public void SampleMaker(DateTime elapsedUtcTime)
        {
            m_Samples.Add(new Tuple<double, DateTime>(m_SubValue, elapsedUtcTime));
            // Resetting after each sample makes every stored peak cover only the period since the
            // previous sample.
            ResetSubValue();
        }

        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            RecountRate();
        }
    }
}
