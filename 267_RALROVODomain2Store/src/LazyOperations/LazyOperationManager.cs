/*
 * Queues deferred actions in a static list and runs them from a timer that fires every 500 ms.
 * Each tick reads the queue length, opens one bundle transaction, and runs that many actions from
 * the head of the list. Each action that is not read-only gets its own transaction, which is
 * committed on success or rolled back on exception. A volatile flag stops a tick from entering the
 * loop while another is running. Initialize supplies the logger, and WaitAndClearActionListAsync
 * lets a caller drain the queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Store.LazyOperations
{
	internal class LazyOperationManager
	{
		private const int INTERNAL_TIMER_PERIOD = 500;
		#region Private Fields
		/// <summary>
		/// Each entry pairs an action with whether it is read-only; read-only actions run in the
		/// bundle transaction instead of their own.
		/// </summary>
		private static List<Tuple<Action<string>, bool>> m_ActionLst;
		private static ReaderWriterLockSlim m_ActionLstLock;
		/// <summary>
		/// Set while a tick is processing; volatile so every timer thread reads the latest value.
		/// </summary>
		private static volatile bool m_IsLazyActionsInProgess;
		private static System.Timers.Timer m_InternalTimer;
		private static ILogger m_Logger;
		#endregion

		#region Static Constructor
		static LazyOperationManager()
		{
			m_ActionLst = new List<Tuple<Action<string>, bool>>();
			m_ActionLstLock = new ReaderWriterLockSlim();
			m_InternalTimer = new System.Timers.Timer();
			m_InternalTimer.Elapsed += DoLazyActionsEvent;
			m_InternalTimer.Interval = INTERNAL_TIMER_PERIOD;
			m_InternalTimer.AutoReset = true;
			// The timer starts as soon as the type is first used, which can be before Initialize;
			// until then m_Logger is null and action errors go unlogged.
			m_InternalTimer.Start();
		}
		#endregion
		public static void Initialize(ILoggerFactory loggerFactory)
		{
			m_Logger = loggerFactory?.CreateLogger<LazyOperationManager>();

			if (m_Logger == null)
			{
				throw new RALROVO.Domain2.Shared.Exception.DomainException(DomainExceptionType.UNKNOWN_ERROR, $"LazyOperationManager: logger is null");
			}
		}
		/// <summary>
		/// Appends under the write lock, so actions run in the order they were added.
		/// </summary>
		public static void AddAction(Action<string> action, bool isReadnOnlyTransaction = false)
		{
			if (action == null)
			{
				throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"LazyOperationManager: action can't be null!");
			}

			m_ActionLstLock.EnterWriteLock();

			try
			{
				m_ActionLst.Add(new Tuple<Action<string>, bool>(action, isReadnOnlyTransaction));
			}
			finally
			{
				m_ActionLstLock.ExitWriteLock();
			}
		}
		public static AuditMessageCtx CreateCustomCopyOfAuditMessageCtxForLazyOper(AuditMessageCtx auditMessageCtx)
		{
			return auditMessageCtx?.CreateCustomCopyAndExtendDebugDiagnosticId("LazyOperationManager");
		}

		/// <summary>
		/// Returns the head without removing it; the caller removes it after running, so the same
		/// entry comes back until RemoveAction is called.
		/// </summary>
		private static Tuple<Action<string>, bool> GetNextAction()
		{
			m_ActionLstLock.EnterReadLock();

			try
			{
				if (m_ActionLst.Count > 0)
				{
					return m_ActionLst[0];
				}
				return null;
			}
			finally
			{
				m_ActionLstLock.ExitReadLock();
			}
		}
		public static int GetActionLstCount()
		{
			m_ActionLstLock.EnterReadLock();

			try
			{
				return m_ActionLst.Count;
			}
			finally
			{
				m_ActionLstLock.ExitReadLock();
			}
		}
		private static void ClearActionList()
		{
			m_ActionLstLock.EnterWriteLock();

			try
			{
				m_ActionLst.Clear();
			}
			finally
			{
				m_ActionLstLock.ExitWriteLock();
			}
		}
		private static void RemoveAction(Tuple<Action<string>, bool> action)
		{
			m_ActionLstLock.EnterWriteLock();

			try
			{
				m_ActionLst.Remove(action);
			}
			finally
			{
				m_ActionLstLock.ExitWriteLock();
			}
		}
		/// <summary>
		/// Polls every 100 ms until the queue is empty or about timeoutMilisec + 100 ms has passed
		/// (10100 ms with the default), then clears whatever remains, so actions still queued after
		/// the wait never run.
		/// </summary>
		public static async Task WaitAndClearActionListAsync(int timeoutMilisec = 10000)
		{
			if (GetActionLstCount() > 0)
			{
				await Task.Run(() =>
				{
					Stopwatch stopwatch = new Stopwatch();
					stopwatch.Start();

					while (stopwatch.ElapsedMilliseconds < (timeoutMilisec + 100))
					{
						System.Threading.Thread.Sleep(100);

						if (GetActionLstCount() == 0)
						{
							break;
						}
					}
					stopwatch.Stop();
				});

				ClearActionList();
			}
		}

		private static void DoLazyActionsEventHandler()
		{
			if (m_IsLazyActionsInProgess)
			{
				return;
			}

			m_IsLazyActionsInProgess = true;

			// Only this many actions are processed in this tick; actions added during the loop go
			// to the tail and wait for a later tick.
			int actionLstCount = GetActionLstCount();

			if (actionLstCount <= 0)
			{
				m_IsLazyActionsInProgess = false;
				return;
			}

			string transactionName = null;
			string transactionNameBundle = "LazyOperationManager_ActionBundle_" + Guid.NewGuid().ToString();
			Store.GetInstance().StartTransaction(transactionNameBundle, true);
			using (StoreStatisticsOperator storeOperator = new StoreStatisticsOperator(transactionNameBundle, "LazyOperationManager.ActionBundle", null))
			{
				try
				{
					for (int i = 0; i < actionLstCount; i++)
					{
						Tuple<Action<string>, bool> actionTuple = GetNextAction();

						if (actionTuple == null || actionTuple.Item1 == null)
						{
							continue;
						}
						if (actionTuple.Item2 == false)
						{
							transactionName = "LazyOperationManager_Action_" + Guid.NewGuid().ToString();
							Store.GetInstance().StartTransaction(transactionName, false);
						}
						else
						{
							transactionName = null;
						}
						bool isExceptionDetected = false;
						try
						{
							using (StoreStatisticsOperator storeOperator2 = new StoreStatisticsOperator(transactionNameBundle, "LazyOperationManager.Action", null))
							{
								// Read-only actions receive the bundle transaction name, the
								// others their own transaction name.
								actionTuple.Item1(string.IsNullOrEmpty(transactionName) ? transactionNameBundle : transactionName);
							}
						}
						catch (Exception ex)
						{
							isExceptionDetected = true;
							m_Logger?.LogError(ex, $" >> RALROVO.Domain2 Server Exception: LazyOperationManager");

							if (!string.IsNullOrEmpty(transactionName))
							{
								Store.GetInstance().RollbackTransaction(transactionName);
							}
						}
						finally
						{
							// The entry is removed whether or not the action threw, so a failing
							// action is not retried; the commit follows the removal.
							RemoveAction(actionTuple);

							if (!string.IsNullOrEmpty(transactionName) && isExceptionDetected == false)
							{
								Store.GetInstance().CommitTransaction(transactionName);
							}
						}
					}
				}
				finally
				{
					// The bundle is committed even when one of its actions threw.
					Store.GetInstance().CommitTransaction(transactionNameBundle);
				}
			}
			// This is not inside a finally. If setup or the bundle commit throws, the flag is
			// reset by DoLazyActionsEvent instead.
			m_IsLazyActionsInProgess = false;
		}
		private static void DoLazyActionsEvent(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				DoLazyActionsEventHandler();
			}
			catch
			{
				m_IsLazyActionsInProgess = false;
				throw;
			}
		}
	}
}
