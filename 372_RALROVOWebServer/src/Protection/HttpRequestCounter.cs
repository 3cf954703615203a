/*
 * Counts GET and POST requests in fixed periods that start on a whole minute, plus running totals
 * that wrap to zero after int.MaxValue. A period is closed either by a timer firing every period
 * or lazily when Register receives a later stamp. Both paths go through CheckPosition_ReqLock
 * under the same lock. Closing a period reports its counts stamped with the boundary time and then
 * resets them, while totals are reported on every registration.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace RALROVO.WebServer.Protection
{
	public class HttpRequestCounter : IDisposable
	{
		#region Variables

		readonly object m_Lock = new object();
		readonly TimeSpan m_Period;
		readonly CountChangedHandler m_HttpGetCountChangedHandler;
		readonly CountChangedHandler m_HttpGetCountTotalChangedHandler;
		readonly CountChangedHandler m_HttpPostCountChangedHandler;
		readonly CountChangedHandler m_HttpPostCountTotalChangedHandler;
		readonly Timer m_Timer;

		DateTime m_StartUtc;
		DateTime m_NextUtc;
		int m_HttpGetCount;
		int m_HttpGetCountTotal;
		int m_HttpPostCount;
		int m_HttpPostCountTotal;


		#endregion
		#region Constructors

		internal HttpRequestCounter(
			TimeSpan period,
			CountChangedHandler httpGetCountChanged,
			CountChangedHandler httpGetCountTotalChanged,
			CountChangedHandler httpPostCountChanged,
			CountChangedHandler httpPostCountTotalChanged)
		{
			m_Period = period;
			m_HttpGetCountChangedHandler = httpGetCountChanged;
			m_HttpGetCountTotalChangedHandler = httpGetCountTotalChanged;
			m_HttpPostCountChangedHandler = httpPostCountChanged;
			m_HttpPostCountTotalChangedHandler = httpPostCountTotalChanged;

			// Truncating to the minute can make the first period shorter. Created at 10:03:40 with
			// a 5-minute period, the first boundary is 10:08:00, so that period covers only 4m20s.
			m_StartUtc = GetMinuteStart(DateTime.UtcNow);
			m_NextUtc = m_StartUtc.Add(m_Period);

			// The timer counts from construction, not from the minute-aligned boundary, so a
			// boundary can close up to one period late when no Register call arrives first.
			m_Timer = new Timer(period.TotalMilliseconds);
			m_Timer.Elapsed += CheckoutPeriodElapsed;
			m_Timer.AutoReset = true;
			m_Timer.Enabled = true;
			m_Timer.Start();
		}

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
			// When several periods passed unseen, each is reported in turn. Every period after the
			// first reports zero, because the counts reset at the end of each pass.
			while(m_NextUtc <= stampUtc)
			{
				if(m_HttpGetCountChangedHandler != null)
					m_HttpGetCountChangedHandler(m_NextUtc, m_HttpGetCount);
				if(m_HttpPostCountChangedHandler != null)
					m_HttpPostCountChangedHandler(m_NextUtc, m_HttpPostCount);

				m_StartUtc = m_NextUtc;
				m_NextUtc = m_NextUtc.Add(m_Period);
				m_HttpGetCount = 0;
				m_HttpPostCount = 0;
			}
		}

		internal void Register(string methodType, DateTime stampUtc)
		{
			// Upper-casing makes "get" and "Get" match. A null method falls through both branches
			// but still closes any due periods.
			if(methodType != null)
				methodType = methodType.ToUpperInvariant();

			lock(m_Lock)
			{
				CheckPosition_ReqLock(stampUtc);

				if(methodType == "GET")
				{
					m_HttpGetCount++;
					// On reaching int.MaxValue the total restarts at zero instead of overflowing
					// to a negative value.
					if(m_HttpGetCountTotal == int.MaxValue)
						m_HttpGetCountTotal = 0;
					else
						m_HttpGetCountTotal++;

					if(m_HttpGetCountTotalChangedHandler != null)
						m_HttpGetCountTotalChangedHandler(stampUtc, m_HttpGetCountTotal);
				}
				else if(methodType == "POST")
				{
					m_HttpPostCount++;
					if(m_HttpPostCountTotal == int.MaxValue)
						m_HttpPostCountTotal = 0;
					else
						m_HttpPostCountTotal++;

					if(m_HttpPostCountTotalChangedHandler != null)
						m_HttpPostCountTotalChangedHandler(stampUtc, m_HttpPostCountTotal);
				}
			}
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
