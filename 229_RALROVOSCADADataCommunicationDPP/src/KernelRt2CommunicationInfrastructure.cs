/*
 * Starts and stops the asynchronous drivers listed in a project's RT2 communication configuration
 * and mirrors each step in a tree of diagnostic nodes. Starting calls StartExecution on every
 * configured driver and records Starting, Running or Error on that driver's node. Stopping needs
 * two calls in order: BeforeProjectStopped gives every stopping driver one shared deadline, then
 * WaitToStopAsync polls the same drivers until each reports finished and marks it Stopped or
 * StopError. A driver's node is keyed by type name plus hash code, so the three methods find the
 * same node for the same instance.
 */
using RALROVO.SCADA.Shared.Plugins;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using PlugDiag = RALROVO.SCADA.Shared.Diagnostics.DiagPlugin;
using RALROVO.SCADA.Shared.Data;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Shared.Diagnostics;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    internal class KernelRt2CommunicationInfrastructure
    {
		/// <summary>
		/// Key under which PropertiesLibrary stores its instance in the server's volatile storage.
		/// </summary>
		internal const string KernelStorageId = "KernelRt2CommunicationInfrastructure";

		private IServerEnvironment m_ServerEnvironment;

		/// <summary>
		/// Name of the diagnostic sub-node that groups the nodes of all drivers.
		/// </summary>
		private const string PlugName_Drivers = "Drivers";

		#region Constructors

		public KernelRt2CommunicationInfrastructure(IServerEnvironment serverEnvironment)
        {
            m_ServerEnvironment = serverEnvironment;
        }
        #endregion

        #region Internal Methods

        internal static void LoadPlugins(string driversPath, string channelsPath, ILoggerFactory loggerFactory)
        {
			// Both folders use the same *.dll pattern: drivers are loaded first, then channels.
			Loader<IDisposable>.LoadImplementingTypes(driversPath, "*.dll", loggerFactory);
			Loader<IDisposable>.LoadImplementingTypes(channelsPath, "*.dll", loggerFactory);
		}

		internal void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
		{
			// The cast throws InvalidCastException if the parent diagnostic object is not a
			// DiagPlugin.
			PlugDiag diagPlugin = (PlugDiag)startingParams.ParentDiag;

			// Flag test: this runs whenever ProcessData is set, even if other RunCommand flags are
			// set too.
			if ((runCommand & RunCommand.ProcessData) == RunCommand.ProcessData)
			{
				ProjectRt2ComConfiguration rt2ComConfiguration =
					startingParams.Project.DataPointsCollection.PluginData.GetData<ProjectRt2ComConfiguration>(ProjectRt2ComConfiguration.PluginDataTypeId);

				// With no driver list, no diagnostic node is touched at all.
				if (rt2ComConfiguration.Drivers != null)
				{
					PlugDiag driversPlugin = diagPlugin.SubPlugins[PlugName_Drivers];
					driversPlugin.SetStatus(DiagStatus.Starting);

					foreach (AsyncDriverBase driver in rt2ComConfiguration.Drivers)
					{
						// Same key format as GetDriverDiagId, e.g. "Ns.MyDriver-12345678"; the
						// stop methods rely on finding this node again.
						PlugDiag driverPlugin = driversPlugin.SubPlugins[driver.GetType().FullName + "-" + driver.GetHashCode().ToString()];
						driverPlugin.SetStatus(DiagStatus.Starting);
						// A failing driver only marks its own node as Error; the loop goes on, and
						// the Drivers node still ends as Running.
						try
						{
							driver.StartExecution();
							driverPlugin.SetStatus(DiagStatus.Running);
						}
						catch (Exception ex)
						{
							driverPlugin.SetStatus(DiagStatus.Error, ex);
						}
					}

					driversPlugin.SetStatus(DiagStatus.Running);
				}

			}
		}

		internal void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
		{
			PlugDiag diagPlugin = (PlugDiag)stoppingParams.ParentDiag;

			ProjectRt2ComConfiguration rt2ComConfiguration =
				stoppingParams.Project.DataPointsCollection.PluginData.GetData<ProjectRt2ComConfiguration>(ProjectRt2ComConfiguration.PluginDataTypeId);

			if (rt2ComConfiguration.Drivers != null)
			{
				PlugDiag driversPlugin = diagPlugin.SubPlugins[PlugName_Drivers];

				// The deadline is computed once, so if stopping begins at time T, every driver
				// gets the same absolute deadline of T plus 30 s.
				TimeSpan timeOut = TimeSpan.FromSeconds(30);
				DateTime stopSignalDateTime = DateTime.UtcNow.Add(timeOut);

				foreach (AsyncDriverBase driver in rt2ComConfiguration.Drivers)
				{
					PlugDiag driverPlugin = driversPlugin.SubPlugins[GetDriverDiagId(driver)];
					// Only drivers whose node reports IsStopping get a stop signal; the others are
					// skipped.
					if (driverPlugin.IsStopping())
					{
						try
						{
							driverPlugin.Stopwatch_Start();

							driver.SetStopSignal(stopSignalDateTime);
							// The Ending phase marks a driver that has been signalled and still
							// awaits confirmation in WaitToStopAsync.
							driverPlugin.Phase = DiagPluginPhase.Ending;

							driverPlugin.Stopwatch_Stop();
						}
						catch (Exception ex)
						{
							driverPlugin.SetStatus(DiagStatus.StopError, ex);
						}
					}
				}
			}
		}

		internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
		{
			PlugDiag diagPlugin = (PlugDiag)stoppingParams.ParentDiag;

			ProjectRt2ComConfiguration rt2ComConfiguration =
				stoppingParams.Project.DataPointsCollection.PluginData.GetData<ProjectRt2ComConfiguration>(ProjectRt2ComConfiguration.PluginDataTypeId);

			if (rt2ComConfiguration.Drivers != null)
			{
				PlugDiag driversPlugin = diagPlugin.SubPlugins[PlugName_Drivers];

				if (driversPlugin.IsStopping())
				{
					try
					{
						// Each pass re-checks every stopping driver, and any unfinished one forces
						// another pass. There is no delay between passes, so the loop keeps
						// polling until all drivers report finished or throw.
						bool again = true;
						while (again)
						{
							again = false;
							foreach (AsyncDriverBase driver in rt2ComConfiguration.Drivers)
							{
								PlugDiag driverPlugin = driversPlugin.SubPlugins[GetDriverDiagId(driver)];
								if (driverPlugin.IsStopping())
								{
									try
									{										
										// A finished driver may still report a timeout; it then
										// names the driver that overran the deadline.
										if (driver.HasFinished(out string timedOutDriverName, out bool isTimedOut))
										{											
											if (isTimedOut)
											{
												string message = string.Format("Driver \"{0}\" was not stopped properly. Timeout exceeded.", timedOutDriverName);												

												// A timeout is logged as StopError on the node and
												// traced as Critical; the driver's phase is left
												// unchanged.
												driverPlugin.SetStatus(DiagStatus.StopError, null, message);

												Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, message);
											}
											else
											{
												driverPlugin.Phase = DiagPluginPhase.None;
												driverPlugin.SetStatus(DiagStatus.Stopped);
											}
										}
										else
										{
											// An unfinished driver leaves its node unchanged, so
											// it is checked again on the next pass.
											again = true;
										}
									}
									catch (Exception ex)
									{
										driverPlugin.SetStatus(DiagStatus.StopError, ex);
									}
								}
							}
						}
					}
					finally
					{
						// The Drivers node ends as Stopped even if the polling loop throws.
						driversPlugin.SetStatus(DiagStatus.Stopped);
					}
				}
			}

			// No real await happens, so the whole method runs synchronously on the caller's
			// thread.
			await Task.FromResult<bool>(true);
		}

		internal void ProjectStopped(Project project, PlugDiag plugin)
		{
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Builds "&lt;full type name&gt;-&lt;hash code&gt;"; the hash code must not change between
		/// start and stop.
		/// </summary>
		private string GetDriverDiagId(AsyncDriverBase driver)
		{
			return driver.GetType().FullName + "-" + driver.GetHashCode().ToString();
		}

		#endregion
	}
}
