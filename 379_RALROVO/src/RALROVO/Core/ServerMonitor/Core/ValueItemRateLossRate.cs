/*
 * Turns two counters, S and C, into a percentage over a sliding time window. RateIt keeps the
 * highest S and C reported since the last recount, and SampleMaker appends those maxima with a
 * timestamp. RecountRate runs on each read of Value or through RecountSamplesRateMinute. It drops
 * samples older than the interval, derives the rate from the first and last samples with positive
 * S, and zeroes the maxima.
 */
using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace RALROVO.Core.ServerMonitor.Core
{
	public class ValueItemRateLossRate : ValueItem, IValueItemRate
	{
		private TimeSpan m_RateInterval;
		private Object m_Value;

		private Double m_Counter_ValueS;
		private Double m_Counter_ValueC;

		private List<Tuple<Double, Double, DateTime>> m_Samples;

		public ValueItemRateLossRate(string id, TimeSpan rateInterval, string unit) : base(id, unit)
		{
			if(rateInterval.TotalMilliseconds < 1000)
			{
				throw new ArgumentException("Internal error, total miliseconds in rate interval must be grater than 999");
			}
			m_RateInterval = rateInterval;
			Value = Double.Parse("0");

			m_Counter_ValueS = 0;
			m_Counter_ValueC = 0;

			m_Samples = new List<Tuple<Double, Double, DateTime>>();
		}

		/// <summary>
		/// Only the largest S and C since the last recount are kept, so several calls within one
		/// sample period collapse to their maxima.
		/// </summary>
		public virtual void RateIt(Double valueS, Double valueC)
		{
			// max
			if(valueC > m_Counter_ValueC) m_Counter_ValueC = valueC;
			if(valueS > m_Counter_ValueS) m_Counter_ValueS = valueS;
		}

		public override object Value
		{
			get
			{
				// Reading Value recomputes the rate and clears the counter maxima, so every read
				// changes state.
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
		  //removing expired values
		  if (m_Samples.Count > 0)
			{
			  DateTime sampleValidTime = DateTime.UtcNow - m_RateInterval;

			  // Samples are assumed to be in time order, because removal stops at the first one
			  // inside the window.
			  while (m_Samples.Count > 0 && m_Samples[0].Item3 < sampleValidTime) {
			      m_Samples.RemoveAt(0);
			  }
			}

			//
			// recount
			//
			Double diffS_a = 0.0;
			Double diffC_a = 0.0;
			Double? rate_a = 0;

      if (m_Samples.Count>0)
			{
        // try get first valid value
			  Tuple<Double, Double, DateTime> first = null;

			  for (int i = 0; i < m_Samples.Count; i++) {
			      Tuple<Double, Double, DateTime> sample = m_Samples[i];
			      // Samples with S of zero are skipped, such as ones taken after a recount reset
			      // the maxima with no RateIt since.
			      if (sample.Item1 > 0) {
			          first = sample;
			          break;
			      }
			  }
			  // try to get last valid value
			  Tuple<Double, Double, DateTime> last = null;

			  for (int i = m_Samples.Count - 1; i >= 0; i--) {
			      Tuple<Double, Double, DateTime> sample = m_Samples[i];
			      if (sample.Item1 > 0) {
			          last = sample;
			          break;
			      }
			  }

				if((last != null)&&(first != null))
				{
					diffS_a = last.Item1 - first.Item1;
				  diffC_a = last.Item2 - first.Item2;

				  // if diffC<=0 (means other side can't receive packets ) it is invalid value
				  if ((diffC_a>0))
				  {
				    // Example: first (S 100, C 200) and last (S 190, C 300) give (1 - 90/100) *
				    // 100 = 10.
				    rate_a = (1 - (diffS_a / diffC_a))*100;
				    // rate<0 or rate>100 is almost impossible
				    if (rate_a<0)
				    {
				      // A negative rate, where S grew more than C, becomes null, while zero or
				      // negative C growth leaves the rate at 0.
				      rate_a = null;
				    }
				    if (rate_a>100)
				    {
				      rate_a = 100;
				    }
				  }
        }
				else
				{
					// No positive-S sample in the window gives 0.
					rate_a = 0;
				}
			}
			m_Value = rate_a;

			//
			// clear
			//
			m_Counter_ValueC = 0;
			m_Counter_ValueS = 0;
		}

		public void SampleMaker(object sender, DateTime elapsedUtcTime)
		{
			// Records the current maxima, not fresh readings, and elapsedUtcTime is the time later
			// checked against the window.
			m_Samples.Add(new Tuple<Double, Double, DateTime>(m_Counter_ValueS, m_Counter_ValueC, elapsedUtcTime));
		}

		public void RecountSamplesRateMinute(DateTime elapsedUtcTime)
		{
			RecountRate();
		}
	}
}
