/*
 * Computes a loss percentage over a sliding time window from two growing counters, S and C. RateIt
 * keeps the highest S and C seen since the last recount, and SampleMaker stores them with a
 * timestamp. Reading Value or calling RecountSamplesRateMinute drops expired samples, compares the
 * first and last samples whose S is positive, and then zeroes both counters. The resulting Value
 * is a nullable double, not a plain double.
 */
using RALROVO.Core.ServerMonitor.Core;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRateLossRate : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;
        private object m_Value;
        private double m_Counter_ValueS;
        private double m_Counter_ValueC;
        private List<Tuple<double, double, DateTime>> m_Samples;


        public ValueItemRateLossRate(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }

            m_RateInterval = rateInterval;
            Value = 0d;
            m_Counter_ValueS = 0;
            m_Counter_ValueC = 0;
            m_Samples = new List<Tuple<double, double, DateTime>>();
        }

        /// <summary>
        /// Only raises each counter, so lower or repeated readings are ignored until RecountRate
        /// resets both counters to zero.
        /// </summary>
        public virtual void RateIt(double valueS, double valueC)
        {
            if (valueC > m_Counter_ValueC)
            {
                m_Counter_ValueC = valueC;
            }
            if (valueS > m_Counter_ValueS)
            {
                m_Counter_ValueS = valueS;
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
                while (m_Samples.Count > 0 && m_Samples[0].Item3 < minSampleElapsedTime)
                {
                    m_Samples.RemoveAt(0);
                }
            }

            double sumValC = 0;
            double sumValS = 0;
            double? calcLossRate = 0;
            if (m_Samples.Count > 0)
            {
                Tuple<double, double, DateTime> startTuple = null;
                Tuple<double, double, DateTime> stopTuple = null;

                // Samples whose S is not above zero, such as those stored after a reset but before
                // any RateIt call, are skipped when the start and end points are picked.
                for(int i = 0; i < m_Samples.Count; i++)
                {
                    var item = m_Samples[i];
                    if (item.Item1 > 0)
                    {
                        startTuple = item;
                        break;
                    }
                }

                for (int i = m_Samples.Count - 1; i >= 0; i--)
                {
                    var item = m_Samples[i];
                    if (item.Item1 > 0)
                    {
                        stopTuple = item;
                        break;
                    }
                }

                if (stopTuple != null && startTuple != null)
                {
                    sumValS = stopTuple.Item1 - startTuple.Item1; //S
                    sumValC = stopTuple.Item2 - startTuple.Item2; //C
                    // Example: a start of S=100, C=110 and an end of S=190, C=210 give S=90 and
                    // C=100, so the loss is (1 - 0.9) * 100 = 10. When C did not grow, the result
                    // stays 0.
                    if (sumValC > 0)
                    {
                        // (1 - S/C) * 100 %
                        calcLossRate = (1 - sumValS / sumValC) * 100;
                        // A negative result, where S grew more than C, becomes null. Anything
                        // above 100 is clamped to 100.
                        if (calcLossRate < 0)
                        {
                            calcLossRate = null;
                        }
                        if (calcLossRate > 100)
                        {
                            calcLossRate = 100;
                        }
                    }
                }
                else
                {
                    // A window with no sample whose S is positive gives a loss of 0.
                    calcLossRate = 0;
                }
            }
            m_Value = calcLossRate;
            // Zeroing both counters here means later samples hold only readings rated since this
            // recount. Reading Value therefore also resets them.
            m_Counter_ValueC = 0;
            m_Counter_ValueS = 0;
        }

        public void SampleMaker(DateTime elapsedUtcTime)
        {
            m_Samples.Add(new Tuple<double, double, DateTime>(m_Counter_ValueS, m_Counter_ValueC, elapsedUtcTime));
        }

        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            RecountRate();
        }
    }
}
