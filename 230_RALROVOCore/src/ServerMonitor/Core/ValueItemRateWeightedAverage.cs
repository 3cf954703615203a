/*
 * Computes a weighted average over a sliding time window. RateIt adds value times weight, and the
 * weight itself, to two running sums. SampleMaker stores both sums with a timestamp and clears
 * them. Reading Value or calling RecountSamplesRateMinute drops expired samples and divides the
 * total of the stored products by the total of the stored weights.
 */
using RALROVO.Core.ServerMonitor.Core;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRateWeightedAverage : ValueItem, IValueItemRate
    {
        private TimeSpan m_RateInterval;
        private object m_Value;
        private double m_SubValueXWeight;
        private double m_SubValueWeights;
        private List<Tuple<double, double, DateTime>> m_Samples;


        public ValueItemRateWeightedAverage(string id, TimeSpan rateInterval, string unit) : base(id, unit)
        {
            if (rateInterval.TotalMilliseconds < 1000)
            {
                throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
            }

            m_RateInterval = rateInterval;
            Value = 0d;
            ResetSubValue();
            m_Samples = new List<Tuple<double, double, DateTime>>();
        }

        /// <summary>
        /// Virtual, and ValueItemRateAverage calls it with a weight of 1.
        /// </summary>
        public virtual void RateIt(double value, double weight)
        {
            m_SubValueXWeight = m_SubValueXWeight + (value * weight);
            m_SubValueWeights = m_SubValueWeights + weight;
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

            double sumXWeight = 0;
            double sumWeights = 0;
            double weightedAverage = 0;
            if (m_Samples.Count > 0)
            {
                for(int i = 0; i < m_Samples.Count; i++)
                {
                    // Summing raw products and weights, instead of averaging each sample's own
                    // average, weights every period by its total weight. Example: RateIt(10, 1)
                    // and RateIt(20, 3) store 70 and 4, which gives 17.5.
                    sumXWeight += m_Samples[i].Item1;
                    sumWeights += m_Samples[i].Item2;
                }

                // A window with no samples, or with no positive total weight, reports 0.
                if (sumWeights > 0)
                {
                    weightedAverage = sumXWeight / sumWeights;
                }
            }
            m_Value = weightedAverage;
        }

        private void ResetSubValue()
        {
            m_SubValueXWeight = 0;
            m_SubValueWeights = 0;
        }

        public void SampleMaker(DateTime elapsedUtcTime)
        {
            // A period with no positive total weight is not stored, and its sums carry over into
            // the next period.
            if (m_SubValueWeights > 0)
            {
                m_Samples.Add(new Tuple<double, double, DateTime>(m_SubValueXWeight, m_SubValueWeights, elapsedUtcTime));
                ResetSubValue();
            }
        }

        public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
        {
            RecountRate();
        }
    }

}
