/*
 * Keeps a file history configuration and engine for each started project, hands registered
 * settings properties to those engines, runs a background thread that prompts saving every 500 ms,
 * and answers history reads by reading the project's files. BeforeProjectStarted loads and caches
 * the configuration and adds the engine. RegisterProperty feeds properties in, and ProjectStarted
 * initializes the engines. StartSavePulses and StopSavePulses bracket the saving thread, and
 * BeforeProjectStopped drops both the engine and the cached configuration. Reads depend on that
 * cached configuration, so a project without one makes GetHistoryAsync log the failure and return
 * null.
 */
using RALROVO.Core.Nt;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
	/// <summary>
	/// File history infrastructure.
	/// </summary>
	internal partial class FileHistoryInfrastructure : RALROVO.SCADA.Shared.History.IValuePropertyHistoryProvider
	{
		/// <summary>
		/// The logger is null when the factory is null, and every log call goes through ?., so
		/// logging then silently does nothing.
		/// </summary>
		private static ILogger m_Logger = RALROVO.SCADA.Shared.ScadaServerTraceSource.LoggerFactory?.CreateLogger<FileHistoryInfrastructure>();

		/// <summary>
		/// Id under which this infrastructure is stored in kernel volatile storage.
		/// </summary>
		internal const string KernelStorageId = "FileHistoryInfrastructure";

		/// <summary>
		/// Server environment.
		/// </summary>
		private IServerEnvironment m_ServerEnvironment;

		/// <summary>
		/// File history engines of the projects.
		/// </summary>
		private ProjectFileHistoryEngines m_FileHistoryEngines;

		/// <summary>
		/// File history configurations of the started projects.
		/// </summary>
		private readonly Dictionary<Guid, ProjectFileHistoryConfiguration> m_ProjectFileHistoryConfigurationCache_ReqLock;

		/// <summary>
		/// Thread generating pulses for saving history.
		/// </summary>
		private Thread m_SavePulsesThread;

		/// <summary>
		/// Whether the pulses thread should keep running.
		/// </summary>
		private volatile bool m_SavePulsesThreadRunning;

		/// <summary>
		/// Gets instance of file history infrastructure from kernel volatile storage.
		/// </summary>
		/// <param name="serverEnvironment"></param>
		/// <returns></returns>
		internal static FileHistoryInfrastructure GetFileHistoryInfrastructureFromKernelVolatileStorage(IServerEnvironment serverEnvironment)
		{
			// Returns null when the environment is null or when the stored object is not of this
			// type, because of the as cast.
			return serverEnvironment?.VolatileStorage.GetFromVolatileStorage(PropertiesLibrary.m_LibraryGuid, KernelStorageId) as FileHistoryInfrastructure;
		}

		/// <summary>
		/// Constructs instance.
		/// </summary>
		/// <param name="serverEnvironment">Server environment.</param>
		public FileHistoryInfrastructure(IServerEnvironment serverEnvironment)
		{
			m_ServerEnvironment = serverEnvironment;

			m_FileHistoryEngines = new ProjectFileHistoryEngines();

			// Keyed by project id. Every read and write locks the dictionary object itself, since
			// start, stop and history reads all touch it.
			m_ProjectFileHistoryConfigurationCache_ReqLock = new Dictionary<Guid, ProjectFileHistoryConfiguration>();
		}

		/// <summary>
		/// Project starting process invokes.
		/// Executed prior to each project start.
		/// </summary>
		/// <param name="startingParams">Project starting parameters.</param>
		/// <param name="runCommand">Run command.</param>
		internal void BeforeProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
		{
			// A flag test, so commands that carry the Start bit together with other bits still
			// pass; any command without that bit loads nothing.
			if ((runCommand & RunCommand.Start) != RunCommand.Start)
				return;

			// .Result blocks until loading completes. A null configuration means no engine and no
			// cache entry, so later reads for this project fail.
			ProjectFileHistoryConfiguration configuration = ProjectFileHistoryConfiguration.LoadConfiguration(startingParams.Project, startingParams.ServerEnvironment).Result;
			if (configuration == null)
				return;
			// Throwing here happens before the cache or the engines are touched, so a mismatched
			// configuration leaves no partial state.
			if (configuration.Project.Id != startingParams.Project.Id)
				throw new ArgumentException(string.Format("Bad project file history configuration for project '{0}'.", startingParams.Project.Id));

			// The indexer overwrites any earlier entry, so restarting a project replaces its
			// cached configuration.
			lock (m_ProjectFileHistoryConfigurationCache_ReqLock)
				m_ProjectFileHistoryConfigurationCache_ReqLock[startingParams.Project.Id] = configuration;

			m_FileHistoryEngines.AddEngine_ThreadSafe(startingParams.Project, configuration);
		}

		/// <summary>
		/// Turns a missing cache entry into a KnownResponseException with HttpStatusCode.NoContent.
		/// Inside GetHistoryAsync the surrounding catch logs this and returns null.
		/// </summary>
		private ProjectFileHistoryConfiguration GetFileHistoryConfigurationOrThrow(Guid projectId)
		{
			ProjectFileHistoryConfiguration configuration = null;
			lock (m_ProjectFileHistoryConfigurationCache_ReqLock)
				m_ProjectFileHistoryConfigurationCache_ReqLock.TryGetValue(projectId, out configuration);
			if (configuration == null)
			{
				string message = string.Format("File history is not properly configured for project '{0}'.", projectId);
				throw new KnownResponseException(System.Net.HttpStatusCode.NoContent, message, message, null);
			}
			return configuration;
		}

		/// <summary>
		/// Registers property at run time time.
		/// </summary>
		/// <param name="fileHistorySettingsValueProperty">Properties to register.</param>
		/// <param name="localRunServices">Local run services.</param>
		internal void RegisterProperty(FileHistorySettingsValueProperty fileHistorySettingsValueProperty, ILocalRunServices localRunServices)
		{
			m_FileHistoryEngines.AddProperty_ThreadSafe(fileHistorySettingsValueProperty);
		}

		private void ExecuteSavePulsesGeneration()
		{
			// The volatile flag is re-read each cycle, so the loop ends within one
			// KickFileHistorySaving call plus up to 500 ms after StopSavePulses clears it.
			while (m_SavePulsesThreadRunning)
			{
				m_FileHistoryEngines.KickFileHistorySaving();
				Thread.Sleep(500);
			}
		}

		/// <summary>
		/// Starts thread to generate pulses for saving history.
		/// </summary>
		internal void StartSavePulses()
		{
			m_SavePulsesThread = new Thread(ExecuteSavePulsesGeneration);
			m_SavePulsesThread.Name = "File history infrastructure: saving to file kicking thread";
			// The flag is set before Start so that the loop does not see false and exit at once.
			m_SavePulsesThreadRunning = true;
			m_SavePulsesThread.Start();
		}

		/// <summary>
		/// Stops thread to generate pulses for saving history.
		/// </summary>
		internal void StopSavePulses()
		{
			if (m_SavePulsesThread != null)
			{
				m_SavePulsesThreadRunning = false;
				// Join blocks the caller until the current pulse and sleep finish. Clearing the
				// reference afterwards makes a second stop a no-op and allows a new start.
				m_SavePulsesThread.Join();
				m_SavePulsesThread = null;
			}
		}

		/// <summary>
		/// Project stopping process invokes.
		/// Executed prior to each project stop.
		/// </summary>
		/// <param name="stoppingParams"></param>
		internal void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
		{
			// The engine and the cached configuration are removed only when the parent diagnostic
			// reports stopping; otherwise both are kept.
			if (stoppingParams.ParentDiag.IsStopping())
			{
				m_FileHistoryEngines.RemoveEngine_ThreadSafe(stoppingParams.Project);
				lock (m_ProjectFileHistoryConfigurationCache_ReqLock)
					m_ProjectFileHistoryConfigurationCache_ReqLock.Remove(stoppingParams.Project.Id);
			}
		}

		/// <summary>
		/// Project starting process invokes.
		/// Executed on run only when project was started.
		/// </summary>
		/// <param name="startingParams">Project starting parameters.</param>
		/// <param name="runCommand">Run command.</param>
		internal void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
		{
			m_FileHistoryEngines.InitializeEnginesOnProjectStarted(startingParams.Project);
		}
		#region Implementation of IValuePropertyHistoryProvider

		public async Task<DPValueProperty> GetHistoryAsync(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount)
		{
			// Delegates with a null history state.
			return await GetHistoryAsync(forceUrl, dataPoint, utcFrom, utcTo, valueOffset, valueCount, null);
		}

		public async Task<DPValueProperty> GetHistoryAsync(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, string historyState)
		{
			// Returns null in several cases: a null data point, no settings property, an empty
			// property name, no items in range, or any exception.
			if (dataPoint != null)
			{
				FileHistorySettingsValue? fSettings = null;
				// The settings live under the key FileHistory_V1. The as cast yields null for any
				// other property type, which leaves fSettings empty.
				RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.FileHistorySettingsValueProperty fSettingProperty = dataPoint.ValueProperties["FileHistory_V1"] as RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.FileHistorySettingsValueProperty;
				if (fSettingProperty != null)
					fSettings = fSettingProperty.GetTypedValue<FileHistorySettingsValue>();
				if (fSettings.HasValue)
				{
					try
					{
						string propertyToStore = fSettings.Value.NameOfPropertyToStore;
						string typeSettingsID = fSettings.Value.Id;
						DPValueProperty clonedProperty = null;
						if (!string.IsNullOrEmpty(propertyToStore))
						{
							DPValueProperty d = dataPoint.ValueProperties[propertyToStore];
							if (d != null)
								clonedProperty = Activator.CreateInstance(d.GetType(), d.Name, d.Unit, null) as DPValueProperty;
						}
						if (clonedProperty != null && typeSettingsID.Length > 0)
						{
							ProjectFileHistoryConfiguration configuration = GetFileHistoryConfigurationOrThrow(dataPoint.ParentProject.Id);

							// A new writer is built for each request from the configured path,
							// local-time flag and single-file period.
							FileHistoryWriter fileHistoryWriter = new FileHistoryWriter(configuration.Path, configuration.ForceUseLocalTime, configuration.SingleFilePeriod);

							int nextOffset;
							// valueOffset and valueCount page through the range. nextOffset comes
							// back for the next page and is stored below as NextValueOffset.
							List<ValueItem> readValueItems = fileHistoryWriter.GetHistory(clonedProperty, typeSettingsID, utcFrom, utcTo, valueOffset, valueCount, out nextOffset);
							if ((readValueItems != null) && (readValueItems.Count > 0))
							{
								CreateHistory(readValueItems, clonedProperty);

								// When HistoryEnvironment is null, the filled copy is still
								// returned, only without paging metadata.
								ValuePropertyHistory hEnv = clonedProperty.HistoryEnvironment;
								if (hEnv != null)
								{
									hEnv.ProjectId = dataPoint.ParentProject.Id;
									hEnv.DpId = dataPoint.Id;
									hEnv.PropertyName = fSettings.Value.NameOfPropertyToStore;
									hEnv.Interval = fSettings.Value.Interval;
									hEnv.NextValueOffset = nextOffset;
									hEnv.ErrorMessage = "";
								}
								return clonedProperty;
							}
						}
					}
					catch (Exception x)
					{
						// Exceptions, including the missing-configuration one, are logged here and
						// end in the null return.
						m_Logger?.LogError("Exception on getting data from file history: {0}", x.ToString());
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Adds each item according to its type tag, supporting only Double and String. Any other
		/// tag throws for that item alone, and the inner catch logs it and continues, so one bad
		/// item does not drop the rest.
		/// </summary>
		private void CreateHistory(List<ValueItem> valueItems, DPValueProperty propertyWithHistory)
		{
			if ((valueItems != null) && (valueItems.Count > 0))
			{
				foreach (ValueItem valItem in valueItems)
				{
					try
					{
						switch (valItem.HistoryValueType)
						{
							case HistoryValueType.Double:
								propertyWithHistory.AddHistoryValueIfTypeIsSupported<double>(new ValuePropertyHistoryItem(valItem.DoubleValue, valItem.UtcTimeStamp, valItem.GoodThrough));
								break;
							case HistoryValueType.String:
								propertyWithHistory.AddHistoryValueIfTypeIsSupported<string>(new ValuePropertyHistoryItem(valItem.StringValue, valItem.UtcTimeStamp, valItem.GoodThrough));
								break;
							default:
								throw new NotImplementedException("History type not implemented: " + valItem.HistoryValueType.ToString());
						}
					}
					catch (Exception x)
					{
						if (propertyWithHistory.ParentDataPoint != null)
							m_Logger?.LogError("Exception when creating history for dp://{0}/{1}: {2}", propertyWithHistory.ParentDataPoint.ParentProject.Id, propertyWithHistory.ParentDataPoint.Id, x.ToString());
						else
							m_Logger?.LogError("Exception when creating history: {0}", x.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Returns true for a null or empty list and skips null entries. It returns false at the
		/// first data point without FileHistory_V1: for example, [dp with settings, null, dp
		/// without] gives false.
		/// </summary>
		public bool HasHistorySetFor(List<DataPoint> dataPoints)
		{
			bool ret = true;
			if (dataPoints != null)
			{
				for (int i = 0; i < dataPoints.Count; ++i)
				{
					if ((dataPoints[i] != null) && (dataPoints[i].ValueProperties["FileHistory_V1"] == null))
					{
						ret = false;
						break;
					}
				}
			}
			return ret;
		}

		#endregion
	}
}
