/*
 * Runs the domain controller as a Windows service. Launch stores the instance name and config
 * flag, then hands the instance to the service control manager through ServiceBase.Run. OnStart
 * returns at once and starts the controller on a separate thread. m_Running is the handshake
 * between threads: the start thread sets it once its attempt has finished, OnStop waits for that,
 * stops the controller on another thread, and keeps asking the control manager for more time until
 * the stop thread clears the flag. A failed start ends the whole process.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using RALROVO.Domain2.Engine;
using RALROVO.Domain2.Shared;

namespace RALROVO.Domain2.Host {
    #region Class - Domain2ServerWinService
    /// <summary>
    /// The Windows NT Service implementation for RALROVO.Domain2 Server.
    /// </summary>
    internal class Domain2ServerWinService : ServiceBase {
        #region Fields - Private
        Domain2Controller m_DomainController;
        /// <summary>
        /// Volatile so the polling loops in OnStop see writes made by the worker threads. True
        /// means the start attempt is over, whether it worked or not, and the stop has not yet
        /// finished.
        /// </summary>
        volatile bool m_Running; // indication that the OnStop() can be executed
        string m_InstanceName;
        bool m_ConfigFileSpecified;
        private System.ComponentModel.IContainer components;
        #endregion

        #region Function - Launch
        internal static void Launch(string instanceName, bool configFileSpecified) {
            var service = new Domain2ServerWinService();
            service.m_InstanceName = instanceName;
            service.m_ConfigFileSpecified = configFileSpecified;
            // ServiceBase.Run blocks until the service ends, so both fields must be set before
            // this call.
            ServiceBase.Run(new ServiceBase[] { service });
        }
        #endregion

        #region Constructor
        public Domain2ServerWinService() : base() {
            InitializeComponent();
        }
        #endregion

        #region Function - OnStart
        /// <summary>
        /// Starts the RALROVO.Domain2 Server on a background thread.
        /// </summary>
        /// <param name="args">Command line arguments passed as argumnents on start.</param>
        protected override void OnStart(string[] args) {
            Domain2TraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "Starting RALROVO.Domain2 Server.");
            // Reset so that an OnStop arriving before the start thread finishes keeps waiting.
            m_Running = false;
            new Thread(new ParameterizedThreadStart((state) => {
                bool failed = true;
                try {
                    m_DomainController = new Domain2Controller();
                    m_DomainController.Start();
                    failed = false;
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "Domain server started.");
                }
                catch (AddressAccessDeniedException ex) {
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "RALROVO.Domain2 Server cannot be started - the process must have rights for HTTP server communication: {0}", ex.ToString());
                    Domain2TraceSource.Engine.Flush();
                }
                catch (Exception ex) {
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "RALROVO.Domain2 server cannot be started: {0}", ex.ToString());
                    Domain2TraceSource.Engine.Flush();
                }
                finally {
                    // Set in finally so OnStop never waits forever, even when starting threw.
                    m_Running = true;
                    Domain2TraceSource.Engine.Flush();
                }
                if (failed) {
                    // Ending the process with code -100 is how a failed start takes the service
                    // down.
                    Environment.Exit(-100); // this will stop the windows service
                }
            })).Start();
        }
        #endregion

        #region Function - OnStop
        /// <summary>
        /// Implementation of a stop of the server.
        /// </summary>
        protected override void OnStop() {
            try {
                // Polls once a second until the start attempt is over; there is no upper limit on
                // this wait.
                while (!m_Running)
                    Thread.Sleep(1000);
                // The stop runs on its own thread so this thread stays free to renew the stop
                // timeout below.
                new Thread(new ParameterizedThreadStart((state) => {
                    try {
                        m_DomainController.Stop();
                        Domain2TraceSource.Engine.TraceEvent(TraceEventType.Stop, 0, "RALROVO.Domain2 Server stopped");
                    }
                    catch (Exception ex) {
                        Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "RALROVO.Domain2 Server cannot be stopped: {0}", ex.ToString());
                        Domain2TraceSource.Engine.Flush();
                    }
                    finally {
                        // Clearing the flag ends the wait loop in OnStop.
                        m_Running = false;
                        m_DomainController = null;
                        Domain2TraceSource.Engine.Flush();
                    }
                })).Start();
                // Each pass asks for one more second than the last: 201000 ms, then 202000 ms, and
                // so on, until the stop thread clears m_Running.
                var ticks = 200 * 1000;
                while (m_Running) {
                    Thread.Sleep(1000);
                    ticks += 1000;
                    RequestAdditionalTime(ticks);
                }
                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Stop, 0, "RALROVO.Domain2 Server stopped.");
            }
            finally {
                Domain2TraceSource.Engine.Flush();
            }
        }
        #endregion

        #region Function - Dispose
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Function - InitializeComponent
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            // 
            // RALROVODomain2Server
            // 
            ServiceName = "Domain2ServerWinService";
        }
        #endregion
    }
    #endregion
}
