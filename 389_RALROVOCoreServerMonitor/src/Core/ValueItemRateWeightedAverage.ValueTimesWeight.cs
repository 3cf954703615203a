/*
 * Computes a weighted average over a sliding time window. RateIt adds value times weight and the
 * weight into running sums; SampleMaker, called on each timer tick, moves those sums into a
 * timestamped sample and clears them; RecountSamplesRateMinute drops samples older than the window
 * and sets Value to the ratio of the remaining sums.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
	public class ValueItemRateWeightedAverage : ValueItem, IValueItemRate
	{
		TimeSpan m_RateInterval;
		object m_Value;
		double m_SubValueXWeight;
		double m_SubValueWeights;
		List<Tuple<double, double, DateTime>> m_Samples;

		public ValueItemRateWeightedAverage(string id, TimeSpan rateInterval, string unit) : base(id, unit)
		{
			// The window must be at least one second; anything shorter throws.
			if (rateInterval.TotalMilliseconds < 1000)
			{
				throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
			}
			m_RateInterval = rateInterval;
			Value = 0.0;
			ResetSubValue();
			m_Samples = new List<Tuple<double, double, DateTime>>();
		}

		public virtual void RateIt(double value, double weight)
		{
			m_SubValueXWeight += value * weight;
			m_SubValueWeights += weight;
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
			m_SubValueXWeight = 0.0;
			m_SubValueWeights = 0.0;
		}

		public void SampleMaker(object sender, System.DateTime elapsedUtcTime)
		{
			// A tick whose accumulated weight is not positive adds no sample and leaves the sums
			// as they are.
			if (
				m_SubValueWeights > 0
				)
			{
				m_Samples.Add(new Tuple<double, double, DateTime>(m_SubValueXWeight, m_SubValueWeights, elapsedUtcTime));
				ResetSubValue();
			}
		}

		public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
		{
			double rate = 0;
			if (m_Samples.Count > 0)
			{
				double vSum = 0;
				double wSum = 0;
				// Samples stamped earlier than the current UTC time minus the window are dropped.
				DateTime actualUtcSamplesAge = DateTime.UtcNow - m_RateInterval;
				bool removeOld = false;
				// Walking newest to oldest, the first sample older than the cutoff and every one
				// before it are removed, which relies on samples having been appended in time
				// order. Example: kept samples (10, 2) and (6, 3) give 16 / 5 = 3.2.
				for (int i = m_Samples.Count - 1; i >= 0; i--)
				{
					if (removeOld)
					{
						m_Samples.RemoveAt(i);
						continue;
					}
					if (m_Samples[i].Item3 >= actualUtcSamplesAge)
					{
						vSum += m_Samples[i].Item1;
						wSum += m_Samples[i].Item2;
						continue;
					}
					else
					{
						removeOld = true;
						m_Samples.RemoveAt(i);
					}
				}
				if (wSum > 0)
				{
					rate = vSum / wSum;
				}
			}
			// With no samples or zero total weight, Value becomes 0.
			m_Value = rate;
		}
	}
}
