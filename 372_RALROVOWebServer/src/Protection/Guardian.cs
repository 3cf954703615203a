/*
 * Decides per request whether the caller must be refused, using up to three optional watchers that
 * are created only when their config section is active: a GET/POST counter and two sliding-window
 * caches, one keyed by IP address and one by login name. IsRequestBlocked first registers the HTTP
 * method with the counter, then asks each cache in turn. A watcher that is switched off stays null
 * and is skipped. Count changes and block or unblock events go to the protection callback passed
 * to the constructor, whose methods are bound as handlers when each watcher is built.
 */
using System;

namespace RALROVO.WebServer.Protection
{
	/// <summary>
	/// Timeout holds the time left on a block, computed by the cache as expiry minus the query
	/// stamp, not the full block length.
	/// </summary>
	public struct BlockedItem
	{
		public string Name;
		public TimeSpan Timeout;

		public BlockedItem(string name, TimeSpan timeout)
		{
			Name = name;
			Timeout = timeout;
		}
	}

	public class Guardian
	{
		/// <summary>
		/// Shared empty result for a watch that is switched off, so the blocked-list getters never
		/// return null.
		/// </summary>
		static readonly BlockedItem[] NoneBlocked = new BlockedItem[0];

		readonly IProtectionCallback m_ProtectionCallback;

		HttpRequestCounter m_HttpCounter;
		RequestCache m_IpAddress;
		RequestCache m_Logins;

		public Guardian(IProtectionCallback protectionCallback, ProtectionConfigElement protectionConfig)
		{
			m_ProtectionCallback = protectionCallback;

			var requestCounter = protectionConfig.RequestCounter;
			if(requestCounter.Active)
				InitializeCounterWatch(requestCounter.Period);

			var ipChainRequests = protectionConfig.IpAddressProtection;
			if(ipChainRequests.Active)
				InitializeIpAddressWatch(
					ipChainRequests.Interval,
					ipChainRequests.MaxLimit,
					ipChainRequests.BlockTime,
					ipChainRequests.CheckoutPeriod);

			var loginChainRequests = protectionConfig.LoginProtection;
			if(loginChainRequests.Active)
				InitializeLoginWatch(
					loginChainRequests.Interval,
					loginChainRequests.MaxLimit,
					loginChainRequests.BlockTime,
					loginChainRequests.CheckoutPeriod);
		}

		void InitializeCounterWatch(TimeSpan period)
		{
			if(m_HttpCounter != null)
				throw new InvalidOperationException("Request counter already initialized.");

			// The period is published before the counter exists, so the callback already shows it
			// before the first count is reported.
			m_ProtectionCallback.CounterPeriodChanged(DateTime.UtcNow, period);
			m_HttpCounter = new HttpRequestCounter(
				period,
				m_ProtectionCallback.HttpGetRequestsCountChanged,
				m_ProtectionCallback.HttpGetRequestsCountTotalChanged,
				m_ProtectionCallback.HttpPostRequestsCountChanged,
				m_ProtectionCallback.HttpPostRequestsCountTotalChanged);
		}

		void InitializeIpAddressWatch(
			TimeSpan interval,
			int maxLimit,
			TimeSpan blockTime,
			TimeSpan checkoutPeriod)
		{
			if(m_IpAddress != null)
				throw new InvalidOperationException("IpAddress watching already initialized.");

			m_IpAddress = new RequestCache(
				interval,
				maxLimit,
				blockTime,
				checkoutPeriod,
				m_ProtectionCallback.BlockedIpAddressesChanged);
		}

		void InitializeLoginWatch(
			TimeSpan interval,
			int maxLimit,
			TimeSpan blockTime,
			TimeSpan checkoutPeriod)
		{
			if(m_Logins != null)
				throw new InvalidOperationException("LoginName watching already initialized.");

			m_Logins = new RequestCache(
				interval,
				maxLimit,
				blockTime,
				checkoutPeriod,
				m_ProtectionCallback.BlockedLoginNamesChanged);
		}

		public bool IsRequestBlocked(string methodType, string ipAddress, string loginName)
		{
			var stampUtc = DateTime.UtcNow;
			if(m_HttpCounter != null)
				m_HttpCounter.Register(methodType, stampUtc);

			var result = false;

			// A null address or login skips its check. IsBlocked also records the request in that
			// key's history, so each call counts toward the limit.
			if(m_IpAddress != null && ipAddress != null && m_IpAddress.IsBlocked(ipAddress))
				result = true;

			// Runs even when the IP check already blocked, so the login history is fed by the same
			// request.
			if(m_Logins != null && loginName != null && m_Logins.IsBlocked(loginName))
				result = true;

			return result;
		}

		public BlockedItem[] GetBlockedIpAddresses()
		{
			// The cache drops entries whose expiry is not after this stamp, so only time still to
			// run is reported.
			if(m_IpAddress != null)
				return m_IpAddress.GetBlocked(DateTime.UtcNow);
			return NoneBlocked;
		}

		public BlockedItem[] GetBlockedLoginNames()
		{
			if(m_Logins != null)
				return m_Logins.GetBlocked(DateTime.UtcNow);
			return NoneBlocked;
		}
	}
}
