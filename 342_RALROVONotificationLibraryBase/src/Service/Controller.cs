/*
 * Runs a process-wide timer that periodically calls ProcessAllGraphs on each registered
 * notification library that has graph processing enabled. Registration and deregistration share a
 * lock and start the timer with the first instance and stop it after the last. Initialize must
 * therefore run before the first registration to set the logger and interval. Each tick works on a
 * snapshot of the instances and processes them one after another, logging a failure of any one
 * instance instead of passing it on. A flag and a semaphore keep ticks from processing
 * concurrently.
 */
using RALROVO.NotificationLibrary.Shared;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALROVO.NotificationLibrary.Base.Service
{
    /// <summary>
    /// Controller runtime services.
    /// </summary>
    public class Controller
    {
        #region PRIVATE : Constructors and destructor -------------------------------------------

        /// <summary>
        /// Private, so the only instance comes from Instance. The interval defaults to 5000 ms
        /// until Initialize changes it.
        /// </summary>
        Controller()
        {
            m_NotificationLibraryInstances = new List<INotificationLibrary>();
            m_Interval = 5000;

            m_ControllerSemaphor = new SemaphoreSlim(1, 1);
        }

        #endregion

        #region PUBLIC : Static API ------------------------------------------------------------

        /// <summary>
        /// Singleton.
        /// </summary>
        public static Controller Instance
        {
            get
            {
                // The static lock ensures concurrent first access creates a single instance; the
                // same lock also guards the instance list.
                lock (m_ControllerLock)
                {
                    if (m_Controller == null) m_Controller = new Controller();
                }
                return (m_Controller);
            }
        }

        #endregion
        
        #region PRIVATE : Timer cycle handling -------------------------------------------------

        void Start()
        {
            // The interval is read only here, so calling Initialize after the timer has started
            // does not change the running period.
            m_Timer = new System.Timers.Timer();
            // With AutoReset the timer keeps firing every interval, even while an earlier tick's
            // async work is still running; the tick handler guards against overlap.
            m_Timer.AutoReset = true;
            m_Timer.Interval = m_Interval;
            m_Timer.Elapsed += ProcessNotificationLibraryInstances;
            m_Timer.Start();
        }

        void Stop()
        {
            m_Timer.Stop();
            m_Timer.Elapsed -= ProcessNotificationLibraryInstances;
            m_Timer.Dispose();
            m_Timer = null;
        }

        /// <summary>
        /// Timer event handler, raised on a thread-pool thread.
        /// </summary>
        async void ProcessNotificationLibraryInstances(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A tick that arrives while a cycle is still running is skipped, not queued.
            if (!m_IsInProcess)
            {
                m_IsInProcess = true;

                try
                {
                    // The semaphore admits one cycle at a time, covering ticks that pass the flag
                    // check together.
                    await m_ControllerSemaphor.WaitAsync();
                    try
                    {
                        // A copy taken under m_ControllerLock is enumerated, so registering or
                        // deregistering during a cycle does not disturb it.
                        INotificationLibrary[] instances;
                        lock (m_ControllerLock)
                        {
                            instances = m_NotificationLibraryInstances.ToArray();
                        }

                        // Instances are processed sequentially in registration order. Ones with
                        // processing disabled are skipped for this tick but stay registered.
                        foreach (INotificationLibrary notificationLibrary in instances.Where(x => x.IsProcessGraphsEnabled()))
                        {
                            string logOperation = $"{GetType().Name}.{nameof(ProcessNotificationLibraryInstances)} => {notificationLibrary.GetLibraryType()}";
                            try
                            {
                                #region Pro ProcessAllGraphs jedne instance knihovny na notifikace => chyba v jedne instanci nesmí ovlivnit ostatní knihovny

                                var result = await notificationLibrary.ProcessAllGraphs();
                                m_Logger.LogTrace($"{logOperation} -> {result}");

                                #endregion
                            }
                            catch (Exception exc)
                            {
                                // Logging here instead of rethrowing keeps one failing instance
                                // from stopping the others in the same cycle.
                                m_Logger.LogError(exc, logOperation);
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
                    // Reset in finally so later ticks can run even if the cycle threw.
                    m_IsInProcess = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Controller initialization.
        /// </summary>
        /// <param name="loggerFactory">Factory for product event log.</param>
        /// <param name="interval">Controller cycle interval in milliseconds.</param>
        public void Initialize(ILoggerFactory loggerFactory, double interval)
        {
            // Must precede registration, because the tick handler writes to m_Logger, which stays
            // null until set here.
            m_Logger = loggerFactory.CreateLogger<Controller>();
            m_Interval = interval;
        }

        /// <summary>
        /// Register instance to controller processing.
        /// Controller must be initialize first!
        /// </summary>
        /// <param name="instance">Instance</param>
        /// <returns>Result of operation.</returns>
        public Result RegisterNotificationLibraryInstance(INotificationLibrary instance)
        {
            lock (m_ControllerLock)
            {
                // Contains uses the instance's Equals, so registering the same instance twice
                // returns AlreadyExists.
                if (m_NotificationLibraryInstances.Contains(instance))
                {
                    return new Result(ResultCodeType.AlreadyExists, "NotificationLibraryInstance is already registered");
                }

                m_NotificationLibraryInstances.Add(instance);

                // Only the first registration starts the timer; later ones join the running cycle.
                if (m_NotificationLibraryInstances.Count == 1) Start();

                return new Result(ResultCodeType.Ok);
            }
        }

        /// <summary>
        /// Deregister instance from controller processing.
        /// Controller must be initialize first!
        /// </summary>
        /// <param name="instance">Instance</param>
        /// <returns>Result of operation.</returns>
        public Result DeregisterNotificationLibraryInstance(INotificationLibrary instance)
        {
            lock (m_ControllerLock)
            {
                if (!m_NotificationLibraryInstances.Contains(instance))
                {
                    return new Result(ResultCodeType.NotExists, "NotificationLibraryInstance is not registered");
                }

                m_NotificationLibraryInstances.Remove(instance);

                // Removing the last instance stops and disposes the timer; a later registration
                // builds a new one.
                if (m_NotificationLibraryInstances.Count == 0) Stop();

                return new Result(ResultCodeType.Ok);
            }
        }

        private static Controller m_Controller;
        private static object m_ControllerLock = new object();

        private SemaphoreSlim m_ControllerSemaphor;

        private System.Timers.Timer m_Timer;
        /// <summary>
        /// Marked volatile so the check in the tick handler sees a value written on another timer
        /// thread.
        /// </summary>
        private volatile bool m_IsInProcess;

        List<INotificationLibrary> m_NotificationLibraryInstances;

        ILogger m_Logger;

        double m_Interval;
    }
}
