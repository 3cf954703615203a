/*
 * Runs the SCADA kernel as a Windows service, starting and stopping it on worker threads so the
 * service control callbacks never run kernel work themselves. Lauch stores the instance name,
 * config flag and configuration section in fields that OnStart later passes to the kernel, then
 * blocks in ServiceBase.Run. The volatile m_Running flag is the handshake between threads: the
 * start thread sets it once its attempt ends, OnStop waits for that, and the stop thread clears it
 * when shutdown ends. Each phase reports its status through the one shared DiagScada instance.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Threading;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Persistence.Storage;
using Microsoft.Extensions.Configuration;
using RALROVO.SCADA.Shared.Diagnostics;

namespace RALROVO.SCADA.Server.Host
{
    class JalmeDorScadaWinService : ServiceBase
    {
        private KernelImplementation m_ScadaServer;
        /// <summary>
        /// Written by the start and stop worker threads and polled by OnStop, hence volatile; true
        /// means a start attempt has finished and shutdown has not yet finished.
        /// </summary>
        private volatile bool m_Running;
        private string m_InstanceName;
        private bool m_ConfigFileSpecified;
        private DiagScada m_DiagScada;
        private IConfigurationSection m_AppSettingsNetCoreConfigSection;

        private System.ComponentModel.IContainer components = null;

        internal static void Lauch(string instanceName, bool configFileSpecified, IConfigurationSection appSettingsNetCoreConfigSection)
        {
            var service = new JalmeDorScadaWinService();
            service.m_InstanceName = instanceName;
            service.m_ConfigFileSpecified = configFileSpecified;
            service.m_AppSettingsNetCoreConfigSection = appSettingsNetCoreConfigSection;
            // Blocks until the service stops, so the fields above must be set before this call.
            ServiceBase.Run(service);
        }

        public JalmeDorScadaWinService()
        {
            this.InitializeComponent();
            m_DiagScada = new DiagScada(
                ScadaServerTraceSource.LoggerFactory,
                "SCADA-service");
        }

        protected override void OnStart(string[] args)
        {
            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "Starting Zalnofen SCADA server.");
            // Cleared first so that a stop request arriving during startup waits in OnStop until
            // the start thread finishes.
            m_Running = false;
            // The kernel is built and started on a new thread, so OnStart returns without waiting
            // for it.
            new Thread(new ParameterizedThreadStart(
                (state) =>
                {
                    bool failed = true;
                    try
                    {
                        m_DiagScada.SetStatus(DiagStatus.Configure);
                        m_ScadaServer = new KernelImplementation(
                            new KernelInitializationParameters
                            {
                                DpDataPointCorePluginsPath = "Cores",
                                DpPropertyPluginsPath = "Properties",
                                ModulesPath = "Modules",
                                InstanceName = m_InstanceName,
                                ConfigFileSpecified = m_ConfigFileSpecified,
                            },
                            m_DiagScada,
                            appSettingsNetCoreConfigSection: m_AppSettingsNetCoreConfigSection);
                        m_ScadaServer.Start();
                        failed = false;
                        m_DiagScada.SetStatus(DiagStatus.Running);
                        m_DiagScada.Log("SCADA started");
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "Zalnofen SCADA server has started.");
                    }
                    catch (AddressAccessDeniedException exc)
                    {
                        m_DiagScada.SetStatus(DiagStatus.ConfigurationError, exc);
                        m_DiagScada.Log("SCADA start error");
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0,
                            "Zalnofen SCADA server cannot be started - the process must have rights for HTTP server communication: {0}", exc.ToString());
                    }
                    catch (Exception exc)
                    {
                        m_DiagScada.SetStatus(DiagStatus.ConfigurationError, exc);
                        m_DiagScada.Log("SCADA start error");
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0,
                            "Zalnofen SCADA server cannot be started: {0}", exc.ToString());
                    }
                    finally
                    {
                        // Set even on failure, so OnStop never waits forever after a failed start.
                        m_Running = true;
                        ScadaServerTraceSource.Engine.Flush();
                    }
                    // A failed start ends the whole process with exit code -100, after the flag is
                    // set and the trace is flushed.
                    if (failed)
                        Environment.Exit(-100);
                })).Start();
        }

        protected override void OnStop()
        {
            try
            {
                m_DiagScada.IsStarting();

                // Polls once a second until the start thread has finished its attempt, so Shutdown
                // never runs on a kernel that is still being created.
                while (false == m_Running)
                {
                    Thread.Sleep(1000);
                }

                // Shutdown runs on its own thread while this thread keeps asking the service
                // control manager for more time.
                new Thread(new ParameterizedThreadStart(
                    (state) =>
                    {
                        try
                        {
                            m_DiagScada.SetStatus(DiagStatus.Stopping);
                            m_ScadaServer.Shutdown();
                            m_DiagScada.SetStatus(DiagStatus.Stopped);
                            m_DiagScada.Log("SCADA stoped");
                        }
                        catch (Exception exc)
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0,
                                "Zalnofen SCADA server cannot be stopped: {0}", exc.ToString());
                            m_DiagScada.SetStatus(DiagStatus.StopError, exc);
                            m_DiagScada.Log("SCADA stop error");
                        }
                        finally
                        {
                            // Clearing m_Running here releases the wait loop below in OnStop,
                            // whether shutdown succeeded or threw.
                            m_ScadaServer = null;
                            m_Running = false;
                            ScadaServerTraceSource.Engine.Flush();
                        }
                    })).Start();

                // Each loop pass asks for 1000 ms more than the one before: the first request is
                // 201000 ms, the third 203000 ms.
                int timeout = 200000;
                while (m_Running)
                {
                    Thread.Sleep(1000);
                    timeout += 1000;
                    this.RequestAdditionalTime(timeout);
                }
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Stop, 0, "Zalnofen SCADA server stopped.");
            }
            finally
            {
                ScadaServerTraceSource.Engine.Flush();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the container that InitializeComponent created, only when called from
            // Dispose and not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "ZalnofenScadaWinService";
        }
    }
}
