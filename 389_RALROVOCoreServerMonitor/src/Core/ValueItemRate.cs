using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Throughput measurement. A running counter is sampled on a timer, and Value is how much the
    /// counter grew between the oldest and newest sample in the window.
    /// </summary>
    public class ValueItemRate : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;

        private object m_Value;

        private double m_Counter;

        private List<Tuple<double, DateTime>> m_Samples;

        /// <summary>
        /// Throughput statistics - number od items per ...
        /// eg. Item added 46 times per minute
        /// Take care, warning if calculation time overflows maximum of double number.
        /// Measurement when Counter exceed to double.MaxValue, value of Counter to 0
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="rateInterval">If RateIt method is not invoke during this interval the value is reset to 0 (represent inactivity)</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItemRate(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            // Intervals under one second are rejected.
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }
            m_RateInterval = rateInterval;
            // Stored in this class's own field through the override, so LastTimeValueSet is not
            // stamped.
            Value = 0.0;
            m_Counter = 0.0;
            m_Samples = new List<Tuple<double, DateTime>>();
        }

        /// <summary>
        /// The matter in that this method increments the internal counter
        /// </summary>
        public void RateIt(double increment)
        {
            try
            {
                // The counter only accumulates. Sampling never resets it, so the rate comes from
                // differences between samples.
                m_Counter += increment;
            }
            catch (OverflowException)
            {
                m_Counter = 0;
            }
            finally
            {
                SetLastTimeValueSet();
            }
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
        /// Must be called periodically. Each call records the counter and the time, and samples are
        /// expected in time order because pruning relies on that order.
        /// </summary>
        public void SampleMaker(object sender, DateTime elapsedUtcTime)
        {
            m_Samples.Add(new Tuple<double, DateTime>(m_Counter, elapsedUtcTime));
        }

        /// <summary>
        /// Example: in-window samples with counter values 10, 25 and 56 give 56 - 10 = 46. With
        /// fewer than two samples the result is 0.
        /// </summary>
        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            double value = 0.0;

            if (m_Samples.Count > 0)
            {

                // delete old samples
                DateTime thresholdTime = DateTime.UtcNow - m_RateInterval;
                bool firstSampleFound = false;

                // Walks from newest to oldest. Once one sample is older than the threshold, every
                // earlier sample is removed without being checked.
                for (int i = m_Samples.Count - 1; i >= 0; --i)
                {
                    if (firstSampleFound)
                    {
                        // delete all previous
                        m_Samples.RemoveAt(i);
                    }
                    else
                    {
                        if (m_Samples[i].Item2 < thresholdTime)
                        {
                            // mark first found sample that is out of interval
                            firstSampleFound = true;
                            m_Samples.RemoveAt(i);
                        }
                    }
                }

                if (m_Samples.Count > 1)
                {
                    // compare callback time from first to last
                    if (m_Samples[m_Samples.Count - 1].Item1 < m_Samples[0].Item1)
                    {
                        // counter overflow
                        value = (double.MaxValue - m_Samples[0].Item1) + m_Samples[m_Samples.Count - 1].Item1;
                    }
                    else
                    {
                        value = m_Samples[m_Samples.Count - 1].Item1 - m_Samples[0].Item1;
                    }
                }
            }

            Value = value;
        }

    }
}
