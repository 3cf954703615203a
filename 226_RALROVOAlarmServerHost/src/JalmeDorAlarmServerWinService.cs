/*
 * Hosts the alarm server as a Windows service. OnStart builds the server from two app settings,
 * the history database file and the file-system storage root, and starts it on a background thread
 * so that OnStart returns promptly. m_Running is shared between that thread and OnStop: it becomes
 * true once the start attempt finishes, whether or not it succeeded, and a failed start ends the
 * process. OnStop waits for that flag, stops the server on another thread, and keeps requesting
 * extra stop time until the stopping thread clears the flag.
 */
using System;
using System.Configuration.Install;
using System.Data.SQLite;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Threading;
using RALROVO.Core.Configuration;
using RALROVO.Core.Install;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Persistence.Storage.FileSystemStorage;
using RALROVO.AlarmServer;
using RALROVO.AlarmServer.History;
using System.Diagnostics;

namespace RALROVO.AlarmServer.Host
{
    partial class JalmeDorAlarmServerWinService : ServiceBase
    {
        private ServerImplementation m_AlarmServer;
        /// <summary>
        /// Volatile because the worker threads write it and OnStop polls it from the service
        /// thread.
        /// </summary>
        private volatile bool m_Running;
        private string m_InstanceName;
        private bool m_ConfigFileSpecified;

        /// <summary>
        /// Creates the service and hands it to ServiceBase.Run, which blocks while the service
        /// control manager drives OnStart and OnStop.
        /// </summary>
        internal static void Lauch(string instanceName, bool configFileSpecified)
        {
            var service = new JalmeDorAlarmServerWinService();

            service.m_InstanceName = instanceName;
            service.m_ConfigFileSpecified = configFileSpecified;
            
            ServiceBase.Run(service);
        }

        public JalmeDorAlarmServerWinService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "Starting Zalnofen Alarm Server.");

            m_Running = false;

            new Thread((state) =>
                {
                    bool problems = true;

                    try
                    {
                        var historyDb = AppSettingsGetter.GetString("historyDatabaseFile", null);
                        var fileStorage = AppSettingsGetter.GetString("fileSystemStorageRoot", null);
                        SQLiteAccess historyStorage = new SQLiteAccess(historyDb, AlarmsTraceSource.Engine);
                        m_AlarmServer = new ServerImplementation(new SlotStorage(new FileSystemPersistentStore(fileStorage)), historyStorage);
                      
                        m_AlarmServer.Start();

                        problems = false;

                        AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "Zalnofen Alarm Server has started.");
                    }
                    catch (AddressAccessDeniedException addrDeniedEx)
                    {
                        AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Zalnofen Alarm Server cannot be started - the process must have rights for HTTP server communication: {0}", addrDeniedEx.ToString());
                    }
                    catch (Exception e)
                    {
                        AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Zalnofen Alarm Server cannot be started: {0}", e.ToString());
                    }
                    finally
                    {
                        // Set even after a failed start so that a pending OnStop never waits
                        // forever; on failure the process exits right after this.
                        m_Running = true;
                        AlarmsTraceSource.Engine.Flush();
                    }

                    if (problems)
                    {
                        // Just quit because the server could not be started.
                        System.Environment.Exit(-100);
                    }
                }
                ).Start();
        }

        protected override void OnStop()
        {
            try
            {
                // Waits for the start thread to finish its attempt, so Stop is never called while
                // the server is still being created.
                while (!m_Running)
                {
                    Thread.Sleep(1000);
                }

                new Thread((state) => {
                    try
                    {
                        m_AlarmServer.Stop();
                    }
                    catch (Exception e)
                    {
                        AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Zalnofen Alarm Server cannot be stopped: {0}", e.ToString());
                    }
                    finally
                    {
                        m_AlarmServer = null;
                        // Clearing the flag ends the wait loop below.
                        m_Running = false;
                        AlarmsTraceSource.Engine.Flush();
                    }
                }
                ).Start();

                // Each loop pass asks for one second more than the previous one, so the first
                // request is 201000 ms and the second is 202000 ms, which keeps extending the stop
                // while Stop is still running.
                var counterProgress = 200000;

                while (m_Running)
                {
                    Thread.Sleep(1000);
                    counterProgress += 1000;
                    RequestAdditionalTime(counterProgress);
                }
                
                AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Stop, 0, "Zalnofen Alarm Server stopped.");
            }
            finally
            {
                AlarmsTraceSource.Engine.Flush();
            }
        }
    }
}
