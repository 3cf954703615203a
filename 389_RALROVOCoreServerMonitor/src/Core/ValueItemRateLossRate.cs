/*
 * Turns two rising counters, S and C, into a loss percentage over a sliding window. RateIt keeps
 * the highest S and C reported since the last recount, SampleMaker snapshots them with a
 * timestamp, and RecountSamplesRateMinute drops samples older than the rate interval, compares the
 * newest and oldest in-window samples with a positive S, stores the result and then zeroes both
 * counters.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Provides calculate the loss rate between S and C
    /// </summary>
    public class ValueItemRateLossRate : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;
        private object m_Value;
        private double m_Counter_ValueS;
        private double m_Counter_ValueC;
        private List<Tuple<double, double, DateTime>> m_Samples;

        /// <param name="id">Identifier</param>
        /// <param name="rateInterval">If RateIt method is not invoke during this interval the value is reset to 0 (represent inactivity)</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItemRateLossRate(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            // Intervals under one second are rejected with ArgumentException.
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }
            m_RateInterval = rateInterval;
            Value = 0.0;
            m_Counter_ValueS = 0.0;
            m_Counter_ValueC = 0.0;
            m_Samples = new List<Tuple<double, double, DateTime>>();
        }

        /// <summary>
        /// The matter in that this method increments the internal counter
        /// </summary>
        public virtual void RateIt(double valueS, double valueC)
        {
            // Only a larger reading replaces a counter, so a lower or repeated value within the
            // same recount period is ignored.
            if (valueC > m_Counter_ValueC)
            {
                m_Counter_ValueC = valueC;
            }
            if (valueS > m_Counter_ValueS)
            {
                m_Counter_ValueS = valueS;
            }
            SetLastTimeValueSet();
        }

        /// <summary>
        /// Overridden so writes land in this class's own field and do not refresh LastTimeValueSet;
        /// only RateIt moves that timestamp.
        /// </summary>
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
            m_Samples.Add(new Tuple<double, double, DateTime>(m_Counter_ValueS, m_Counter_ValueC, elapsedUtcTime));
        }

        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            double? value = 0.0;

            if (m_Samples.Count > 0)
            {
                // delete old samples
                Tuple<double, double, DateTime> firstSample = null;
                Tuple<double, double, DateTime> lastSample = null;
                DateTime thresholdTime = DateTime.UtcNow - m_RateInterval;
                bool firstSampleFound = false;
                // Walks from newest to oldest; the first sample older than the threshold is
                // removed together with every sample before it, which relies on the list being in
                // time order as SampleMaker appends it.
                for (int i = m_Samples.Count - 1; i >= 0; --i)
                {
                    if (firstSampleFound)
                    {
                        // delete all previous
                        m_Samples.RemoveAt(i);
                    }
                    else
                    {
                        Tuple<double, double, DateTime> sample = m_Samples[i];
                        if (sample.Item3 >= thresholdTime)
                        {
                            // nalezngo prvni hodnota
                            if (sample.Item1 > 0)
                            {
                                // Samples whose S is zero are skipped; lastSample keeps the newest
                                // qualifying sample and firstSample ends as the oldest one.
                                if (lastSample == null)
                                {
                                    lastSample = sample;
                                }
                                firstSample = sample;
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

                if (lastSample != null && firstSample != null)
                {
                    // muzem spocitat ztratovost

                    double counterV = lastSample.Item1 - firstSample.Item1;
                    double counterC = lastSample.Item2 - firstSample.Item2;
                    // Example: first (S 100, C 120) and last (S 190, C 220) give an S rise of 90,
                    // a C rise of 100 and a loss of (1 - 90/100) * 100 = 10. If C did not rise,
                    // the value stays 0.
                    if (counterC > 0)
                    {
                        value = (1 - counterV / counterC) * 100;
                        // An S rise larger than the C rise gives a negative percentage, which is
                        // reported as null rather than clamped; anything above 100 is capped at
                        // 100.
                        if (value < 0)
                        {
                            value = null;
                        }
                        if (value > 100)
                        {
                            value = 100;
                        }
                    }
                }
                else
                {
                    // nulova ztratovost, protoze se ztracet nemaji! nic se nezmenilo
                    value = 0;
                }

            }

            // Stores null when the result was negative; zeroing both counters here means RateIt
            // readings after a recount are compared against 0 again.
            m_Value = value;
            m_Counter_ValueC = 0;
            m_Counter_ValueS = 0;
        }
    }
}
