/*
 * Times nested steps inside named parent operations and logs the whole trace when a parent runs
 * longer than its configured threshold. Callers bracket steps with Start and Stop under a parent
 * name, then call StopWholeParent, which may log and then drops that parent's data. Each call
 * first checks the config: tracing must be enabled and the parent must start with a KeyTimeGates
 * prefix, and rating calls also need EnabledRatingDiag. One lock guards the shared dictionary of
 * open parents, and a periodic sweep evicts parents left open longer than ten minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Shared.DebugDiagnostic
{
	public class TimePerformanceVer2
	{
		/// <summary>
		/// Every caller shares this one instance and therefore one dictionary of open parents.
		/// </summary>
		public static TimePerformanceVer2 GetInstance => m_instance;
		private static TimePerformanceVer2 m_instance = new TimePerformanceVer2();

		private TimePerformanceVer2()
		{
			m_Operations = new Dictionary<string, Operation>();
			m_OperationsLock = new object();
			m_MaxOperationDuration = new TimeSpan(0, 10, 0);
			m_Created = DateTime.UtcNow;
			m_PassToOutputByCreated = false;
		}

		private ILogger m_Logger;
		private TimePerfVer2Config m_Config;
		private readonly Dictionary<string, Operation> m_Operations;
		private readonly object m_OperationsLock;
		private readonly TimeSpan m_MaxOperationDuration;
		/// <summary>
		/// Counts StopWholeParent closes under the lock to schedule the stale-parent sweep.
		/// </summary>
		private int i;
		private DateTime m_Created;
		/// <summary>
		/// Becomes true once StartDelay has passed since the instance was created and is never
		/// reset, so slow-parent warnings stay silent during that start-up window.
		/// </summary>
		private bool m_PassToOutputByCreated;

		public void Init(ILoggerFactory loggerFactory, TimePerfVer2Config config)
		{
			// A null factory returns before m_Config is set as well. Init must have stored a
			// config before any other method runs, because they all read m_Config.
			if (loggerFactory == null)
				return;
			m_Logger = loggerFactory.CreateLogger<TimePerformanceVer2>();
			m_Config = config;
		}

		public void Start(string parent, string key, string additionalInfo = null, bool isRating = false)
		{
			if (string.IsNullOrEmpty(parent) || string.IsNullOrEmpty(key))
				return;
			// The filter matches prefixes: with a gate key "Api", the parent "ApiUsers" is traced
			// and "DbSync" is ignored.
			if (!m_Config.Enabled
			    || (isRating && !m_Config.EnabledRatingDiag)
			    || !m_Config.KeyTimeGates.Keys.Any(x => parent.StartsWith(x)))
				return;
			lock (m_OperationsLock)
			{
				DateTime now = DateTime.UtcNow;

				// A parent is created on its first Start, and its start time becomes the reference
				// for the total duration.
				if (!m_Operations.ContainsKey(parent))
					m_Operations.Add(parent, new Operation(parent, now));
				Operation op = m_Operations[parent];

				// Starting a key that is already open logs an error and keeps the first start
				// time.
				if (!op.AddStartOperation(key, now, additionalInfo))
					m_Logger?.LogError($"Key {key} already exists for parent {parent}");
			}
		}
		
		public void Stop(string parent, string key, string additionalInfo = null, bool isRating = false)
		{
			if (string.IsNullOrEmpty(parent) || string.IsNullOrEmpty(key))
				return;
			if (!m_Config.Enabled
			    || (isRating && !m_Config.EnabledRatingDiag)
			    || !m_Config.KeyTimeGates.Keys.Any(x => parent.StartsWith(x)))
				return;
			lock (m_OperationsLock)
			{
				// A Stop for an unknown parent is logged and dropped without creating it.
				if (!m_Operations.ContainsKey(parent))
				{
					m_Logger?.LogError($"Parent doesn't exist: {parent}");
					return;
				}

				DateTime now = DateTime.UtcNow;

				Operation op = m_Operations[parent];
				if(!op.AddStopOperation(key, now, additionalInfo))
					m_Logger?.LogError($"Key {key} does not exists for parent {parent}");
			}
		}
		
		/// <summary>
		/// getOtherInfoWhenWriteToLog is invoked only when a warning is written. Passing
		/// shouldParentExists false silences the error for a parent that was never started.
		/// </summary>
		public void StopWholeParent(string parent, Func<string> getOtherInfoWhenWriteToLog, bool shouldParentExists = true)
		{
			if (string.IsNullOrEmpty(parent))
				return;
			if (!m_Config.Enabled || 
			    !m_Config.KeyTimeGates.Keys.Any(x => parent.StartsWith(x)))
				return;

			if (!m_PassToOutputByCreated)
			{
				m_PassToOutputByCreated = DateTime.UtcNow - m_Created > m_Config.StartDelay;
			}
			
			lock (m_OperationsLock)
			{
				if (!m_Operations.ContainsKey(parent))
				{
					if(shouldParentExists)
						m_Logger?.LogError($"Parent doesn't exist: {parent}");
					return;
				}

				Operation operation = m_Operations[parent];
				if (m_PassToOutputByCreated)
				{
					// Uses the first gate whose key prefixes the parent. With "Api" set to 500, a
					// parent "ApiUsers" open for 620 ms is logged and one open for 400 ms is not.
					uint logIfMsBiggerThen = m_Config.KeyTimeGates.First(x => parent.StartsWith(x.Key)).Value;
					if (logIfMsBiggerThen < (DateTime.UtcNow - operation.ParentKeyStart).TotalMilliseconds)
						m_Logger?.LogWarning(
							$"Parent {parent} duration more than {logIfMsBiggerThen}ms" +
							$"{Environment.NewLine}" +
							$"{operation.GetOperationFullLog(Environment.NewLine)}" +
							$"{Environment.NewLine}" +
							$"Request:" +
							getOtherInfoWhenWriteToLog.Invoke());
				}

				// The parent's data is cleared and removed whether or not a warning was written.
				operation.ClearAllData();
				m_Operations.Remove(parent);

				// every 10000 operation -> check if there are some not closed operations
				// if yes, delete them 
				i++;
				// The sweep runs on the 10001st close, because i must exceed 10000, and then the
				// count restarts at 0.
				if(i > 10000)
				{
					DateTime now = DateTime.UtcNow;
					// ToArray snapshots the stale parents first, because removing entries while
					// enumerating the dictionary would throw.
					foreach (Operation n in m_Operations.Values.Where(x => now - x.ParentKeyStart > m_MaxOperationDuration).ToArray())
					{
						m_Logger?.LogError($"Parent {n.ParentKey} was not closed in {m_MaxOperationDuration.Minutes} minutes");
						m_Logger?.LogWarning($"Parent {n.ParentKey} registered operations:{Environment.NewLine}" +
						                     $"{n.GetOperationFullLog(Environment.NewLine)}" +
						                     Environment.NewLine);

						n.ClearAllData();
						m_Operations.Remove(n.ParentKey);
					}
					i = 0;
				}
			}
		}

		/// <summary>
		/// Per-parent record: start times and start order of the currently open keys, plus every
		/// START and STOP line written so far.
		/// </summary>
		private class Operation
		{
			public string ParentKey { get; private set; }
			public DateTime ParentKeyStart { get; private set; }
			
			private Dictionary<string, DateTime> m_OperationStart;
			private List<string> m_OperationKeys;
			private List<string> m_OperationLog;

			public Operation(string parentKey, DateTime start)
			{
				ParentKey = parentKey;
				ParentKeyStart = start;
				m_OperationStart = new Dictionary<string, DateTime>();
				m_OperationKeys = new List<string>();
				m_OperationLog = new List<string>();
			}

			public bool AddStartOperation(string operationKey, DateTime start, string additionalInfo)
			{
				// Only open keys are refused; after its Stop, a key can be started again.
				if (m_OperationKeys.Contains(operationKey))
					return false;
				
				m_OperationStart.Add(operationKey, start);
				m_OperationKeys.Add(operationKey);
				// The dash count is the key's position among open keys plus one: open "db", then
				// "cache" gives "- START (db)" and "-- START (cache)". "hh" is the 12-hour field,
				// so 13:05:02.120 prints as 01:05:02.120.
				m_OperationLog.Add(
					new string('-', m_OperationKeys.IndexOf(operationKey) + 1) +
					" START" +
					" (" + operationKey + ")" +
					", time=" + start.ToString("hh:mm:ss.fff") + 
					", info:" + additionalInfo);
				return true;
			}

			public bool AddStopOperation(string operationKey, DateTime stop, string additionalInfo)
			{
				if (!m_OperationKeys.Contains(operationKey))
					return false;
				// The depth is computed before removal, so the STOP line matches its START. A
				// start at 10:00:00.100 stopped at 10:00:00.350 logs "duration: 250 ms".
				m_OperationLog.Add(
					$"{new string('-', m_OperationKeys.IndexOf(operationKey) + 1)}" +
					$" STOP " +
					$" ({operationKey})" +
					$", time={stop.ToString("hh:mm:ss.fff")}" +
					$", duration: {(stop - m_OperationStart[operationKey]).TotalMilliseconds} ms" +
					$", info:{additionalInfo}");
				// Removing the key shifts any later-opened keys one dash shallower for their STOP
				// lines.
				m_OperationKeys.Remove(operationKey);
				m_OperationStart.Remove(operationKey);
				return true;
			}

			public string GetOperationFullLog(string separator)
			{
				// Returns all START and STOP lines in the order they were recorded.
				return string.Join(Environment.NewLine, m_OperationLog);
			}

			public void ClearAllData()
			{
				m_OperationStart.Clear();
				m_OperationKeys.Clear();
				m_OperationLog.Clear();
			}
		}
	}
}
