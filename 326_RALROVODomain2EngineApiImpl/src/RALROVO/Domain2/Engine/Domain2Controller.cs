/*
 * Hosts the service implemented by Domain2API_Impl in a WCF ServiceHost: Start creates and opens
 * it, Stop flushes tracing and closes it. Unhandled process exceptions and host faults are only
 * logged critically; a fault also aborts the host and runs Stop. Start must run before Stop, since
 * both use the host field.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

using RALROVO.Domain2.Shared;
using System.Threading;


namespace RALROVO.Domain2.Engine
{
    public class Domain2Controller
    {
        ServiceHost m_DS_API_Admin;

        public Domain2Controller()
        {
            // Subscribed per instance, so each controller constructed adds another handler.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExpetionHandler;
        }

        public void Start()
        {
			m_DS_API_Admin = new ServiceHost(typeof(RALROVO.Domain2.Engine.ApiImpl.Domain2API_Impl));
            m_DS_API_Admin.Faulted += HostFaulted;
            m_DS_API_Admin.Open();
        }

        public void Stop()
        {
            Domain2TraceSource.Engine.Flush();

            try
            {
                // Any exception from Close is discarded, so Stop returns even on an already
                // aborted host.
                m_DS_API_Admin.Close();
            }
            catch
            { 
            }
        }

        private void HostFaulted(object sender, EventArgs e)
        {
            Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical,
                0, "RALROVO.Domain2 Service host faulted: " + e.ToString());
            Domain2TraceSource.Engine.Flush();

            // Abort drops the faulted host at once; Stop then flushes again and attempts Close.
            m_DS_API_Admin.Abort();
            Stop();
        }

        private void UnhandledExpetionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, Thread.CurrentThread.ManagedThreadId,
                " >> RALROVO.Domain2 Server Critical Exception (UnhandledExpetionHandler): {0}",
                args.ExceptionObject != null ? args.ExceptionObject.ToString() : "NULL");
            
            Domain2TraceSource.Engine.Flush();
        }
    }
}
