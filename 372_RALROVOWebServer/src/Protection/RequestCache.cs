/*
 * Tracks the times of requests per key over a sliding interval. A key is blocked for BlockTime
 * once more than MaxLimit of its stamps fall within that interval. Two dictionaries hold the
 * state, each locked on itself: blocked keys with their UTC expiry, and per-key chains of stamps.
 * IsBlocked both checks and records a request. A timer sweeps out expired blocks and idle chains
 * by snapshotting the keys, then working through them ten at a time under the lock so request
 * threads can interleave. The handler hears of each block and unblock together with the current
 * blocked count.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace RALROVO.WebServer.Protection
{
	internal class RequestCache : IDisposable
	{
		#region Variables

		readonly RequestBlockedHandler m_RequestBlockedHandler;
		readonly TimeSpan m_Interval;
		readonly int m_MaxLimit;
		readonly TimeSpan m_BlockTime;

		readonly Timer m_Timer;
		/// <summary>
		/// Key to UTC expiry. An entry stays until the sweep or IsBlocked finds its expiry passed.
		/// </summary>
		readonly Dictionary<string, DateTime> m_BlockedRequests;
		/// <summary>
		/// Key to its recent request stamps, oldest first.
		/// </summary>
		readonly Dictionary<string, TimeQueue> m_RequestChains;

		#endregion
		#region Constructors

		public RequestCache(
			TimeSpan interval,
			int maxLimit,
			TimeSpan blockTime,
			TimeSpan checkoutPeriod,
			RequestBlockedHandler requestBlockedHandler)
		{
			m_RequestBlockedHandler = requestBlockedHandler;
			m_Interval = interval;
			m_MaxLimit = maxLimit;
			m_BlockTime = blockTime;

			m_BlockedRequests = new Dictionary<string, DateTime>();
			m_RequestChains = new Dictionary<string, TimeQueue>();

			m_Timer = new Timer(checkoutPeriod.TotalMilliseconds);
			m_Timer.Elapsed += CheckoutPeriodElapsed;
			m_Timer.AutoReset = true;
			m_Timer.Enabled = true;
			m_Timer.Start();
		}

		#endregion
		#region Methods

		void CheckoutPeriodElapsed(object sender, ElapsedEventArgs e)
		{
			var expiresUtc = DateTime.UtcNow;

			// Check blocked requests
			string[] keys = null;
			lock(m_BlockedRequests)
			{
				// The keys are copied so the lock can be released between batches. A key removed
				// in the meantime is simply skipped by TryGetValue.
				keys = new string[m_BlockedRequests.Count];
				m_BlockedRequests.Keys.CopyTo(keys, 0);
			}

			string request = null;
			for(int i = 0; i < keys.Length;)
				lock(m_BlockedRequests)
				{
					for(var j = 0; j < 10 && i < keys.Length; j++, i++)
					{
						request = keys[i];
						DateTime expire;
						// An entry is removed only once its expiry is strictly before the sweep
						// stamp.
						if(m_BlockedRequests.TryGetValue(request, out expire))
							if(expire < expiresUtc)
							{
								m_BlockedRequests.Remove(request);
								if(m_RequestBlockedHandler != null)
									m_RequestBlockedHandler(DateTime.UtcNow, false, request, m_BlockedRequests.Count);
							}
					}
				}

			// Check request chains
			keys = null;
			lock(m_RequestChains)
			{
				keys = new string[m_RequestChains.Count];
				m_RequestChains.Keys.CopyTo(keys, 0);
			}

			TimeQueue timeQueue = null;
			for(int i = 0; i < keys.Length;)
				lock(m_RequestChains)
				{
					for(var j = 0; j < 10 && i < keys.Length; j++, i++)
					{
						request = keys[i];
						// Drops a chain that is empty or whose newest stamp is older than the
						// interval. With a 10s interval and a last stamp at 12:00:00, a sweep at
						// 12:00:11 removes it.
						if(m_RequestChains.TryGetValue(request, out timeQueue))
							if(!timeQueue.Any || timeQueue.Last.Add(m_Interval) < expiresUtc)
								m_RequestChains.Remove(request);
					}
				}
		}

		internal bool IsBlocked(string request)
		{
			var nowUtc = DateTime.UtcNow;

			DateTime expire;
			lock(m_BlockedRequests)
			{
				if(m_BlockedRequests.TryGetValue(request, out expire))
				{
					// While the block lasts, the request is refused without being added to the
					// chain.
					if(nowUtc < expire)
						return true;

					// An expired block is lifted here too, with a notification. The request then
					// falls through and is counted normally.
					m_BlockedRequests.Remove(request);
					if(m_RequestBlockedHandler != null)
						m_RequestBlockedHandler(nowUtc, false, request, m_BlockedRequests.Count);
				}
			}

			TimeQueue timeQueue = null;
			var blocked = false;
			lock(m_RequestChains)
			{
				if(!m_RequestChains.TryGetValue(request, out timeQueue))
				{
					// The first request for a key only creates the chain holding its stamp, so it
					// is never blocked.
					m_RequestChains.Add(request, new TimeQueue(nowUtc));
					return false;
				}

				// A wholly stale chain is emptied at once. Otherwise stamps older than the
				// interval are dropped from the front. With a 10s interval and stamps at 0s, 2s
				// and 4s, a request at 13s drops 0s and 2s and keeps 4s.
				if(timeQueue.Any && timeQueue.Last.Add(m_Interval) < nowUtc)
				{
					timeQueue.Clear();
				}
				else
				{
					while(timeQueue.Any && timeQueue.First.Add(m_Interval) < nowUtc)
						timeQueue.OmitFirst();
				}

				// Add returns the count including the new stamp. With MaxLimit 3 and stamps at 0s,
				// 2s and 4s, a request at 5s gives 4 and blocks.
				if(timeQueue.Add(nowUtc) > m_MaxLimit)
					blocked = true;
			}

			if(blocked)
			{
				expire = nowUtc.Add(m_BlockTime);
				lock(m_BlockedRequests)
				{
					// Another thread may have added the block between the two locks. In that case
					// its expiry is kept and only that thread notifies.
					if(!m_BlockedRequests.ContainsKey(request))
					{
						m_BlockedRequests.Add(request, expire);
						if(m_RequestBlockedHandler != null)
							m_RequestBlockedHandler(nowUtc, true, request, m_BlockedRequests.Count);
					}
				}
			}

			return blocked;
		}

		public BlockedItem[] GetBlocked(DateTime stampUtc)
		{
			string[] keys = null;
			lock(m_BlockedRequests)
			{
				keys = new string[m_BlockedRequests.Count];
				m_BlockedRequests.Keys.CopyTo(keys, 0);
			}

			var result = new List<BlockedItem>(keys.Length);
			string request = null;
			for(int i = 0; i < keys.Length;)
				lock(m_BlockedRequests)
				{
					for(var j = 0; j < 10 && i < keys.Length; j++, i++)
					{
						request = keys[i];
						DateTime expire;
						// Entries already expired at stampUtc are left out but not removed.
						if(m_BlockedRequests.TryGetValue(request, out expire))
							if(stampUtc < expire)
								result.Add(new BlockedItem(request, expire - stampUtc));
					}
				}

			return result.ToArray();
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
