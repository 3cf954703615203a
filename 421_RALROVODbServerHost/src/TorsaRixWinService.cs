/*
 * Runs the database server as a Windows service for one named instance, keeping the service
 * control manager's start and stop calls short by doing the real work on separate threads. Lauch
 * stores the instance name and config flag on a new service object and blocks in ServiceBase.Run.
 * OnStart creates and starts ServerImplementation on a worker thread. OnStop waits for that start
 * to finish before stopping the server on another thread. The volatile m_Running flag is the
 * handshake between these threads.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

namespace RALROVO.Db.Server.Host
{
    using RALROVO.Db.Server.Engine;
    using RALROVO.Db.Server.Shared;

    class TorsaRixWinService : ServiceBase
    {
        private ServerImplementation m_DbServer;
        /// <summary>
        /// Set true when the start attempt finishes, successful or not, and back to false once the
        /// stop thread is done; OnStop polls it in both directions.
        /// </summary>
        volatile bool m_Running;
        string m_InstanceName;
        bool m_ConfigFileSpecified;

        public TorsaRixWinService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The main entry point for the process
        /// </summary>
        internal static void Lauch(string instanceName, bool configFileSpecified)
        {
            TorsaRixWinService service = new TorsaRixWinService();
            service.m_InstanceName = instanceName;
            service.m_ConfigFileSpecified = configFileSpecified;

            // Blocks until the service stops, so Main's return after Lauch happens only at
            // shutdown.
            ServiceBase.Run(new ServiceBase[] { service });
        }

        protected override void OnStart(string[] args)
        {
            RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, "Starting Zalnofen DB server.");
            m_Running = false;

            // Start the service in new thread
            // Avoid 30 seconds timeout
            Thread dbServerJoinableTaskFactoryThread = new Thread(delegate(object state)
            {
                // Stays true unless Start returns normally, so any failure to create or start the
                // server ends the process with exit code -100 after logging.
                bool stopService = true;
                try
                {
                    m_DbServer = new ServerImplementation(m_InstanceName, m_ConfigFileSpecified);
                    m_DbServer.Start(true, true);
                    stopService = false;
                    RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, "Zalnofen DB server has started.");
                }
                catch (System.ServiceModel.AddressAccessDeniedException exception)
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, string.Format("Zalnofen DB server cannot be started - the process must have rights for HTTP server communication: {0}", exception.ToString()));
                }
                catch (Exception exception)
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, string.Format("Zalnofen DB server cannot be started: {0}", exception.ToString()));
                }
                finally
                {
                    // Set even after a failure so that an OnStop arriving meanwhile does not wait
                    // forever.
                    m_Running = true;
                    RalrovoDbTraceSource.Engine.Flush();
                }

                if (stopService)
                    System.Environment.Exit(-100);
                
            });

            dbServerJoinableTaskFactoryThread.Start();
        }

        protected override void OnStop()
        {
            try
            {
                // If the process has not been started - wait
                while (!m_Running)
                    Thread.Sleep(1000);

                // Stop the service in new thread
                // Avoid 30 seconds timeout
                Thread dbServerJoinableTaskFactoryThread = new Thread(delegate(object state)
                {
                    try
                    {
                        // m_DbServer is set only by the start thread, which has finished by now
                        // because OnStop waited for m_Running.
                        m_DbServer.Stop();
                    }
                    catch (Exception exception)
                    {
                        RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, string.Format("Zalnofen DB server cannot be stopped: {0}", exception.ToString()));
                    }
                    finally
                    {
                        // Clearing m_Running here is what ends OnStop's waiting loop, whether Stop
                        // succeeded or threw.
                        m_DbServer = null;
                        m_Running = false;
                        RalrovoDbTraceSource.Engine.Flush();
                    }
                });
                dbServerJoinableTaskFactoryThread.Start();

                // If the shut down took longer than 90 % of the MinRunTime value milliseconds set as the value of the wait hint in the Installer, the service control manager logs a warning entry
                int cnt = 200000;
                // Each second the requested extra time grows by 1000 ms: the first call asks for
                // 201000 ms, the second for 202000 ms, until the stop thread clears m_Running.
                while (m_Running)
                {
                    Thread.Sleep(1000);
                    cnt += 1000;
                    this.RequestAdditionalTime(cnt);
                }

                RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Stop, 0, "Zalnofen DB server stopped.");
            }
            finally
            {
                RalrovoDbTraceSource.Engine.Flush();
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases only the designer container; the server object is released by OnStop, not
            // here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "ZalnofenDbWinService";
        }

        #endregion
    }
}
