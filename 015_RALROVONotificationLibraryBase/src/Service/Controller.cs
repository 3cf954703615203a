/*
 * Runs registered notification library instances on a shared timer. A single process-wide instance
 * is created lazily. The first registration starts a repeating timer and removing the last one
 * stops it, and on each tick every registered instance's ProcessAllGraphs is awaited in turn.
 * Initialize should be called before the first registration, because Start reads the interval and
 * the tick handler writes to the logger.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using RALROVO.NotificationLibrary.Shared;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Base.Service
{
	public class Controller
	{
		/// <summary>
		/// Guards both singleton creation and the instance list, so registration, deregistration
		/// and the snapshot taken on each tick never run at the same time.
		/// </summary>
		private readonly static object m_ControllerLock = new object();
		private static Controller m_Controller;
		private System.Threading.SemaphoreSlim m_ControllerSemaphor;
		private Timer m_Timer;
		/// <summary>
		/// Set while a pass runs, so ticks that arrive meanwhile return at once instead of
		/// queueing.
		/// </summary>
		private volatile bool m_IsInProcess;
		private List<INotificationLibrary> m_NotificationLibraryInstances;
		private ILogger m_Logger;
		/// <summary>
		/// Milliseconds between ticks; 5000 until Initialize sets another value.
		/// </summary>
		private double m_Interval;

		private Controller()
		{
			m_NotificationLibraryInstances = new List<INotificationLibrary>();
			m_Interval = 5000d;
			m_ControllerSemaphor = new System.Threading.SemaphoreSlim(1, 1);
		}

		public static Controller Instance
		{
			get
			{
				lock (m_ControllerLock)
				{
					if (m_Controller == null)
					{
						m_Controller = new Controller();
					}
				}

				return m_Controller;
			}
		}

		private void Start()
		{
			m_Timer = new Timer();
			m_Timer.AutoReset = true;
			// The interval is read only here, so calling Initialize after the timer has started
			// leaves the running timer unchanged.
			m_Timer.Interval = m_Interval;
			m_Timer.Elapsed += ProcessNotificationLibraryInstances;
			m_Timer.Start();
		}

		private void Stop()
		{
			m_Timer.Stop();
			m_Timer.Elapsed -= ProcessNotificationLibraryInstances;
			m_Timer.Dispose();
			m_Timer = null;
		}

		/// <summary>
		/// Declared async void because it handles Timer.Elapsed; exceptions thrown by each instance
		/// are caught inside the loop so they do not leave the handler.
		/// </summary>
		private async void ProcessNotificationLibraryInstances(object sender, ElapsedEventArgs e)
		{
			if (!m_IsInProcess)
			{
				m_IsInProcess = true;
				try
				{
					await m_ControllerSemaphor.WaitAsync();

					try
					{
						List<INotificationLibrary> instances;
						lock (m_ControllerLock)
						{
							// The list is copied under the lock, so registrations made during the
							// awaits below do not change the collection being enumerated.
							instances = new List<INotificationLibrary>(m_NotificationLibraryInstances);
						}

						foreach (var instance in instances)
						{
							string logOperation = "Controller.ProcessNotificationLibraryInstances => " + instance.GetLibraryType();
							try
							{
								Result res = await instance.ProcessAllGraphs();
								m_Logger.LogTrace(logOperation + " -> " + res.ToString());
							}
							catch (Exception ex)
							{
								// A failing instance is logged and the loop moves on to the next
								// one.
								m_Logger.LogError(ex, logOperation);
							}
						}
					}
					finally
					{
						m_ControllerSemaphor.Release();
					}
				}
				finally
				{
					// Cleared in finally, so a pass that fails does not block every later tick.
					m_IsInProcess = false;
				}
			}
		}

		public void Initialize(ILoggerFactory loggerFactory, double interval)
		{
			m_Logger = loggerFactory.CreateLogger<Controller>();
			m_Interval = interval;
		}

		public Result RegisterNotificationLibraryInstance(INotificationLibrary instance)
		{
			lock (m_ControllerLock)
			{
				// Contains uses the instance's equality, so registering the same object twice
				// fails.
				if (m_NotificationLibraryInstances.Contains(instance))
				{
					return new Result(ResultCodeType.OperationFailed, "NotificationLibraryInstance is already registered");
				}

				m_NotificationLibraryInstances.Add(instance);
				// A count of 1 means the list was empty before this call, so only the first
				// registration starts the timer.
				if (m_NotificationLibraryInstances.Count == 1)
				{
					Start();
				}

				return new Result(ResultCodeType.Success);
			}
		}

		public Result DeregisterNotificationLibraryInstance(INotificationLibrary instance)
		{
			lock (m_ControllerLock)
			{
				if (!m_NotificationLibraryInstances.Contains(instance))
				{
					return new Result(ResultCodeType.NotFound, "NotificationLibraryInstance is not registered");
				}

				m_NotificationLibraryInstances.Remove(instance);
				// The timer is stopped and disposed once the last instance is removed; a later
				// registration creates a new one.
				if (m_NotificationLibraryInstances.Count == 0)
				{
					Stop();
				}

				return new Result(ResultCodeType.Success);
			}
		}

	}
}
