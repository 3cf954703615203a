/*
 * Connects the plugin's project lifecycle to per-project file history engines and serves reads of
 * stored history. BeforeProjectStarted loads the project's configuration and creates an engine.
 * RegisterProperty hands settings properties to that engine, ProjectStarted lets engines write
 * their file headers, and BeforeProjectStopped drops the engine. A background thread started by
 * StartSavePulses asks every engine about every 500 ms whether a save is due, until StopSavePulses
 * ends it. All of these share one ProjectFileHistoryEngines collection, which does its own
 * locking, while GetHistoryAsync reads values back from the files through FileHistoryWriter into a
 * fresh copy of the stored property.
 */
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
	internal class FileHistoryInfrastructure : IValuePropertyHistoryProvider
	{
		/// <summary>
		/// Key under the plugin library's guid at which this instance is looked up in the server's
		/// volatile storage.
		/// </summary>
		internal const string KernelStorageId = "FileHistoryInfrastructure";

		private IServerEnvironment m_ServerEnvironment;

		/// <summary>
		/// Shared by the lifecycle hooks, property registration and the save-pulse thread; the
		/// collection locks internally, so no lock is taken in this class.
		/// </summary>
		ProjectFileHistoryEngines m_FileHistoryEngines;

		internal static FileHistoryInfrastructure GetFileHistoryInfrastructureFromKernelVolatileStorage(IServerEnvironment serverEnvironment)
		{
			if (serverEnvironment != null)
			{
				// Gives null when the stored entry is missing or of another type, because the cast
				// uses as; a null environment also gives null.
				return serverEnvironment.VolatileStorage.GetFromVolatileStorage(
					PropertiesLibrary.m_LibraryGuid, KernelStorageId) as FileHistoryInfrastructure;
			}
			return null;
		}

		public FileHistoryInfrastructure(IServerEnvironment serverEnvironment)
		{
			m_ServerEnvironment = serverEnvironment;
			m_FileHistoryEngines = new ProjectFileHistoryEngines();
		}

		internal void BeforeProjectStarted(RALROVO.SCADA.Shared.Data.ProjectStartingParams startingParams, RunCommand runCommand)
		{
			// Engines are created only when the run command includes the Load flag; any other
			// command leaves the collection unchanged.
			if ((runCommand & RunCommand.Load) != RunCommand.Load)
			{
				return;
			}

            // Blocks on the async load. A missing configuration file gives null here, and the
            // project is then started without a file history engine.
            ProjectFileHistoryConfiguration hwConf =ProjectFileHistoryConfiguration.LoadConfiguration(
                startingParams.Project, 
                startingParams.ServerEnvironment
                ).Result;

			if (hwConf == null)
			{
				return;
			}

			// A configuration that belongs to another project stops the start with
			// ArgumentException, so no engine is created under the wrong project id.
			if (hwConf.Project.Id != startingParams.Project.Id)
			{
				throw new ArgumentException(string.Format("Bad project file history configuration for project {0}",
					startingParams.Project.Id));
			}
			// A second start for the same project id keeps the engine that already exists.
			m_FileHistoryEngines.AddEngine_ThreadSafe(startingParams.Project, hwConf);
		}

		internal void RegisterProperty(FileHistorySettingsValueProperty fileHistorySettingsValueProperty, ILocalRunServices localRunServices)
		{
			// Throws DiagSkippingException when the property's project has no engine, for example
			// when no configuration file was found at start.
			m_FileHistoryEngines.AddProperty_ThreadSafe(fileHistorySettingsValueProperty);
		}

		/// <summary>
		/// Volatile so that the pulse thread sees the false written by StopSavePulses without
		/// taking a lock.
		/// </summary>
		private volatile bool m_SavePulsesThreadRunning;
		private Thread m_SavePulsesThread;

		private void ExecuteSavePulsesGeneration()
		{
			// Each pass kicks every engine and then sleeps 500 ms, so a stop request is noticed
			// within that time plus one kick.
			while (m_SavePulsesThreadRunning)
			{
				m_FileHistoryEngines.KickFileHistorySaving();
				Thread.Sleep(500);
			}
		}

		internal void StartSavePulses()
		{
			m_SavePulsesThread = new Thread(this.ExecuteSavePulsesGeneration);
			m_SavePulsesThread.Name = "File history infrastructure: saving to file kicking thread";
			// Set before Start so the loop does not read false and exit at once.
			m_SavePulsesThreadRunning = true;
			m_SavePulsesThread.Start();
		}

		internal void StopSavePulses()
		{
			if (m_SavePulsesThread != null)
			{
				m_SavePulsesThreadRunning = false;
				// Join waits for the current kick and sleep to finish, so no kick runs after this
				// method returns.
				m_SavePulsesThread.Join();
				m_SavePulsesThread = null;
			}
		}

		internal void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
		{
			// The engine is removed only when the parent diagnostics report IsStopping; otherwise
			// it stays registered and keeps receiving kicks.
			if (stoppingParams.ParentDiag.IsStopping())
			{
				m_FileHistoryEngines.RemoveEngine_ThreadSafe(stoppingParams.Project);
			}
		}

		internal void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
		{
			// Every engine is offered the project, but only the engine with a matching id that is
			// not read-only writes its file header.
			m_FileHistoryEngines.InitializeEnginesOnProjectStarted(startingParams.Project);
		}
		
		#region IValuePropertyHistoryProvider members

        public async Task<DPValueProperty> GetHistoryAsync(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount)
        {
            // Forwards with a null historyState.
            return await GetHistoryAsync(forceUrl, dataPoint, utcFrom, utcTo, valueOffset, valueCount, null);
        }

        public async Task<DPValueProperty> GetHistoryAsync(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, string historyState)
		{
			if(dataPoint != null)
			{
				FileHistorySettingsValue? fileHistSettings = null;

				// The settings come from the data point's "FileHistory_V1" property; without that
				// property, or when it gives no value, the method returns null.
				FileHistorySettingsValueProperty settingsValueProperty = dataPoint.ValueProperties["FileHistory_V1"] as FileHistorySettingsValueProperty;
				if (settingsValueProperty != null)
				{
					fileHistSettings = settingsValueProperty.GetTypedValue<FileHistorySettingsValue>();
				}

				if (fileHistSettings.HasValue)
				{
					try
					{
						string propertyNameToStore = fileHistSettings.Value.NameOfPropertyToStore;
						string ID = fileHistSettings.Value.Id;
						DPValueProperty propertyWithHistory = null;

						if (!string.IsNullOrEmpty(propertyNameToStore))
						{
							DPValueProperty prop = dataPoint.ValueProperties[propertyNameToStore];
							if (prop != null)
							{
								// Creates an empty property of the same runtime type, name and
								// unit to carry the history, which needs a constructor of that
								// type taking (name, unit, null).
								propertyWithHistory = Activator.CreateInstance(prop.GetType(), prop.Name, prop.Unit, null) as DPValueProperty;
							}
						}

						// Nothing is read unless the stored property exists and the settings carry
						// a non-empty Id, the key SaveGroup wrote the records under.
						if (propertyWithHistory != null && ID.Length > 0)
						{
                            ProjectFileHistoryConfiguration projectFileHistoryConfiguration = 
                                await ProjectFileHistoryConfiguration.LoadConfiguration(dataPoint.ParentProject, m_ServerEnvironment);
							FileHistoryWriter fileHistoryWriter = new FileHistoryWriter(projectFileHistoryConfiguration.Path, projectFileHistoryConfiguration.ForceUseLocalTime, projectFileHistoryConfiguration.SingleFilePeriod);

							int nextValueOffset;
							// nextValueOffset is copied into the returned history so that a caller
							// can ask for the next page with it.
							List<ValueItem> fileValues = fileHistoryWriter.GetHistory(propertyWithHistory, ID, utcFrom, utcTo, valueOffset, valueCount, out nextValueOffset);

							// An empty result gives null, not a property with an empty history.
							if (fileValues != null && fileValues.Count > 0)
							{
								CreateHistory(fileValues, propertyWithHistory);
								// When HistoryEnvironment is null the values are still returned,
								// but without the project, data point and paging details.
								ValuePropertyHistory propertyHistory = propertyWithHistory.HistoryEnvironment;
								if (propertyHistory != null)
								{
									propertyHistory.ProjectId = dataPoint.ParentProject.Id;
									propertyHistory.DpId = dataPoint.Id;
									propertyHistory.PropertyName = fileHistSettings.Value.NameOfPropertyToStore;
									propertyHistory.Interval = fileHistSettings.Value.Interval;
									propertyHistory.NextValueOffset = nextValueOffset;
									propertyHistory.ErrorMessage = "";
								}
								return propertyWithHistory;
							}
						}
					}
					catch (Exception e)
					{
						// A failure while reading, including an unsupported value type thrown by
						// CreateHistory, is traced, and the method then returns null.
						ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
							"Exception on getting data from file history: {0}", e.ToString());
					}
				}
			}
			return null;
		}

		private void CreateHistory(List<ValueItem> valueItems, DPValueProperty propertyWithHistory)
		{
			if (valueItems != null && valueItems.Count > 0)
			{
				foreach (ValueItem valueItem in valueItems)
				{
					// Only Double and String records are mapped; any other type throws, which
					// GetHistoryAsync turns into a traced error and a null result.
					switch (valueItem.HistoryValueType)
					{
						case HistoryValueType.Double:
							propertyWithHistory.AddHistoryValueIfTypeIsSupported<Double>(new ValuePropertyHistoryItem(valueItem.DoubleValue, valueItem.UtcTimeStamp, valueItem.GoodThrough));
							break;
						case HistoryValueType.String:
							propertyWithHistory.AddHistoryValueIfTypeIsSupported<String>(new ValuePropertyHistoryItem(valueItem.StringValue, valueItem.UtcTimeStamp, valueItem.GoodThrough));
							break;
						default:
							throw new NotImplementedException("History type not implemented: " + valueItem.HistoryValueType);
					}
				}
			}
		}

        public Task<DPValuePropertyCollection> GetHistorySpecificAsync(string forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount)
        {
            throw new NotImplementedException();
        }

        public Task<DPValuePropertyCollection> GetHistorySpecificAsync(string forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount, string historyState)
        {
            throw new NotImplementedException();
        }

        public Task<DPValuePropertyCollection> GetHistoryTransformedAsync(string forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount)
        {
            throw new NotImplementedException();
        }

        public Task<DPValuePropertyCollection> GetHistoryTransformedAsync(string forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount, string historyState)
        {
            throw new NotImplementedException();
        }

        public Task SetHistoryAsync(DataPoint dataPoint, Stream requestStream, string format)
        {
            throw new NotImplementedException();
        }

        public Task DeleteHistoryAsync(DataPoint dataPoint, bool deleteVariable, DateTime utcFrom, DateTime utcTo)
        {
            throw new NotImplementedException();
        }

		public bool HasHistorySetFor(List<DataPoint> dataPoints)
		{
			// Starts true, so a null or empty list counts as having history set; null entries are
			// skipped, and the first data point without "FileHistory_V1" makes the result false.
			bool hasHistorySet = true;
			if (dataPoints != null)
			{
				for (int i = 0; i < dataPoints.Count; i++) {
					if (dataPoints[i]!=null && dataPoints[i].ValueProperties["FileHistory_V1"] == null) { hasHistorySet = false; break; }
				}
			}
			return hasHistorySet;
		}
		#endregion
	}
}
