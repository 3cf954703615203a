/*
 * Runs the bridge as a Windows service. Program calls Lauch, which stores the instance settings
 * and hands the service to the service control manager. The manager then calls OnStart, which
 * creates and starts a BridgeImplementationController, and later OnStop, which stops it and drops
 * it. Both transitions are traced, and the trace is flushed whether they succeed or fail.
 */
using RALROVO.Domain2.Domain1Bridge.Engine;
using System;
using System.Security.Authentication;
using System.ServiceModel;
using System.ServiceProcess;
using System.Configuration.Install;

namespace RALROVO.Domain2.Domain1Bridge.Host
{
	class DomainServer1ToDomainServer2BridgeWinService : ServiceBase
	{
		BridgeImplementationController m_BridgeImplementation;
		string m_InstanceName;
		bool m_ConfigFileSpecified;

		private System.ComponentModel.IContainer components = null;
		
		public DomainServer1ToDomainServer2BridgeWinService()
		{
			InitializeComponent();
		}

		/// <summary>
		/// ServiceBase.Run blocks until the service control manager stops the service, so this call
		/// returns only as the process winds down.
		/// </summary>
		internal static void Lauch(string instanceName, bool configFileSpecified)
		{
			var service = new DomainServer1ToDomainServer2BridgeWinService();
			service.m_InstanceName = instanceName;
			service.m_ConfigFileSpecified = configFileSpecified;
			Run(service);
		}
		/// <summary>
		/// Failures are logged and rethrown, so the service manager sees that the bridge did not
		/// start.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			try
			{
				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, "Starting Zalnofen Domain Server Bridge.");

				m_BridgeImplementation = new BridgeImplementationController();
				m_BridgeImplementation.Start();

				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, "Domain Server Bridge started.");
			}
			catch (AddressAccessDeniedException e)
			{
				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Zalnofen Domain Server cannot be started - the process must have rights for HTTP server communication: {0}", e.ToString()); ;
				throw;
			}
			catch (Exception e)
			{
				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Domain server cannot be started: {0}", e.ToString());
				throw;
			}
			finally
			{
				// Flushing in finally writes the start entry or the failure entry to the listeners
				// before any exception leaves OnStart.
				BridgeTraceSource.Engine.Flush();
			}
		}

		protected override void OnStop()
		{
			try
			{
				m_BridgeImplementation.Stop();

				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Stop, 0, "Zalnofen Domain Server Bridge stopped");
			}
			catch (Exception exception)
			{
				// A failed stop is logged but not rethrown, so the stop request still completes
				// normally for the service control manager.
				BridgeTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Zalnofen Domain Server Bridge cannot be stopped: {0}", exception.ToString());
			}
			finally
			{
				// The controller is released whether Stop succeeded or threw, and the next OnStart
				// creates a new one.
				m_BridgeImplementation = null;
				BridgeTraceSource.Engine.Flush();
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ServiceName = "DomainServer1ToDomainServer2BridgeWinService";
		}
	}
}
