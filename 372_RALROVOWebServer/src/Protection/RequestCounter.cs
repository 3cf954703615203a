/*
 * Counts requests in minute-aligned periods, optionally counting successes too, and keeps a
 * running total that wraps to zero after int.MaxValue. The internal Register counts every request
 * and reports the total. The public Register also counts successes and returns the formatted
 * success rate of a period that has closed. When the timer or the internal Register closes a
 * non-empty period, its rate is parked in m_ClosedResult, so the next public Register can hand it
 * back.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace RALROVO.WebServer.Protection
{
	public class RequestCounter : IDisposable
	{
		#region Variables

		readonly object m_Lock = new object();
		readonly CountChangedHandler m_CountChangedHandler;
		readonly CountChangedHandler m_TotalCountChangedHandler;
		readonly TimeSpan m_Period;
		readonly Timer m_Timer;

		DateTime m_StartUtc;
		DateTime m_NextUtc;
		int m_OkayCount;
		int m_EvalCount;
		int m_TotalCount;
		/// <summary>
		/// Formatted rate of the last non-empty period closed outside the public Register, held
		/// until that method takes it.
		/// </summary>
		string m_ClosedResult;

		#endregion
		#region Constructors

		internal RequestCounter(
			TimeSpan period,
			CountChangedHandler countChangedHandler,
			CountChangedHandler totalCountChangedHandler)
		{
			m_Period = period;
			m_CountChangedHandler = countChangedHandler;
			m_TotalCountChangedHandler = totalCountChangedHandler;

			m_StartUtc = GetMinuteStart(DateTime.UtcNow);
			m_NextUtc = m_StartUtc.Add(m_Period);

			m_Timer = new Timer(period.TotalMilliseconds);
			m_Timer.Elapsed += CheckoutPeriodElapsed;
			m_Timer.AutoReset = true;
			m_Timer.Enabled = true;
			m_Timer.Start();
		}

		public RequestCounter(TimeSpan period)
			: this(period, null, null)
		{}

		#endregion
		#region Methods

		static DateTime GetMinuteStart(DateTime stamp)
		{
			return new DateTime(stamp.Year, stamp.Month, stamp.Day, stamp.Hour, stamp.Minute, 0, stamp.Kind);
		}

		void CheckoutPeriodElapsed(object sender, ElapsedEventArgs e)
		{
			lock(m_Lock)
				CheckPosition_ReqLock(DateTime.UtcNow);
		}

		void CheckPosition_ReqLock(DateTime stampUtc)
		{
			while(m_NextUtc <= stampUtc)
			{
				// Reports the period's request count stamped with the boundary that ends it.
				if(m_CountChangedHandler != null)
					m_CountChangedHandler(m_NextUtc, m_EvalCount);

				// Empty periods are skipped, so a run of idle periods does not overwrite a rate
				// still waiting to be returned.
				if(m_OkayCount > 0 || m_EvalCount > 0)
					m_ClosedResult = FormatPercentCount(m_OkayCount, m_EvalCount);

				m_StartUtc = m_NextUtc;
				m_NextUtc = m_NextUtc.Add(m_Period);
				m_OkayCount = 0;
				m_EvalCount = 0;
			}
		}

		internal void Register(DateTime stampUtc)
		{
			lock(m_Lock)
			{
				CheckPosition_ReqLock(stampUtc);
				// Count all requests
				m_EvalCount++;
				if(m_TotalCount == int.MaxValue)
					m_TotalCount = 0;
				else
					m_TotalCount++;

				if(m_TotalCountChangedHandler != null)
					m_TotalCountChangedHandler(stampUtc, m_TotalCount);
			}
		}

		/// <summary>
		/// The rate is valid/total×100 to one decimal, padded to four characters. With 3 of 4 this
		/// gives "75.0% (3 of 4)", and with 1 of 20 it gives " 5.0% (1 of 20)". A zero total gives
		/// null.
		/// </summary>
		private static string FormatPercentCount(int valid, int total)
		{
			if(total > 0)
			{
				var percentBy = (((double) valid) / total) * 100;
				return string.Format("{0,4}% ({1} of {2})", percentBy.ToString("F1"), valid, total);
			}
			return null;
		}

		/// <summary>
		/// Returns the success rate of the last non-empty period closed since the previous call, or
		/// null when no such period was closed.
		/// </summary>
		public string Register(DateTime stampUtc, bool success)
		{
			string result = null;

			lock(m_Lock)
			{
				// The parked rate is taken and cleared. A non-empty period closed by the loop
				// below replaces it, so the newest one wins.
				result = m_ClosedResult;
				m_ClosedResult = null;

				// This loop closes periods without calling the count handler, unlike
				// CheckPosition_ReqLock.
				while(m_NextUtc <= stampUtc)
				{
					if(m_OkayCount > 0 || m_EvalCount > 0)
						result = FormatPercentCount(m_OkayCount, m_EvalCount);

					m_StartUtc = m_NextUtc;
					m_NextUtc = m_NextUtc.Add(m_Period);
					m_OkayCount = 0;
					m_EvalCount = 0;
				}

				// Count successful requests;
				if(success)
					m_OkayCount++;

				// Count all requests
				m_EvalCount++;
				// The total is not passed to the total handler on this path, unlike the internal
				// overload.
				if(m_TotalCount == int.MaxValue)
					m_TotalCount = 0;
				else
					m_TotalCount++;
			}

			return result;
		}

		#endregion
		#region Dispose

		public void Dispose()
		{
			Dispose(true);
		}

		private bool disposed = false;

		private void Dispose(bool disposing)
		{
			if(!disposed)
			{
				m_Timer.Stop();
				m_Timer.Elapsed -= CheckoutPeriodElapsed;
			}
			disposed = true;
		}
		#endregion
	}
}
