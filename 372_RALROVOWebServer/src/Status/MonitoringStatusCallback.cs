/*
 * Receives the protection events from Guardian and stores each as a named value in a ValuesStore,
 * tracing some of them. It keeps its own set of blocked IP addresses so it can publish them as one
 * comma-joined string. GetServerInfo returns the store's snapshot only after an admin user and
 * password check. When database access is active, a timer fires every configured period. Each time
 * it snapshots the store and opens a WCF channel, verifies the database credentials and converts
 * each value to a record. It then saves the batch and closes the channel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Authentication;
using System.Timers;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.RemoteAccess.WebAdministration;
using RALROVO.Core.ServerMonitor;
using RALROVO.Core.ServerMonitor.Core;
using RALROVO.Core.ServerMonitor.Shared;
using RALROVO.Db.Server.Shared;
using RALROVO.WebServer.Protection;
using Timer = System.Timers.Timer;

namespace RALROVO.WebServer.Status
{
	public class MonitoringStatusCallback : IProtectionCallback
	{
		#region Variables

		/// <summary>
		/// Store keys, built once in the constructor as the monitoring path followed by a fixed
		/// suffix.
		/// </summary>
		private readonly string MonitoringPath;
		private readonly string MonitoringOfCounterPeriod;
		private readonly string MonitoringOfHttpGetCount;
		private readonly string MonitoringOfHttpGetCountTotal;
		private readonly string MonitoringOfHttpPostCount;
		private readonly string MonitoringOfHttpPostCountTotal;
		private readonly string MonitoringOfBlockedIpAddressesString;
		private readonly string MonitoringOfBlockedIpAddressesCount;
		private readonly string MonitoringOfBlockedLoginNamesCount;
		private readonly TraceSource m_Trace;
		private readonly string m_Admin;
		private readonly string m_Pswd;
		/// <summary>
		/// Currently blocked IP addresses. Only the keys are read, to build the published list.
		/// </summary>
		private readonly Dictionary<string, bool> m_BlockedIpAddresses;
		private readonly ValuesStore m_Store;

		private readonly TimeSpan m_Period;
		private readonly Timer m_WriteTimer;

		private readonly string m_DbUrl;
		private readonly string m_DbEndpoint;
		private readonly bool m_DbGZip;
		private readonly bool m_DbSSL;
		private readonly Credentials m_DbCredentials;

		#endregion
		#region Constructors

		public MonitoringStatusCallback(
			string monitoringPath,
			ServerMonitorConfigElement monitoring,
			RalrovoDbAccessElement ralrovoDb,
			TraceSource trace)
		{
			if(string.IsNullOrEmpty(monitoringPath))
				throw new ArgumentNullException("monitoringPath");

			// The prefix is joined with no separator: a path of "Web." gives keys such as
			// "Web.HttpGetCount".
			MonitoringPath = monitoringPath;
			MonitoringOfCounterPeriod = MonitoringPath + "CounterPeriod";
			MonitoringOfHttpGetCount = MonitoringPath + "HttpGetCount";
			MonitoringOfHttpGetCountTotal = MonitoringPath + "HttpGetCountTotal";
			MonitoringOfHttpPostCount = MonitoringPath + "HttpPostCount";
			MonitoringOfHttpPostCountTotal = MonitoringPath + "HttpPostCountTotal";
			MonitoringOfBlockedIpAddressesString = MonitoringPath + "BlockedIpAddressesString";
			MonitoringOfBlockedIpAddressesCount = MonitoringPath + "BlockedIpAddressesCount";
			MonitoringOfBlockedLoginNamesCount = MonitoringPath + "BlockedLoginNamesCount";

			m_Admin = monitoring.UserName;
			m_Pswd = monitoring.Password;
			m_BlockedIpAddresses = new Dictionary<string, bool>();
			m_Store = new ValuesStore(monitoring.MonitorId, null);
			// Every value is seeded with empty text or zero, so each one exists in the store
			// before any event arrives.
			m_Store.SetValue(MonitoringOfCounterPeriod, string.Empty, null);
			m_Store.SetValue(MonitoringOfHttpGetCount, 0, null);
			m_Store.SetValue(MonitoringOfHttpGetCountTotal, 0, null);
			m_Store.SetValue(MonitoringOfHttpPostCount, 0, null);
			m_Store.SetValue(MonitoringOfHttpPostCountTotal, 0, null);
			m_Store.SetValue(MonitoringOfBlockedIpAddressesString, string.Empty, null);
			m_Store.SetValue(MonitoringOfBlockedIpAddressesCount, 0, null);
			m_Store.SetValue(MonitoringOfBlockedLoginNamesCount, 0, null);

			m_DbUrl = ralrovoDb.Url;
			m_DbEndpoint = ralrovoDb.Endpoint;
			m_DbGZip = ralrovoDb.Gzip;
			m_DbSSL = ralrovoDb.Ssl;
			m_DbCredentials = new Credentials(ralrovoDb.UserName, ralrovoDb.Password);
			// Also used as the Interval of every written record, expressed in seconds.
			m_Period = ralrovoDb.Period;
			// With access inactive, m_WriteTimer stays null, so no record is written and Dispose
			// must test for null.
			if(ralrovoDb.Active)
			{
				m_WriteTimer = new Timer(ralrovoDb.Period.TotalMilliseconds);
				m_WriteTimer.Elapsed += WriteServerState;
				m_WriteTimer.AutoReset = true;
				m_WriteTimer.Enabled = true;
				m_WriteTimer.Start();
			}

			m_Trace = trace;
		}

		#endregion
		#region IProtectionCallback

		public void CounterPeriodChanged(DateTime stampUtc, TimeSpan period)
		{
			// The TimeSpan is stored as text, so a 5-minute period becomes "00:05:00".
			m_Store.SetValue(MonitoringOfCounterPeriod, period.ToString(), null);
		}

		public void HttpGetRequestsCountChanged(DateTime stampUtc, int count)
		{
			m_Store.SetValue(MonitoringOfHttpGetCount, count, null);
			if(m_Trace != null)
				m_Trace.TraceInformation("{0}: {1} Http Get", stampUtc, count);
		}

		public void HttpGetRequestsCountTotalChanged(DateTime stampUtc, int total)
		{
			m_Store.SetValue(MonitoringOfHttpGetCountTotal, total, null);
		}

		public void HttpPostRequestsCountChanged(DateTime stampUtc, int count)
		{
			m_Store.SetValue(MonitoringOfHttpPostCount, count, null);
			if(m_Trace != null)
				m_Trace.TraceInformation("{0}: {1} Http Post", stampUtc, count);
		}

		public void HttpPostRequestsCountTotalChanged(DateTime stampUtc, int total)
		{
			m_Store.SetValue(MonitoringOfHttpPostCountTotal, total, null);
		}

		public void BlockedIpAddressesChanged(
			DateTime stampUtc,
			bool blocked,
			string ipAddress,
			int count)
		{
			// The count comes from the cache's blocked dictionary, so it can be stored before the
			// local set below is updated.
			m_Store.SetValue(MonitoringOfBlockedIpAddressesCount, count, null);
			string[] keys = null;
			// Events arrive from request threads and from the cache's timer thread, so the set is
			// locked while it changes and is copied.
			lock(m_BlockedIpAddresses)
			{
				if(blocked)
				{
					// Blocking a listed address twice is ignored, and unblocking an unlisted one
					// changes nothing.
					if(!m_BlockedIpAddresses.ContainsKey(ipAddress))
						m_BlockedIpAddresses.Add(ipAddress, true);
				}
				else if(m_BlockedIpAddresses.ContainsKey(ipAddress))
				{
					m_BlockedIpAddresses.Remove(ipAddress);
				}

				keys = new string[m_BlockedIpAddresses.Count];
				m_BlockedIpAddresses.Keys.CopyTo(keys, 0);
			}

			// Blocked "a" and "b" are published as "a,b". With none blocked, the value is empty
			// text.
			m_Store.SetValue(MonitoringOfBlockedIpAddressesString, string.Join(",", keys), null);
			if(m_Trace != null)
				m_Trace.TraceInformation(
					"{0}: IP address '{1}' {2} (Total {3})",
					stampUtc,
					ipAddress,
					blocked ? "blocked" : "unblocked",
					count);
		}

		public void BlockedLoginNamesChanged(
			DateTime stampUtc,
			bool blocked,
			string loginName,
			int count)
		{
			// Only the count is kept for login names. No list of names is stored.
			m_Store.SetValue(MonitoringOfBlockedLoginNamesCount, count, null);
			if(m_Trace != null)
				m_Trace.TraceInformation(
					"{0}: Login name '{1}' {2} (Total {3})",
					stampUtc,
					loginName,
					blocked ? "blocked" : "unblocked",
					count);
		}

		public void CheckCredentials(AdminCredentials credentials)
		{
			// A mismatch of either the user or the password throws InvalidCredentialException, so
			// callers get an exception rather than a result.
			if(credentials.User != m_Admin || credentials.Password != m_Pswd)
				throw new InvalidCredentialException();
		}

		public ServerInfo GetServerInfo(AdminCredentials credentials)
		{
			CheckCredentials(credentials);
			return m_Store.GetInfo();
		}

		#endregion
		#region Helpers - CreateDbService

		/// <summary>
		/// Returns null when the channel cannot be built, the call fails or the credentials are
		/// rejected, and WriteServerState then writes nothing.
		/// </summary>
		IHistoryAccess CreateDbService()
		{
			IHistoryAccess result = null;
			try
			{
				// Create service
				var factory = WcfEndpointFactory.CreateChannelFactory<IHistoryAccess>(
					m_DbEndpoint,
					m_DbGZip,
					m_DbSSL);
				// Closing the channel also closes its factory through the Closed handler. The
				// credential check that follows is the first remote call, so a connection failure
				// shows up there.
				result = factory.CreateChannel(new System.ServiceModel.EndpointAddress(m_DbUrl));
				((System.ServiceModel.ICommunicationObject) result).Closed += (s, a) => CloseChannel(factory);

				// Check access
				if(!result.CheckCredentials(m_DbCredentials))
				{
					if(m_Trace != null)
						m_Trace.TraceEvent(TraceEventType.Error, 0, "Source credentials not valid.");
					CloseChannel(result);
					return null;
				}

				return result;
			}
			catch(Exception ex)
			{
				if(m_Trace != null)
					m_Trace.TraceEvent(
						TraceEventType.Error,
						0,
						"Ralrovo DB access failed. Exception: {0}.",
						ex.Message);
				// result is still null when the factory or channel creation failed, and
				// CloseChannel just returns for a null.
				CloseChannel(result);
				return null;
			}
		}

		/// <summary>
		/// Close can throw on a faulted channel. Abort then tears it down without a graceful
		/// handshake.
		/// </summary>
		private static void CloseChannel(object channel)
		{
			var comm = channel as System.ServiceModel.ICommunicationObject;
			if(comm == null)
				return;
			try
			{
				comm.Close();
			}
			catch(Exception)
			{
				comm.Abort();
			}
		}

		#endregion
		#region Helpers - Record writing

		static ValueRecord ConvertValueToRecord(
			string serverId,
			DateTime stampUtc,
			TimeSpan interval,
			MonitoredValue value)
		{
			// Two identifying keys, the instance and the variable id, plus the unit, which is not
			// an identifying key.
			var keys = new KeyValuePair[3];
			keys[0] = new KeyValuePair(true, "ApiGuardianInstance", serverId);
			keys[1] = new KeyValuePair(true, "MonitoredVariable", value.Id);
			keys[2] = new KeyValuePair(false, "Unit", value.Unit);

			// The record type is chosen by TypeName. Int32 text is parsed and widened to long, and
			// any other type throws.
			if(value.TypeName == "System.Int32")
				return new ValueRecord(stampUtc, (long) int.Parse(value.Value))
				{
					Keys = keys,
					Interval = interval.TotalSeconds,
				};

			if(value.TypeName == "System.String")
				return new ValueRecord(stampUtc, value.Value)
				{
					Keys = keys,
					Interval = interval.TotalSeconds,
				};

			throw new InvalidOperationException("Unknown type of monitored value.");
		}

		void WriteServerState(object sender, ElapsedEventArgs e)
		{
			var stampUtc = DateTime.UtcNow;
			var info = m_Store.GetInfo();

			var service = CreateDbService();
			if(service != null)
			{
				var records = new List<ValueRecord>();
				// A value that fails to convert is traced and skipped, and the rest are still
				// saved.
				foreach(var monitored in info.MonitoredValues)
					try
					{
						var record = ConvertValueToRecord(m_Store.Id, stampUtc, m_Period, monitored);
						records.Add(record);
					}
					catch(Exception)
					{
						if(m_Trace != null)
							m_Trace.TraceEvent(
								TraceEventType.Error,
								0,
								"Fail to convert monitored value '{0}'.",
								monitored);
					}

				try
				{
					// The finally block closes the channel even when SaveData throws.
					service.SaveData(m_DbCredentials, records);
				}
				finally
				{
					CloseChannel(service);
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
				// The timer is null when database writing was not active.
				if(m_WriteTimer != null)
				{
					m_WriteTimer.Stop();
					m_WriteTimer.Elapsed -= WriteServerState;
				}
			}
			disposed = true;
		}

		#endregion
	}
}
