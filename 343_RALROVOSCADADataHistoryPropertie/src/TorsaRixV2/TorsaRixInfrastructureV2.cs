/*
 * Reads and writes data-point history kept in a TorsaRix v2 database and passes project start and
 * stop events on to a TorsaRixProfileEngines collection. Each history call starts from the data
 * point's "TorsaRix_V2" settings property and its TorsaRix profile associations. It then gets the
 * profile instance and key set from the engines and opens a client that is closed in a finally
 * block. The results go into a new instance of the target property's type. The nested VariableData
 * and SeriesItem classes merge several server variables that match one key set into a single
 * time-ordered stream, and they carry their paging position between calls in a
 * "index|offset;offset" history-state string. A static flag, copied from the profile before each
 * fetch, chooses between paged synchronous client calls and single asynchronous ones.
 */
using RALROVO.Core.Persistence.Xml;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.ServerAccess;
using RALROVO.Core.Nt;
using Microsoft.Extensions.Logging;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using KeyValuePair = RALROVO.Db.Server.Shared.KeyValuePair;
using AggregationType = RALROVO.Db.Server.Shared.AggregationType;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using System.Runtime.CompilerServices;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
	// TorsaRix v2 infrastructure class
	internal class TorsaRixInfrastructureV2 : IValuePropertyHistoryProvider
	{
		#region ServerEnvironment kernel access
		/// <summary>
		/// Key under which an instance of this class is looked up in the server's volatile storage,
		/// together with the library GUID.
		/// </summary>
		internal const String KernelStorageId = nameof(TorsaRixInfrastructureV2);
		private IServerEnvironment m_ServerEnvironment;

		internal static TorsaRixInfrastructureV2 GetTorsaRixInfrastructureV2FromKernelVolatileStorage(IServerEnvironment serverEnvironment)
		{
			if (serverEnvironment != null) {
				return serverEnvironment.VolatileStorage.GetFromVolatileStorage(PropertiesLibrary.m_LibraryGuid, TorsaRixInfrastructureV2.KernelStorageId) as TorsaRixInfrastructureV2;
			}
			else return null;
		}
		#endregion ServerEnvironment kernel access

		// TorsaRix profiles and instances
		private TorsaRixProfileEngines m_TorsaRixEngines;

		/// <summary>
		/// Created once from the shared logger factory; it stays null when no factory exists, so
		/// every log call below uses the null-conditional operator.
		/// </summary>
		private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<TorsaRixInfrastructureV2>();

		public TorsaRixInfrastructureV2(IServerEnvironment serverEnvironment)
		{
			m_ServerEnvironment = serverEnvironment;
			m_TorsaRixEngines = new TorsaRixProfileEngines();
		}

		#region DataSourceProvider
		/// <summary>
		/// Important: this method is copied from DataSourceProvider!
		/// Performs actions that need to be performed before project has finished starting.
		/// </summary>
		internal void BeforeProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
		{
			// Does nothing unless the StartProject flag is set in runCommand; other run commands
			// leave the engines uninitialized.
			if ((runCommand & RunCommand.StartProject) != RunCommand.StartProject) {
				return;
			}

			// initialize all TorsaRix profile instances that were created on the kernel level
			InitializeEngines(startingParams.Project);
		}

		internal void InitializeEngines(Project project)
		{
			// Also called directly, apart from BeforeProjectStarted, so it skips the run-command
			// check.
			m_TorsaRixEngines.Initialize(project);
		}

		/// <summary>
		/// Important: this method is copied from DataSourceProvider!
		/// Performs actions that are not connected to DA.
		/// </summary>
		internal bool ProjectStopped(ProjectStoppingParams stoppingParams)
		{
			// Remove the storage for TorsaRix instances and profiles
			if (stoppingParams.ParentDiag.IsStopping()) {
				// Engines are removed only when the parent diagnostic reports a stop in progress;
				// the method returns true in either case.
				m_TorsaRixEngines.RemoveEngines(stoppingParams.Project);
			}

			return true;
		}

		internal void RegisterProperty(
			TorsaRixSettingsValueProperty torsaRixSettingsValueProperty,
			ILocalRunServices localRunServices)
		{
			// The localRunServices argument is not passed on; registration depends only on the
			// settings property.
			m_TorsaRixEngines.AddProperty(torsaRixSettingsValueProperty);
		}

		internal void UnregisterProperty(
			TorsaRixSettingsValueProperty torsaRixSettingsValueProperty,
			ILocalRunServices localRunServices)
		{
			m_TorsaRixEngines.RemoveProperty(torsaRixSettingsValueProperty);
		}

		/// <summary>
		/// Performs actions that need to be performed before project has finished starting.
		/// </summary>
		internal void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
		{
			// Request stop of TorsaRix DP instances
			if (stoppingParams.ParentDiag.IsStopping()) {
				// Stop requests are sent before WaitToStopAsync awaits the engines and before
				// ProjectStopped removes them.
				m_TorsaRixEngines.SetStopRequest(stoppingParams.Project);
			}
		}

		internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
		{
			// Passes the whole stopping parameters on so the engines can decide which project's
			// instances to wait for.
			await m_TorsaRixEngines.WaitToStopAsync(stoppingParams);
		}

		internal void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
		{
			// activate all TorsaRix profile instances
			m_TorsaRixEngines.Activate(startingParams.Project);
		}
		#endregion DataSourceProvider

		/// <summary>
		/// The historyState argument is dropped; specific-value reads keep no paging state between
		/// calls.
		/// </summary>
		public async Task<DPValuePropertyCollection> GetHistorySpecificAsync(String forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount, String historyState)
		{
			return await GetHistorySpecificAsync(forceUrl, dataPoints, refTime, dataSpecification, valueOffset, valueCount);
		}
		/// <summary>
		/// Sends each non-null data point through every TorsaRix association in its settings and
		/// concatenates the returned properties. Data points without the settings property or
		/// without associations add nothing, and a null list throws.
		/// </summary>
		public async Task<DPValuePropertyCollection> GetHistorySpecificAsync(String forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount)
		{
			if (dataPoints != null) {
				DPValuePropertyCollection result = new DPValuePropertyCollection();
				TorsaRixSettingsValue? rcwdbSettings = null;
				for (int i = 0; i < dataPoints.Count; i++) {
					rcwdbSettings = null;
					if (dataPoints[i] != null) {
						TorsaRixSettingsValueProperty prop = dataPoints[i].ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;
						if (prop != null) {
							rcwdbSettings = prop.GetTypedValue<TorsaRixSettingsValue>();
						}
						if (rcwdbSettings != null) {
							if (rcwdbSettings.Value.Associations != null) {
								foreach (ProfileAssociation profileAssoc in rcwdbSettings.Value.Associations) {
									if (profileAssoc is TorsaRixProfileAssociation) {
										TorsaRixProfileAssociation torsaRixProfileAssoc = profileAssoc as TorsaRixProfileAssociation;
										if (torsaRixProfileAssoc != null) {
											DPValuePropertyCollection tmpRes = await GetOneHistorySpecificAsync(
												torsaRixProfileAssoc, forceUrl, dataPoints[i], refTime, dataSpecification, valueOffset, valueCount, null);
											result.PropertyList.AddRange(tmpRes.PropertyList);
										}
									}
								}
							}
						}
					}
				}
				return result;
			}
			else {
				throw new ArgumentException("No datapoints with history specified.");
			}
		}
		/// <summary>
		/// Fetches every record for the association's keys, reduces them to one value chosen by
		/// dataSpecification around refTime, and returns it as a new property instance. Client
		/// errors are logged and give an empty collection instead of throwing, and valueOffset,
		/// valueCount and historyState are not used.
		/// </summary>
		public async Task<DPValuePropertyCollection> GetOneHistorySpecificAsync(TorsaRixProfileAssociation torsaRixProf, String forceUrl, DataPoint dataPoint, DateTime refTime, int dataSpecification, int valueOffset,
			int valueCount, String historyState)
		{
			if (dataPoint != null) {
				DPValuePropertyCollection result = new DPValuePropertyCollection();
				TorsaRixSettingsValue? rcwdbSettings = null;
				TorsaRixSettingsValueProperty prop = dataPoint.ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;
				if (prop != null) {
					rcwdbSettings = prop.GetTypedValue<TorsaRixSettingsValue>();
				}
				if (rcwdbSettings != null) {
					// "Output" is the default target; a DpValuePropertyValueProvider can name
					// another property, and an empty name means no property is built.
					String propertyToStore = "Output";
					if (torsaRixProf.ValueProvider is DpValuePropertyValueProvider) {
						propertyToStore = (torsaRixProf.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore;
					}

					TorsaRixProfile profileInstance = this.m_TorsaRixEngines.GetDbProfileInstance(dataPoint.ParentProject, torsaRixProf.ProfileId);
					// With no keys, no request is sent and the empty result is returned.
					KeyValuePair[] Keys = torsaRixProf.GetKeys(profileInstance, true);
					DPValueProperty propertyWithHistory = null;
					if (!String.IsNullOrEmpty(propertyToStore)) {
						DPValueProperty valueProperty = dataPoint.ValueProperties[propertyToStore];
						if (valueProperty != null) {
							// Follows a chain of reference properties to the first one that is not
							// a reference. On a loop such as A→B→A it stops at B, the last
							// property before the repeat, and that property's type is used.
							if (valueProperty is ReferenceValueProperty) {
								// Protection against faulty reference type DPVP.
								HashSet<DPValueProperty> tmpReferencesSet = new HashSet<DPValueProperty>();
								while (valueProperty is ReferenceValueProperty && (valueProperty as ReferenceValueProperty).ReferencedValueProperty != null) {
									tmpReferencesSet.Add(valueProperty);
									if (tmpReferencesSet.Contains((valueProperty as ReferenceValueProperty).ReferencedValueProperty)) {
										// There is reference loop!
										break;
									}
									else {
										valueProperty = (valueProperty as ReferenceValueProperty).ReferencedValueProperty;
									}
								}
							}

							// A new, empty instance of the resolved property's type receives the
							// history, so the live property's values stay untouched.
							propertyWithHistory = Activator.CreateInstance(valueProperty.GetType(), valueProperty.Name, valueProperty.Unit,
								null) as DPValueProperty;
						}
					}
					// A request is sent only when a target property could be built and the
					// association produced at least one key.
					if (propertyWithHistory != null && Keys != null && Keys.Length > 0) {
						TorsaRixClient rcwdb = null;
						try {
							rcwdb = GetTorsaRixClient(profileInstance, null, rcwdb);
							List<KeyValuePair[]> keys = new List<KeyValuePair[]>();
							keys.Add(Keys);
							// The integer from the caller is cast straight to the enum; it also
							// selects the branch in GetRightHistoryItem.
							ParticularDataSpecification paramDataSpec = (ParticularDataSpecification)dataSpecification;
							// Shared static flag copied from the profile just before the fetch
							// chooses the paged synchronous path or the single asynchronous call.
							m_AsyncGetDataUnsupported = profileInstance.AsyncGetDataUnsupported;
							// Page size of the synchronous path: each call asks for at most 500
							// variables starting at variableOffset.
							int limit = 500;
							int variableOffset = 0;
							List<MultipleValueRecord> data = new List<MultipleValueRecord>();
							if (m_AsyncGetDataUnsupported)
							{
								// The client writes the next variable offset back, and a negative
								// value ends paging. Offsets of 0 then 500 then -1 give two calls.
								while (variableOffset >= 0)
								{
									// historyState is overwritten by this out argument, but the
									// value does not leave the method.
									data.AddRange(rcwdb.GetParticularData(keys, refTime, paramDataSpec, variableOffset, limit, out variableOffset, out historyState));
								}
							}
							else
							{
								// The asynchronous call returns all records at once, so no offsets
								// are passed; a null reply leaves data empty.
								MultipleValueRecord[] asyncData = await rcwdb.GetParticularDataAsync(keys.ToArray(), refTime, paramDataSpec);
								if (asyncData != null) {
									data = asyncData.ToList();
								}
							}
							List<ValueItem> vecCombined = new List<ValueItem>();
							// Values from all returned records are flattened into one list before
							// a single value is chosen.
							if (data != null && data.Count > 0) {
								foreach (MultipleValueRecord mvr in data) vecCombined.AddRange(mvr.Values);
								// A lone value is kept as it is; two or more are reduced to the
								// one GetRightHistoryItem selects, and a null choice keeps them
								// all.
								if (vecCombined.Count > 1) {
									// clean up other points (now values contain all variables)
									var vec = GetRightHistoryItem(vecCombined, paramDataSpec, refTime);
									if (vec != null) {
										vecCombined.Clear();
										vecCombined.Add(vec);
									}
								}

								// No type cast is applied here, unlike in GetHistoryForProfile.
								CreateHistory(dataPoint, vecCombined, propertyWithHistory, null);
								var propertyHistEnv = propertyWithHistory.HistoryEnvironment;
								if (propertyHistEnv != null) {
									propertyHistEnv.ProjectId = dataPoint.ParentProject.Id;
									propertyHistEnv.DpId = dataPoint.Id;
									propertyHistEnv.PropertyName = propertyToStore;
									// A zero interval and the actual property name let consumers
									// find the source data point and property.
									propertyHistEnv.Interval = TimeSpan.Zero;
								}
								result.PropertyList.Add(propertyWithHistory);
							}
						}
						catch (Exception exc) {
							// Copied to a local before the null-conditional call, which is the
							// pattern used at every logging site in this class.
							ILogger logger = m_Logger;
							logger?.LogError("Exception on getting data from JalmeDor DB: {0}", exc.ToString());
						}
						finally {
							// The client is closed whether the fetch succeeded or threw.
							if (rcwdb != null) rcwdb.Close();
						}
					}
				}
				return result;
			}
			else {
				throw new ArgumentException("No datapoint with history specified.");
			}
		}

		// select the value in the array closest to the reference time
		private ValueItem GetRightHistoryItem(List<ValueItem> dataPointHistory, ParticularDataSpecification dataSpecification, DateTime refTime)
		{
			// Null or empty input gives null, and the caller then keeps the list it has.
			if (dataPointHistory == null || dataPointHistory.Count == 0) {
				return null;
			}

			// Starts from the first item; each branch below replaces it while walking the list in
			// order.
			ValueItem vec = dataPointHistory[0];
			TimeSpan minDiff;
			switch (dataSpecification) {
				// Keeps the item with the greatest UtcTimeStamp; with ties, the later item in the
				// list wins because the test is >=.
				case ParticularDataSpecification.FirstAfterRefTime: //AfterRefTime
					foreach (ValueItem item in dataPointHistory) {
						if (item.UtcTimeStamp >= vec.UtcTimeStamp) {
							vec = item;
						}
					}
					break;
				// Keeps the item with the smallest UtcTimeStamp; with ties, the later item in the
				// list wins.
				case ParticularDataSpecification.LastBeforeRefTime: //BeforeRefTime;
					foreach (ValueItem item in dataPointHistory) {
						if (item.UtcTimeStamp <= vec.UtcTimeStamp) {
							vec = item;
						}
					}
					break;
				// Compares GoodThrough instead of UtcTimeStamp and keeps the item valid the
				// longest, the later one on ties.
				case ParticularDataSpecification.LastBeforeRefTimeEx: //BeforeRefTime2;
					foreach (ValueItem item in dataPointHistory) {
						if (item.GoodThrough >= vec.GoodThrough) {
							vec = item;
						}
					}
					break;
				case ParticularDataSpecification.ClosestToRefTime: // distance;
				case ParticularDataSpecification.ClosestToRefTimeUnsigned: // unsigned
					minDiff = TimeSpan.MaxValue;
					foreach (ValueItem item in dataPointHistory) {
						if (item.UtcTimeStamp - refTime < minDiff) {
							vec = item;
						}
					}
					break;
				case ParticularDataSpecification.ClosestBeforeToRefTime: // positive distance
				case ParticularDataSpecification.ClosestBeforeToRefTimeUnsigned: // positive unsigned
					minDiff = TimeSpan.MaxValue;
					foreach (ValueItem item in dataPointHistory) {
						if (refTime - item.UtcTimeStamp < minDiff) {
							vec = item;
						}
					}
					break;
			}

			return vec;
		}

		/// <summary>
		/// Passes a null historyState; aggregated reads are not resumable here.
		/// </summary>
		public async Task<DPValuePropertyCollection> GetHistoryTransformedAsync(String forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount)
		{
			return await GetHistoryTransformedAsync(forceUrl, dataPoints, aggregationRequest, valueOffset, valueCount, null);
		}
		/// <summary>
		/// Same fan-out as GetHistorySpecificAsync, but each association is read as aggregated
		/// intervals through GetOneHistoryTransformedAsync.
		/// </summary>
		public async Task<DPValuePropertyCollection> GetHistoryTransformedAsync(String forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset,
			int valueCount, String historyState)
		{
			if (dataPoints != null) {
				DPValuePropertyCollection result = new DPValuePropertyCollection();
				TorsaRixSettingsValue? rcwdbSettings = null;
				for (int i = 0; i < dataPoints.Count; i++) {
					rcwdbSettings = null;
					if (dataPoints[i] != null) {
						TorsaRixSettingsValueProperty prop = dataPoints[i].ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;
						if (prop != null) {
							rcwdbSettings = prop.GetTypedValue<TorsaRixSettingsValue>();
						}
						if (rcwdbSettings != null) {
							if (rcwdbSettings.Value.Associations != null) {
								foreach (ProfileAssociation profileAssoc in rcwdbSettings.Value.Associations) {
									if (profileAssoc is TorsaRixProfileAssociation) {
										TorsaRixProfileAssociation torsaRixProfileAssoc = profileAssoc as TorsaRixProfileAssociation;
										if (torsaRixProfileAssoc != null) {
											DPValuePropertyCollection tmpRes = await GetOneHistoryTransformedAsync(
												torsaRixProfileAssoc, forceUrl, dataPoints[i], aggregationRequest, valueOffset, valueCount, null);
											result.PropertyList.AddRange(tmpRes.PropertyList);
										}
									}
								}
							}
						}
					}
				}
				return result;
			}
			else {
				throw new ArgumentException("No datapoints with history specified.");
			}
		}
		public async Task<DPValuePropertyCollection> GetOneHistoryTransformedAsync(TorsaRixProfileAssociation torsaRixProf, String forceUrl, DataPoint dataPoint, AggregationRequestParameters aggregationRequest,
			int valueOffset, int valueCount, String historyState)
		{
			// Unlike the specific read, this method does not need the settings property to exist;
			// only the association and the data point are used.
			if (dataPoint != null) {
				DPValuePropertyCollection result = new DPValuePropertyCollection();
				// Resolves the target property the same way as the other read paths: "Output" by
				// default, overridden by the provider's property name.
				String propertyToStore = "Output";
				if (torsaRixProf.ValueProvider is DpValuePropertyValueProvider) {
					propertyToStore = (torsaRixProf.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore;
				}

				// The profile instance is fetched by the association's profile id within the data
				// point's project.
				TorsaRixProfile profileInstance = this.m_TorsaRixEngines.GetDbProfileInstance(dataPoint.ParentProject, torsaRixProf.ProfileId);
				KeyValuePair[] Keys = torsaRixProf.GetKeys(profileInstance, true);
				DPValueProperty propertyWithHistory = null;
				if (!String.IsNullOrEmpty(propertyToStore)) {
					DPValueProperty valueProperty = dataPoint.ValueProperties[propertyToStore];
					if (valueProperty != null) {
						if (valueProperty is ReferenceValueProperty) {
							// Protection against faulty reference type DPVP.
							HashSet<DPValueProperty> tmpReferencesSet = new HashSet<DPValueProperty>();
							while (valueProperty is ReferenceValueProperty && (valueProperty as ReferenceValueProperty).ReferencedValueProperty != null) {
								tmpReferencesSet.Add(valueProperty);
								if (tmpReferencesSet.Contains((valueProperty as ReferenceValueProperty).ReferencedValueProperty)) {
									// There is reference loop!
									break;
								}
								else {
									valueProperty = (valueProperty as ReferenceValueProperty).ReferencedValueProperty;
								}
							}
						}

						// The fresh instance collects aggregated values as doubles in
						// CreateHistoryWithoutDp.
						propertyWithHistory = Activator.CreateInstance(valueProperty.GetType(), valueProperty.Name, valueProperty.Unit,
							null) as DPValueProperty;
					}
				}
				// With no target property or no keys, the empty collection is returned and no
				// request is sent.
				if (propertyWithHistory != null && Keys != null && Keys.Length > 0) {
					TorsaRixClient rcwdb = null;
					try {
						rcwdb = GetTorsaRixClient(profileInstance, null, rcwdb);

						List<KeyValuePair[]> keys = new List<KeyValuePair[]>();
						keys.Add(Keys);

						// The resulting object is not read later in this method.
						VariableData variableData = new VariableData(historyState, valueOffset);
						m_AsyncGetDataUnsupported = profileInstance.AsyncGetDataUnsupported;
						int limit = 500;
						int variableOffset = 500;
						int seriesOffset = 0;
						int nextValueOffset = 0;
						// With no time zone, From and To are marked UTC. With a named zone they
						// are marked Unspecified, so the server reads them in that zone.
						// Aggregation types are cast value by value from the local enum to the
						// database enum.
						var aggregationRequest2 = new AggregationRequest()
						{
							From = DateTime.SpecifyKind(aggregationRequest.From, String.IsNullOrEmpty(aggregationRequest.TimeZone) ? DateTimeKind.Utc : DateTimeKind.Unspecified),
							To = DateTime.SpecifyKind(aggregationRequest.To, String.IsNullOrEmpty(aggregationRequest.TimeZone) ? DateTimeKind.Utc : DateTimeKind.Unspecified),
							Interpolation = (InterpolationType)aggregationRequest.Interpolation,
							IsoPattern = aggregationRequest.IsoPattern,
							MaxNeighborDistance = aggregationRequest.MaxNeighborDistance,
							TimeZone = aggregationRequest.TimeZone,
							Types = Array.ConvertAll<AggregationType_CopiedFromDb, AggregationType>(aggregationRequest.Types, v => (AggregationType)v),
							DefaultValue = aggregationRequest.DefaultValue
						};
						List<VariableAggregate> allData = new List<VariableAggregate>();
						// The synchronous path pages through variables and through values with
						// separate out offsets, 500 per page each.
						if (m_AsyncGetDataUnsupported)
						{
							while (seriesOffset >= 0 && (variableOffset >= 0 || nextValueOffset >= 0)) {
								allData.AddRange(rcwdb.GetTransformedData(aggregationRequest2, keys, variableOffset, limit,
									out variableOffset, nextValueOffset, limit,
									out nextValueOffset, out historyState));
							}
						}
						else
						{
							// The asynchronous path gets all aggregates in one call; a null Data
							// list leaves allData empty.
							var transformedData = await rcwdb.GetTransformedDataAsync(aggregationRequest2, keys);
							if (transformedData.Data != null)
							{
								allData = transformedData.Data;
							}
						}

						// Each record whose primary keys match the requested ones appends its Data;
						// the property instance is listed once.
						for (int i = 0; i < allData.Count; i++) {
							// Each record is checked alone by wrapping it in a one-item list, so
							// several matching records all add their intervals.
							VariableAggregate dataRecord = allData[i];
							// Matching uses primary keys only, so records that differ in other
							// keys still count.
							if (FindPropertyHistoryInTransformedData(new List<VariableAggregate> { dataRecord }, Keys) != null) {
								CreateHistoryWithoutDp(propertyWithHistory, dataRecord.Data, null, aggregationRequest);
								if (propertyWithHistory.HistoryEnvironment != null) {
									propertyWithHistory.HistoryEnvironment.DpId = dataPoint.Id;
									propertyWithHistory.HistoryEnvironment.ProjectId = dataPoint.ParentProject.Id;
								}
								if (!result.PropertyList.Contains(propertyWithHistory))
									result.PropertyList.Add(propertyWithHistory);
							}
						}
					}
					catch (Exception exc) {
						ILogger logger = m_Logger;
						logger?.LogError("Exception on getting data from JalmeDor DB: {0}", exc.ToString());
					}
					finally {
						if (rcwdb != null) rcwdb.Close();
					}
				}
				return result;
			}
			else {
				throw new ArgumentException("No datapoint with history specified.");
			}
		}

		/// <summary>
		/// Paging cursor for one server variable. Data holds at most one record, the current page
		/// of values. Offset is that page's starting position in the variable's full value stream,
		/// NextValueOffset is the server's start for the following page (-1 when none), and
		/// ActualOffset is the read position inside the current page.
		/// </summary>
		class SeriesItem
		{
			/// <summary>
			/// Full key set of the variable, sent alone when this series is fetched.
			/// </summary>
			public KeyValuePair[] Keys;
			/// <summary>
			/// Replaced on each fetch by SetData, so earlier pages are not kept.
			/// </summary>
			public List<MultipleValueRecord> Data;
			/// <summary>
			/// Absolute position of Values[0] of the current page; added to ActualOffset it gives
			/// the resume offset written into the history state.
			/// </summary>
			public int Offset;
			/// <summary>
			/// Index into Data[0].Values of the next value to emit.
			/// </summary>
			public int ActualOffset;
			/// <summary>
			/// Value offset used for the next fetch of this series; -1 marks the end of the
			/// variable's data.
			/// </summary>
			public int NextValueOffset;
			/// <summary>
			/// Position of this series in VariableData.m_Data, so m_Data[Index] is the series
			/// itself.
			/// </summary>
			public int Index;

			/// <summary>
			/// Before any fetch, NextValueOffset equals the starting offset, so the first fetch
			/// reads from there.
			/// </summary>
			public SeriesItem(KeyValuePair[] keys, int offset, int index)
			{
				Keys = keys;
				Data = new List<MultipleValueRecord>();
				Offset = offset;
				NextValueOffset = offset;
				Index = index;
				ActualOffset = 0;
			}

			/// <summary>
			/// Takes only the first record of the fetched list and resets the read position to the
			/// start of the new page.
			/// </summary>
			public void SetData(List<MultipleValueRecord> data, int nextValueOffset)
			{
				// The first fetch adds the page and later fetches overwrite slot 0, keeping Data
				// at one element.
				if (Data.Count == 0)
				{
					Data.Add(data[0]);
				}
				else
				{
					Data[0] = data[0];
				}
				// The page just read starts where the previous page announced the next one, also
				// on the last page.
				Offset = NextValueOffset; // Two data pieces were combined into one because Limit was increased.
				NextValueOffset = nextValueOffset;
				ActualOffset = 0;
			}
		}

		/// <summary>
		/// Static, so the value last copied from a profile decides the path of every instance until
		/// the next copy.
		/// </summary>
		private static bool m_AsyncGetDataUnsupported = true;

		/// <summary>
		/// Merges several server variables returned for one key set into a single time-ordered list
		/// of values. It switches between series when the active one has a gap or runs out, and
		/// encodes the position of every series into a history-state string so a later call can
		/// resume.
		/// </summary>
		private class VariableData
		{
			/// <summary>
			/// True whenever a history state, even an empty one, was passed in; only then are
			/// series switched and all series checked.
			/// </summary>
			public bool MergeVariableData;
			/// <summary>
			/// Starts as the caller's state; the synchronous fetch path overwrites it with the
			/// state returned by the client.
			/// </summary>
			public string HistoryState;
			public string[] HistoryStateObj;
			/// <summary>
			/// Per-series resume offsets, read by position in m_Data when series are built.
			/// </summary>
			public string[] HistoryStateObjOffsets;
			/// <summary>
			/// Set only for merge mode with an empty state and a zero value offset; then every
			/// series is loaded to choose the oldest.
			/// </summary>
			public bool FirstRequest;
			/// <summary>
			/// Position in m_Data of the series that values are currently taken from.
			/// </summary>
			public int ActiveVariableIndex;
			/// <summary>
			/// Series in the order built by SetVariables, or the single fallback series
			/// GetHistoryForProfile adds.
			/// </summary>
			internal List<SeriesItem> m_Data = new List<SeriesItem>();

			/// <summary>
			/// Parses the state "active|o0;o1;...". For example "1|40;25" makes series 1 active,
			/// with series 0 resuming at 40 and series 1 at 25. A null state turns merging off, and
			/// an empty one marks a first request when valueOffset is 0.
			/// </summary>
			public VariableData(string historyState, int valueOffset)
			{
				MergeVariableData = historyState != null ? true : false;
				HistoryState = historyState;
				if (MergeVariableData)
				{
					// Both arrays are filled from the raw split first; for a non-empty state the
					// offsets array is then replaced by the part after the bar.
					HistoryStateObj = historyState.Split(new Char[] { '|' });
					HistoryStateObjOffsets = historyState.Split(new Char[] { '|' });
					if (historyState != "")
					{
						// Convert.ToInt32 throws on a non-numeric index, and a state without a bar
						// has no element 1 and throws too.
						ActiveVariableIndex = Convert.ToInt32(HistoryStateObj[0]);
						HistoryStateObjOffsets = HistoryStateObj[1].Split(new Char[] { ';' });
					}
					else
					{
						if (valueOffset == 0)
						{
							FirstRequest = true;
						}
					}
				}
			}

			/// <summary>
			/// Advances to the next series and wraps to 0 after the last, so repeated calls cycle
			/// through all of them.
			/// </summary>
			public int SwitchSeriesIndex(int index)
			{
				index++;
				if (index >= m_Data.Count)
				{
					index = 0;
				}
				return index;
			}

			/// <summary>
			/// Builds one SeriesItem per variable the server reported. Variables whose key names
			/// include "propname" in any case are put after all the others, so their resume offsets
			/// take the later positions.
			/// </summary>
			public void SetVariables(TorsaRixClient.GetVariablesResult allVars, int valueOffset)
			{
				List<KeyValuePair[]> onTheFlyKeys = new List<KeyValuePair[]>();
				bool fixedTime = false;
				// Each variable is sorted into the first group or the deferred group by scanning
				// its keys.
				for (int i = 0; i < allVars.Result.Length; i++)
				{
					fixedTime = false;
					VariableDescription keys = allVars.Result[i];
					for (int j = 0; j < keys.Keys.Length; j++)
					{
						// Compared after ToLower, so "PropName" and "PROPNAME" also match.
						if (keys.Keys[j].Key.ToLower() == "propname")
						{
							fixedTime = true;
							break;
						}
					}
					// Ordinary variables take their resume offset from the state at the index they
					// are about to get; without merge state, every series starts at valueOffset.
					if (!fixedTime)
					{
						int myOffset = 0;
						// Convert.ToInt32 fails if the state holds fewer offsets than there are
						// variables.
						if (MergeVariableData && HistoryState != "")
						{
							myOffset = Convert.ToInt32(HistoryStateObjOffsets[m_Data.Count]);
						}
						else
						{
							myOffset = valueOffset;
						}
						m_Data.Add(new SeriesItem(keys.Keys, myOffset, m_Data.Count));
					}
					else
					{
						onTheFlyKeys.Add(keys.Keys);
					}
				}
				// Deferred variables continue the same index sequence, so the state string
				// positions stay aligned with m_Data.
				foreach (KeyValuePair[] otfKeys in onTheFlyKeys)
				{
					int myOffset = 0;
					if (MergeVariableData && HistoryState != "")
					{
						myOffset = Convert.ToInt32(HistoryStateObjOffsets[m_Data.Count]);
					}
					else
					{
						myOffset = valueOffset;
					}
					m_Data.Add(new SeriesItem(otfKeys, myOffset, m_Data.Count));
				}
			}

			/// <summary>
			/// Fetches the next page of values for one series from series.NextValueOffset. The page
			/// is stored only when the first returned record matches the requested keys: by id
			/// keys, or by all keys once "_innerId_" is removed from the reply.
			/// </summary>
			public async Task SetDataEqualKeys(TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount, List<KeyValuePair[]> keys, SeriesItem series) {
				int limit = 500;
				int variableOffset = 0;
				int nextValueOffset = series.NextValueOffset;
				List<MultipleValueRecord> data = null;
				// On the synchronous path the request repeats, paging through variables, until the
				// first record matches, the reply is empty or no variable offset remains.
				if (m_AsyncGetDataUnsupported)
				{
					// HistoryState is overwritten by each synchronous call.
					do
					{
						// Asking for limit + 1 variables lets the server return a next-offset hint
						// when exactly limit variables exist. valueCount values are read starting
						// at series.NextValueOffset, as the async call does.
						data = new List<MultipleValueRecord>(rcwdb.GetData(keys, utcFrom, utcTo, variableOffset, limit + 1, out variableOffset, series.NextValueOffset,
							valueCount, out nextValueOffset, out HistoryState));
							// Limit + 1 -> if there are enough data for the limit, we get a hint to call the next GetData, but without the counted offset.
							// The same concerns the Offset of values.
					}
					while (data.Count > 0 && !AreKeysEqual(keys, data[0].Keys, true) && !MissingInnerId(keys, data[0].Keys) && variableOffset > -1);
				}
				else
				{
					// The asynchronous path sends one request with the same limit + 1, and no
					// further variable pages are requested.
					var getDataAsyncResult = await rcwdb.GetDataAsync(keys, utcFrom, utcTo,
						variableOffset, limit + 1, nextValueOffset, valueCount);
					data = getDataAsyncResult.Data;
					variableOffset = getDataAsyncResult.NextVariableOffset;
					nextValueOffset = getDataAsyncResult.NextValueOffset;
				}
				// When the keys do not match, the series keeps its old page and offsets, and
				// callers then see no new values.
				if (data != null && data.Count > 0 && (AreKeysEqual(keys, data[0].Keys, true) || MissingInnerId(keys, data[0].Keys)))
				{
					series.SetData(data, nextValueOffset);
				}
				else {
					// Only an empty or null reply is logged; a reply with the wrong keys is passed
					// over without a log entry.
					if (data == null || data.Count == 0) {
						ILogger logger = m_Logger;
						logger?.LogWarning("No data received for: {0}", keys);
					}
				}
			}

			/// <summary>
			/// On a first request every series is loaded and the one whose first value is oldest
			/// becomes active. For example, if series 0 starts at 10:00 and series 1 at 09:30,
			/// series 1 is chosen. Otherwise only the active series from the state is loaded.
			/// </summary>
			public async Task LoadFirstData(TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount) {
				// The oldest timestamp starts at utcTo, so a series whose first value is at or
				// after utcTo is never made active and the index stays 0.
				if (FirstRequest)
				{
					int index = 0;
					// Series without values are passed over, but the index still advances so it
					// stays equal to the m_Data position.
					DateTime oldestTS = utcTo;
					foreach (SeriesItem series in m_Data)
					{
						List<KeyValuePair[]> keyList = new List<KeyValuePair[]>();
						keyList.Add(series.Keys);
						await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount,
							keyList, series);
						if (series.Data.Count > 0 && series.Data[0].Values.Count > 0)
						{
							// The strict less-than keeps the earlier series on equal timestamps.
							if (series.Data[0].Values[0].UtcTimeStamp < oldestTS)
							{
								ActiveVariableIndex = index;
								oldestTS = series.Data[0].Values[0].UtcTimeStamp;
							}
						}
						index++;
					}
				}
				else
				{
					// When resuming, only the active series is fetched; others are loaded lazily
					// when a switch reaches them.
					List<KeyValuePair[]> keyList = new List<KeyValuePair[]>();
					keyList.Add(m_Data[ActiveVariableIndex].Keys);
					await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount,
						keyList, m_Data[ActiveVariableIndex]);
				}
			}

			/// <summary>
			/// Switches series when the gap before the current value is more than four times the
			/// previous value's interval in seconds. For example, with a 60 s interval a 300 s gap
			/// exceeds 240 s and causes a switch. It returns true when a switch pass ran, so the
			/// caller must re-read the value at the new active position.
			/// </summary>
			public async Task<bool> HandleMissingData(TimeSpan timeDifferenceInner, DateTime previousTs, ValueItem value, double previousInterval, TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount)
			{
				bool changedSeries = false;
				// Change the serie when continuous period is not from the same serie!
				if (timeDifferenceInner.TotalSeconds > (previousInterval * 4))
				{
					// The search starts after the active series and can come back to it after one
					// full cycle.
					int takeIndex = ActiveVariableIndex;

					// Leaves either on a series that has a value at or before the current one or
					// after a full cycle.
					while (true) // ASS-5176
					{
						// The next series in cyclic order is tried.
						takeIndex = SwitchSeriesIndex(takeIndex);
						// A series that was never loaded is fetched here; one that received no
						// data is passed over.
						if (m_Data[takeIndex].Data.Count == 0)
						{
							// The same key-list fetch used by SetDataEqualKeys loads the series on
							// demand.
							List<KeyValuePair[]> keyList = new List<KeyValuePair[]>();
							keyList.Add(m_Data[takeIndex].Keys);
							await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount,
								keyList, m_Data[takeIndex]);
						}
						// A series whose page has no values is skipped.
						if (m_Data[takeIndex].Data.Count > 0 && m_Data[takeIndex].Data[0].Values.Count != 0)
						{
							// Skips values that start before the previous value's GoodThrough, so
							// no overlapping period is emitted twice.
							while (m_Data[takeIndex].ActualOffset < m_Data[takeIndex].Data[0].Values.Count &&
								   m_Data[takeIndex].Data[0].Values[m_Data[takeIndex].ActualOffset].UtcTimeStamp < previousTs)
							{
								m_Data[takeIndex].ActualOffset++;
								// Once the cursor passes valueCount and the server has more, the
								// next page is fetched; SetData resets ActualOffset to 0 and the
								// loop goes on in the new page.
								if (m_Data[takeIndex].ActualOffset >= valueCount && m_Data[takeIndex].NextValueOffset != -1)
								{
									List<KeyValuePair[]> keyList = new List<KeyValuePair[]>();
									keyList.Add(m_Data[takeIndex].Keys);
									await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount,
										keyList, m_Data[takeIndex]);
								}
							}

							// A candidate is accepted only when its next value is not later than
							// the value that showed the gap, so it fills the gap.
							if (m_Data[takeIndex].ActualOffset < m_Data[takeIndex].Data[0].Values.Count)
							{
								// A value exactly at the current timestamp also qualifies.
								if (m_Data[takeIndex].Data[0].Values[m_Data[takeIndex].ActualOffset].UtcTimeStamp <= value.UtcTimeStamp)
								{
									break;
								}
							}
						}
						// Back at the starting series after a full cycle means no series can fill
						// the gap.
						if (takeIndex == ActiveVariableIndex)
						{
							break;
						}
					}
					// The active index is always updated, and after a full cycle it ends on the
					// original series.
					ActiveVariableIndex = takeIndex;
					changedSeries = true;
				}
				return changedSeries;
			}

			/// <summary>
			/// When the active series has run out of loaded values before valueCount values are
			/// gathered, moves to the next series that still has a value at or after previousTs. It
			/// does nothing with a single series.
			/// </summary>
			public async Task HandleSeriesEndData(int globalValueCount, DateTime previousTs, TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount)
			{
				// With one series there is nothing to switch to, and the caller's loop ends on its
				// own.
				if (m_Data.Count > 1)
				{
					// Only triggers when the active page is fully read; mid-page calls return at
					// once.
					if (globalValueCount < valueCount && m_Data[ActiveVariableIndex].Data[0].Values.Count <= m_Data[ActiveVariableIndex].ActualOffset)
					{
						// The same cyclic search as HandleMissingData, but with no limit from the
						// current value's timestamp.
						int takeIndex = ActiveVariableIndex;
						do
						{
							// Each pass moves on by one series and wraps after the last.
							takeIndex = SwitchSeriesIndex(takeIndex);
							if (m_Data[takeIndex].Data.Count == 0)
							{
								List<KeyValuePair[]> keyList = new List<KeyValuePair[]>();
								keyList.Add(m_Data[takeIndex].Keys);
								await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount,
									keyList, m_Data[takeIndex]);
							}
							// Series without data after the on-demand fetch are skipped.
							if (m_Data[takeIndex].Data.Count > 0 && m_Data[takeIndex].Data[0].Values.Count != 0)
							{
								// Values that end before previousTs are skipped, and a new page is
								// fetched once the cursor passes valueCount and more data exists.
								while (m_Data[takeIndex].ActualOffset < m_Data[takeIndex].Data[0].Values.Count &&
									   m_Data[takeIndex].Data[0].Values[m_Data[takeIndex].ActualOffset].UtcTimeStamp < previousTs)
								{
									m_Data[takeIndex].ActualOffset++;
									if (m_Data[takeIndex].ActualOffset >= valueCount && m_Data[takeIndex].NextValueOffset != -1)
									{
										List<KeyValuePair[]> keyList = new List<KeyValuePair[]>();
										keyList.Add(m_Data[takeIndex].Keys);
										await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount,
											keyList, m_Data[takeIndex]);
									}
								}

								// The first series with a remaining value is taken.
								if (m_Data[takeIndex].ActualOffset < m_Data[takeIndex].Data[0].Values.Count)
								{
									break;
								}
							}
						} while (takeIndex != ActiveVariableIndex);
						// After a full cycle without a candidate, the active index ends back on
						// the starting series.
						ActiveVariableIndex = takeIndex;
					}
				}
			}

			// Determines if all series _are completely empty_ in order to avoid possible redundant requests with the same param
			public bool HasAnySeriesData()
			{
				// Returns true only when every checked series is at its end: no next server page
				// (NextValueOffset -1) and no unread value left in its page.
				bool result = true;
				// In merge mode all series are checked; otherwise only the first.
				if (MergeVariableData)
				{
					foreach (SeriesItem series in m_Data)
					{
						// Reads Data[0] without a count check, so each series is expected to hold
						// a page by this point.
						if (series.NextValueOffset != -1 || series.Data[0].Values.Count > m_Data[series.Index].ActualOffset)
						{
							result = false;
						}
					}
				}
				else
				{
					// In non-merge mode only series 0 is ever read, so its state alone decides the
					// result.
					if (m_Data[0].NextValueOffset != -1 || m_Data[0].Data[0].Values.Count > m_Data[0].ActualOffset)
					{
						result = false;
					}
				}

				// GetHistoryForProfile turns true into a NextValueOffset of -1.
				return result;
			}

			/// <summary>
			/// Builds the state string that the constructor parses on the next call. For example,
			/// active index 1, series 0 at Offset 500 with ActualOffset 20, and series 1 at 0 with
			/// 7 give "1|520;7".
			/// </summary>
			public string GetHistoryState()
			{
				string offsets = "";
				foreach (SeriesItem series in m_Data)
				{
					if (offsets != "")
						offsets += ";";
					// The absolute resume position is the page start plus the read position inside
					// the page.
					offsets += ((series.Offset + m_Data[series.Index].ActualOffset)).ToString();
				}
				// Active index first, then the bar, then the semicolon-separated offsets in m_Data
				// order.
				return (ActiveVariableIndex.ToString() + "|" + offsets);
			}

			/// <summary>
			/// Builds up to valueCount values by reading the active series and, in merge mode,
			/// switching series on gaps or page ends. It returns an empty list at once when the
			/// active series has no loaded values.
			/// </summary>
			public async Task<List<ValueItem>> FillVariableData(TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount)
			{
				List<ValueItem> dataPointHistory = new List<ValueItem>();
				DateTime previousTs = default(DateTime);
				double previousInterval = 0;
				int globalValueCount = 0;
				do
				{
					// Also hit on a later pass if a switch lands on a series whose page is empty.
					if (m_Data[ActiveVariableIndex].Data.Count == 0 ||
						m_Data[ActiveVariableIndex].Data[0].Values.Count == 0)
					{
						return new List<ValueItem>();
					}
					// At least one value is taken whenever the active series has data, even when
					// valueCount is 0, because the checks are at the loop's end.
					ValueItem value = m_Data[ActiveVariableIndex].Data[0].Values[m_Data[ActiveVariableIndex].ActualOffset];
					// The gap check needs a previous value, so it is skipped for the first value
					// and when only one series exists.
					if (MergeVariableData && m_Data.Count > 1 && globalValueCount > 0)
					{
						var timeDifferenceInner = (value.UtcTimeStamp - previousTs);
						// After a switch the value is re-read from the new active series at its
						// read position.
						if (await HandleMissingData(timeDifferenceInner, previousTs, value, previousInterval, rcwdb, utcFrom, utcTo, valueCount))
						{
							value = m_Data[ActiveVariableIndex].Data[0].Values[m_Data[ActiveVariableIndex].ActualOffset];
						}
					}
					dataPointHistory.Add(value);
					globalValueCount++;
					// GoodThrough, not the start timestamp, becomes the reference for skipping
					// overlap in the next series.
					previousTs = value.GoodThrough;
					previousInterval = value.Interval;
					// The read position advances before the series-end check, so a fully read page
					// is seen at once.
					m_Data[ActiveVariableIndex].ActualOffset++;
					if (MergeVariableData)
					{
						// Only in merge mode can the active series change when its page runs out.
						await HandleSeriesEndData(globalValueCount, previousTs, rcwdb, utcFrom, utcTo, valueCount);
					}
				}
				while (m_Data[ActiveVariableIndex].Data[0].Values.Count > m_Data[ActiveVariableIndex].ActualOffset && globalValueCount < valueCount);

				// The loop has stopped because the active page is exhausted or valueCount values
				// were collected.
				return dataPointHistory;
			}
		}

		// Returns TorsaRix v2 history for given datapoint
		public async Task<DPValueProperty> GetHistory(
			String forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount)
		{
			// Uses no history state, so multi-series merging is off and only the first variable is
			// read.
			return await GetHistory(forceUrl, dataPoint, utcFrom, utcTo, valueOffset, valueCount, null);
		}


		/// <summary>
		/// Asynchronous alias of GetHistory without history state.
		/// </summary>
		public async Task<DPValueProperty> GetHistoryAsync(String forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount)
		{
			return await GetHistoryAsync(forceUrl, dataPoint, utcFrom, utcTo, valueOffset, valueCount, null);
		}

		/// <summary>
		/// Forwards to GetHistory, which is already asynchronous.
		/// </summary>
		public async Task<DPValueProperty> GetHistoryAsync(String forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, String historyState)
		{
			return  await GetHistory(forceUrl, dataPoint, utcFrom, utcTo, valueOffset, valueCount, historyState);
		}

		/// <summary>
		/// Reads raw history through the first TorsaRix association in the data point's settings;
		/// later associations are ignored.
		/// </summary>
		public async Task<DPValueProperty> GetHistory(
			String forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, String historyState)
		{
			// A null data point, missing settings, missing associations or no TorsaRix association
			// all end in the ArgumentException below.
			if (dataPoint != null) {
				TorsaRixSettingsValue? rcwdbSettings = null;
				TorsaRixSettingsValueProperty prop = dataPoint.ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;
				if (prop != null) {
					rcwdbSettings = prop.GetTypedValue<TorsaRixSettingsValue>();
				}
				if (rcwdbSettings != null) {
					if (rcwdbSettings.Value.Associations != null) {
						// The first match returns, so only one association is used.
						foreach (ProfileAssociation profileAssoc in rcwdbSettings.Value.Associations) {
							if (profileAssoc is TorsaRixProfileAssociation) {
								TorsaRixProfileAssociation torsaRixProfileAssoc = profileAssoc as TorsaRixProfileAssociation;
								if (torsaRixProfileAssoc != null) {
									// Any failure in GetHistoryForProfile surfaces as an
									// ArgumentException as well.
									return await GetHistoryForProfile(torsaRixProfileAssoc, dataPoint,
										forceUrl, utcFrom, utcTo, valueOffset, valueCount, historyState);
								}
							}
						}
					}
				}
			}
			// Reached only when no usable association was found.
			throw new ArgumentException("Cannot retrieve the data");
		}

		/// <summary>
		/// Reads one page of raw history for a data point and association, optionally merging
		/// several server variables. It returns the filled property with the resume offset and, for
		/// several series, the history state. Every failure is logged and turned into an
		/// ArgumentException.
		/// </summary>
		public async Task<DPValueProperty> GetHistoryForProfile(TorsaRixProfileAssociation torsaRixProf, DataPoint dataPoint,
			String forceUrl, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, String historyState)
		{
			// The outer try catches the inner ArgumentExceptions too, logs them, and throws a new
			// ArgumentException with the same message.
			try {
				String propertyToStore = "Output";
				if (torsaRixProf.ValueProvider is DpValuePropertyValueProvider) {
					propertyToStore = (torsaRixProf.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore;
				}

				TorsaRixProfile profileInstance = this.m_TorsaRixEngines.GetDbProfileInstance(dataPoint.ParentProject,
					torsaRixProf.ProfileId);

				// A missing profile instance is reported with project and data-point ids before
				// anything else is tried.
				if (profileInstance == null)
				{
					throw new ArgumentException(string.Format("No profile instance found for id: \"{0}\" [project: {1} dp: {2}]",
						torsaRixProf.ProfileId, dataPoint.ParentProject.Id, dataPoint.Id));
				}
				// The boolean argument matches the one used by the other read paths.
				KeyValuePair[] Keys = torsaRixProf.GetKeys(profileInstance, true);
				DPValueProperty propertyWithHistory = null;
				if (!String.IsNullOrEmpty(propertyToStore)) {
					DPValueProperty valueProperty = dataPoint.ValueProperties[propertyToStore];
					if (valueProperty != null) {
						if (valueProperty is ReferenceValueProperty) {
							// Protection against faulty reference type DPVP.
							HashSet<DPValueProperty> tmpReferencesSet = new HashSet<DPValueProperty>();
							while (valueProperty is ReferenceValueProperty && (valueProperty as ReferenceValueProperty).ReferencedValueProperty != null) {
								tmpReferencesSet.Add(valueProperty);
								if (tmpReferencesSet.Contains((valueProperty as ReferenceValueProperty).ReferencedValueProperty)) {
									// There is reference loop!
									break;
								}
								else {
									valueProperty = (valueProperty as ReferenceValueProperty).ReferencedValueProperty;
								}
							}
						}
						propertyWithHistory = Activator.CreateInstance(valueProperty.GetType(), valueProperty.Name, valueProperty.Unit,
							null) as DPValueProperty; // `Name` and `Unit` are dummy but needed for ctor
					}
				}
				// Without a target property or keys, the method falls through to the
				// ArgumentException below.
				if (propertyWithHistory != null && Keys != null && Keys.Length > 0) {
					TorsaRixClient rcwdb = null;
					try {
						rcwdb = GetTorsaRixClient(profileInstance, null, rcwdb);

						List<KeyValuePair[]> keys = new List<KeyValuePair[]>();
						keys.Add(Keys);

						// Parses the state before the variable list is known; the offsets are read
						// when SetVariables builds the series.
						VariableData variableData = new VariableData(historyState, valueOffset);

						m_AsyncGetDataUnsupported = profileInstance.AsyncGetDataUnsupported;
						// Failure to list variables is swallowed, and the single-series fallback
						// below is used.
						try
						{
							// Lists every server variable that matches the requested keys; each
							// becomes a series.
							TorsaRixClient.GetVariablesResult allVars = await rcwdb.GetVariables(keys);
							variableData.SetVariables(allVars, valueOffset);
						}
						catch (Exception)
						{
							// Server version does not support GetVariables
						}
						// With no listed variables, one series for the requested keys is built at
						// valueOffset, its index being 0.
						if (variableData.m_Data.Count == 0)
						{
							variableData.m_Data.Add(new SeriesItem(keys[0], valueOffset, variableData.m_Data.Count));
						}

						m_AsyncGetDataUnsupported = profileInstance.AsyncGetDataUnsupported;
						// Must come before FillVariableData, which reads the pages that this call
						// loads.
						await variableData.LoadFirstData(rcwdb, utcFrom, utcTo, valueCount);
						// Values come in emitted order, switching series as HandleMissingData and
						// HandleSeriesEndData decide.
						List<ValueItem> dataPointHistory = await variableData.FillVariableData(rcwdb, utcFrom, utcTo, valueCount);

						// Only a HistoryValueProvider can force the type the values are read as.
						HistoryValueProvider valueProvider = torsaRixProf.ValueProvider as HistoryValueProvider;

						TypeCast historyConversionMethod = null;
						if (valueProvider?.ForcedReadValueType != null)
						{
							// When a read type is forced, each value item is cast to it before
							// being added in CreateHistory.
							historyConversionMethod = new SimpleTypeCast() { DestinationType = torsaRixProf.ValueProvider.ForcedReadValueType.Value };
						}

						// Values that cannot be added are logged one by one and skipped.
						CreateHistory(dataPoint, dataPointHistory, propertyWithHistory, historyConversionMethod);
						ValuePropertyHistory propertyHistEnv = propertyWithHistory.HistoryEnvironment;

						// Evaluated after the values are filled, so it reflects the final read
						// positions.
						bool hasAnySeriesData = variableData.HasAnySeriesData();

						if (propertyHistEnv != null) {
							propertyHistEnv.ProjectId = dataPoint.ParentProject.Id;
							propertyHistEnv.DpId = dataPoint.Id;
							// Always "Output" here, even when a different target property was
							// resolved above.
							propertyHistEnv.PropertyName = "Output";
							propertyHistEnv.Interval = TimeSpan.Zero;
							// The next call resumes at the active series's absolute position; for
							// example, page Offset 1000 plus ActualOffset 250 gives 1250.
							propertyHistEnv.NextValueOffset = (variableData.m_Data[variableData.ActiveVariableIndex].Offset + variableData.m_Data[variableData.ActiveVariableIndex].ActualOffset);
							// -1 tells the caller that all series are exhausted and no further
							// page exists.
							if (hasAnySeriesData)
							{
								propertyHistEnv.NextValueOffset = -1;
							}
							// The state string is only produced when several series are being
							// merged.
							if (variableData.m_Data.Count > 1)
							{
								propertyHistEnv.HistoryState = variableData.GetHistoryState();
							}
						}

						return propertyWithHistory; // return only if there was no exception; everything else will result into ArgumentException
					}
					catch (Exception exc) {
						ILogger logger = m_Logger;
						logger?.LogError("Exception on getting data from JalmeDor DB: {0}", exc.ToString());
					}
					finally {
						if (rcwdb != null) rcwdb.Close();
					}
				}
				// Reached after a logged inner failure or when no request could be made.
				throw new ArgumentException("Cannot retrieve the data");
			}
			catch (Exception exc) {
				// Covers failures outside the client block too, such as a missing profile
				// instance.
				ILogger logger = m_Logger;
				logger?.LogError("Exception on getting data from JalmeDor DB: {0}", exc.ToString());
				// Callers always see the same message, whatever the cause.
				throw new ArgumentException("Cannot retrieve the data");
			}
		}

		/// <summary>
		/// Adds each value item to the property's history by its value type, after the optional
		/// type cast. Failures are logged per item and the rest are still added.
		/// </summary>
		private void CreateHistory(DataPoint dp, List<ValueItem> valueItems, DPValueProperty propertyWithHistory, TypeCast explicitTypeCast)
		{
			// A null or empty list adds nothing.
			if (valueItems != null && valueItems.Count > 0) {
				foreach (ValueItem vi in valueItems) {
					try {
						if (explicitTypeCast != null) {
							// ModifyRecord changes the item in place, so HistoryValueType below
							// reflects the cast.
							explicitTypeCast.ModifyRecord(vi);
						}
						// The interval in seconds becomes a TimeSpan; for example 60 gives one
						// minute.
						switch (vi.HistoryValueType) {
							case HistoryValueType.Double:
								dp.Core.AddHistoryValue<double>(propertyWithHistory, new ValuePropertyHistoryItem(vi.DoubleValue, vi.UtcTimeStamp, vi.GoodThrough, TimeSpan.FromSeconds(vi.Interval)));
								break;

							case HistoryValueType.String:
								dp.Core.AddHistoryValue<string>(propertyWithHistory, new ValuePropertyHistoryItem(vi.StringValue, vi.UtcTimeStamp, vi.GoodThrough, TimeSpan.FromSeconds(vi.Interval)));
								break;

							case HistoryValueType.Boolean:
								// A null boolean is stored as false.
								dp.Core.AddHistoryValue<bool>(propertyWithHistory, new ValuePropertyHistoryItem(vi.BooleanValue ?? false, vi.UtcTimeStamp, vi.GoodThrough, TimeSpan.FromSeconds(vi.Interval)));
								break;

							case HistoryValueType.Int64:
								dp.Core.AddHistoryValue<long>(propertyWithHistory, new ValuePropertyHistoryItem(vi.Int64Value, vi.UtcTimeStamp, vi.GoodThrough, TimeSpan.FromSeconds(vi.Interval)));
								break;

							default:
								// Other value types go to the catch below and are logged, not
								// thrown to the caller.
								throw new NotImplementedException("History type not implemented: " + vi.HistoryValueType);
						}
					}
					catch (Exception exc) {
						ILogger logger = m_Logger;
						logger?.LogError("Exception when creating history for dp://{0}/{1}: {2}", dp.ParentProject.Id, dp.Id, exc.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Adds one double history item per interval and per requested aggregation type, in
		/// interval-major order. For example, 3 intervals and types {Min, Max} give up to 6 items:
		/// Min1, Max1, Min2, Max2 and so on.
		/// </summary>
		private void CreateHistoryWithoutDp(DPValueProperty propertyWithHistory, Interval[] data, TypeCast explicitTypeCast, AggregationRequestParameters aggregationParameters)
		{
			// A null property is the only input that throws; null or empty data adds nothing.
			if (propertyWithHistory == null) {
				throw new ArgumentException("CreateHistory: propertyWithHistory cannot be null.");
			}

			if (data != null && data.Length != 0) {
				for (int i = 0; i < data.Length; i++) {
					// The requested types come from the caller's parameters, not from the server
					// reply.
					for (int j = 0; j < aggregationParameters.Types.Length; j++) {
						TimePoint tp = GetTypeTimePointFromInterval(data[i], aggregationParameters.Types[j]);

						if (tp != null) {
							// A missing stamp becomes DateTime.MinValue and the interval is zero;
							// values whose type the property does not support are passed over.
							propertyWithHistory.AddHistoryValueIfTypeIsSupported<double>(new ValuePropertyHistoryItem(tp.Value, tp.Stamp ?? DateTime.MinValue, tp.Stamp ?? DateTime.MinValue, TimeSpan.FromSeconds(0)));
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks whether the first requested key set matches a returned key set. In id-only mode,
		/// every IsId pair of keys1[0] must appear in keys2 and other pairs are ignored. In full
		/// mode, keys1 must hold exactly one set of the same length as keys2 with every pair found
		/// in keys2. Null input gives false.
		/// </summary>
		internal static bool AreKeysEqual(List<KeyValuePair[]> keys1, KeyValuePair[] keys2, bool compareIdKeysOnly = false) // compare only ids
		{
			if (keys1 != null && keys2 != null) {
				// In id-only mode, extra pairs in keys2 do not matter.
				if (compareIdKeysOnly) {
					// Only keys1[0] is examined, even when keys1 holds several sets.
					foreach (KeyValuePair kvp in keys1[0])
					{
						// Non-id pairs are skipped in this mode.
						if (kvp.IsId) {
							bool found = false;
							foreach (KeyValuePair kvp2 in keys2) {
								if (kvp.Equals(kvp2)) {
									found = true;
									break;
								}
							}
							if (!found) {
								return false;
							}
						}
					}
					return true;
				}

				// Full comparison needs exactly one requested set; more sets always give false.
				if (keys1.Count == 1) {
					// Equal length plus every pair found gives a match, assuming no duplicate
					// pairs; for example {a,b} against {b,a} is true.
					if (keys1[0].Length == keys2.Length)
					{
						foreach (KeyValuePair kvp in keys1[0])
						{
							bool found = false;
							foreach (KeyValuePair kvp2 in keys2) {
								if (kvp2.Equals(kvp)) {
									found = true;
									break;
								}
							}
							if (!found) {
								return false;
							}
						}
						return true;
					}
				}

			}
			return false;
		}

		/// <summary>
		/// Runs a full key comparison after dropping every "_innerId_" pair from the returned keys.
		/// For example, requested {a,b} against returned {a,b,_innerId_} gives true.
		/// </summary>
		internal static bool MissingInnerId(List<KeyValuePair[]> keys1, KeyValuePair[] keys2) // compare everything but _innerId_
		{
			List<KeyValuePair> testKeys2 = new List<KeyValuePair>();

			// The key name is matched exactly, case included.
			foreach (KeyValuePair kvp in keys2)
			{
				if (kvp.Key != "_innerId_")
				{
					testKeys2.Add(kvp);
				}
			}

			// Uses full mode, so lengths must match once the inner id is removed.
			return AreKeysEqual(keys1, testKeys2.ToArray());
		}

		/// <summary>
		/// Picks the interval's time point for one aggregation type; types not listed here throw.
		/// </summary>
		private TimePoint GetTypeTimePointFromInterval(Interval interval, AggregationType_CopiedFromDb type)
		{
			switch (type) {
				case AggregationType_CopiedFromDb.First:
					return interval.First;
				case AggregationType_CopiedFromDb.Integral:
					return interval.Integral;
				case AggregationType_CopiedFromDb.Last:
					return interval.Last;
				case AggregationType_CopiedFromDb.Max:
					return interval.Max;
				case AggregationType_CopiedFromDb.Median:
					return interval.Median;
				case AggregationType_CopiedFromDb.Min:
					return interval.Min;
				case AggregationType_CopiedFromDb.WeightedAvg:
					return interval.WeightedAvg;
				default:
					throw new ArgumentException("Unknown aggregation type.");
			}
		}

		/// <summary>
		/// Finds the aggregated data whose primary keys match the given keys.
		/// </summary>
		/// <returns>Returns the matching intervals. If there are no matching data, <see langword="null"/>.</returns>
		private Interval[] FindPropertyHistoryInTransformedData(List<VariableAggregate> historyData, KeyValuePair[] keysToMatch)
		{
			// Returns the Data of the first record whose primary keys equal those of keysToMatch;
			// a null list gives null.
			if (historyData != null) {
				for (int i = 0; i < historyData.Count; i++) {
					// Only primary keys from both sides are compared, through the library's
					// KeyValuePair.Equals overload.
					if (KeyValuePair.Equals(KeyValuePair.GetPrimaryKeys(historyData[i].Keys)
						.ToArray(), KeyValuePair.GetPrimaryKeys(keysToMatch).ToArray(), true, true)) {
						return historyData[i].Data;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// https URLs use the "TorsaRixHttpsAccess" binding and any other scheme uses
		/// "TorsaRixAccess". An empty forceUrl falls back to the profile URL.
		/// </summary>
		private static TorsaRixClient GetTorsaRixClient(TorsaRixProfile profile, string forceUrl, TorsaRixClient rcwdb)
		{
			// Any failure, such as a null profile, an invalid URL or a missing password, becomes
			// an ArgumentException.
			try {
				// Every caller in this class passes null, so the profile's URL is always used.
				if (string.IsNullOrEmpty(forceUrl)) {
					forceUrl = profile.Url;
				}

				// Throws for a relative or malformed URL, which the catch then wraps.
				Uri rcUri = new Uri(forceUrl);

				// The scheme check is exact; other schemes such as http take the second binding.
				if (rcUri.Scheme == "https") {
					rcwdb = new TorsaRixClient(false, "TorsaRixHttpsAccess", rcUri);
				}
				else {
					rcwdb = new TorsaRixClient(false, "TorsaRixAccess", rcUri);
				}

				// Credentials come from the profile's user name and password text.
				rcwdb.Credentials = new Credentials(profile.UserName, profile.Password.Text);
			}
			catch (Exception exc) {
				throw new ArgumentException("TorsaRixV2: Exception when creating DB client: {0}", exc.ToString());
			}

			return rcwdb;
		}

		/// <summary>
		/// Performs an action using profile linked to a data point.
		/// </summary>
		/// <param name="action">Action to perform.</param>
		/// <remarks>Handles both http and https schemes and creates client instance for the action.</remarks>
		private async Task DoOperationWithTorsaRixProfile(DataPoint dataPoint,
			TorsaRixProfile profile, Func<TorsaRixClient, TorsaRixSettingsValue, Task> action)
		{
			// Does nothing and completes when the data point is null or has no TorsaRix settings
			// property, so callers get no error in that case.
			if (dataPoint != null) {
				TorsaRixSettingsValue? rcwdbSettings = null;
				TorsaRixSettingsValueProperty prop = dataPoint.ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;
				if (prop != null) {
					rcwdbSettings = prop.GetTypedValue<TorsaRixSettingsValue>();
				}
				// The settings value is passed to the action so it can read sampling intervals.
				if (rcwdbSettings != null) {
					TorsaRixClient rcwdb = null;
					try {
						// A new client is created for each operation and closed in the finally
						// block.
						rcwdb = GetTorsaRixClient(profile, null, rcwdb);
						// Exceptions from the action are logged with data-point and project ids
						// and rethrown to the caller.
						await action(rcwdb, rcwdbSettings.Value);
						return;
					}
					catch (Exception exc) {
						ILogger logger = m_Logger;
						logger?.LogError("Exception on JalmeDor DB v2 call: dp: {1}, project: {2}, exc: {0}", exc.ToString(), dataPoint.Id, dataPoint.ParentProject?.Id);
						// Rethrows the original exception after logging.
						throw;
					}
					finally {
						if (rcwdb != null) {
							rcwdb.Close();
						}
					}
				}
			}
		}

		/// <summary>
		/// Parses a set-history request from the stream and saves its items as database records for
		/// the data point's keys. Parse errors and a zero save count are thrown after the client
		/// has been closed.
		/// </summary>
		public async Task SetHistoryAsync(DataPoint dataPoint, Stream requestStream, string format)
		{
			// The profile instance and association are found by data point before the client is
			// opened.
			TorsaRixProfile profileInstance = m_TorsaRixEngines.FindProfileInstance(dataPoint);
			TorsaRixProfileAssociation profileAssociation = m_TorsaRixEngines.GetProfileAssociation(dataPoint);

#pragma warning disable 219 // Value is assigned inside lambda.
			// Set inside the lambda. A parse or save failure is thrown here.
			Exception setHistExc = null;
#pragma warning restore 219

			// The format argument is not used; the stream is always read as XML.
			await this.DoOperationWithTorsaRixProfile(dataPoint, profileInstance, async (rcwdb, rcwdbSettings) => {
				KeyValuePair[] getDataKeys = m_TorsaRixEngines.GetDbKeys(dataPoint, true);
				// The parse reports failure through setHistExc instead of throwing, so the save
				// step can be skipped.
				ParseSetRequestDataFromStream(dataPoint,
					profileAssociation,
					requestStream,
					out DPValueProperty destProperty,
					out SetHistoryRequest result,
					out setHistExc);

				// Records are prepared only when parsing succeeded.
				if (setHistExc == null) {
					List<ValueRecord> records = PrepareDbValueRecords(rcwdbSettings, getDataKeys, destProperty, result.History);
					// A return of 0 is treated as nothing saved and turned into an exception.
					if (await rcwdb.SaveDataAsync(records.ToArray()) == 0) {
						setHistExc = new ArgumentException(string.Format("Cannot save the data (records length: {0})", records.Count));
					}
				}
			});

			// Thrown outside the lambda, so the client is already closed when it propagates.
			if (setHistExc != null) {
				throw setHistExc;
			}
		}

		/// <summary>
		/// Deletes either the whole variable or only the values in [utcFrom, utcTo] for the data
		/// point's keys; deleteVariable chooses which.
		/// </summary>
		public async Task DeleteHistoryAsync(DataPoint dataPoint, bool deleteVariable, DateTime utcFrom, DateTime utcTo)
		{
			ILogger logger = m_Logger;
			// Logs every delete request before it is sent.
			logger?.LogInformation("Calling DeleteHistory on DP: {0} [{1}] from: {2} to: {3}", dataPoint.Name, dataPoint.Id, utcFrom, utcTo);

			TorsaRixProfile profileInstance = m_TorsaRixEngines.FindProfileInstance(dataPoint);
			// Errors from the client are logged and rethrown by DoOperationWithTorsaRixProfile.
			await this.DoOperationWithTorsaRixProfile(dataPoint, profileInstance, async (rcwdb, rcwdbSettings) =>
			{
				List<KeyValuePair[]> getDataKeys = new List<KeyValuePair[]>();
				getDataKeys.Add(m_TorsaRixEngines.GetDbKeys(dataPoint, true));
				// Deleting the variable ignores the time range.
				if (deleteVariable) {
					_ = await rcwdb.DeleteVariables(getDataKeys);
				}
				else {
					_ = await rcwdb.DeleteData(getDataKeys, utcFrom, utcTo);
				}
			});
		}

		/// <summary>
		/// Replaces the stored values in the request's From–To range with the items parsed from the
		/// stream.
		/// </summary>
		public async Task ReplaceHistoryAsync(DataPoint dataPoint, Stream requestStream)
		{
			TorsaRixProfile profileInstance = m_TorsaRixEngines.FindProfileInstance(dataPoint);
			TorsaRixProfileAssociation profileAssociation = m_TorsaRixEngines.GetProfileAssociation(dataPoint);

#pragma warning disable 219 // Value is assigned inside lambda.
			Exception setHistExc = null;
#pragma warning restore 219
			// Same deferred-exception pattern as SetHistoryAsync: failures are recorded in
			// setHistExc and thrown after the client closes.
			await this.DoOperationWithTorsaRixProfile(dataPoint, profileInstance, async (rcwdb, rcwdbSettings) => {
				KeyValuePair[] getDataKeys = m_TorsaRixEngines.GetDbKeys(dataPoint, true);
				// A parse failure sets setHistExc and leaves destProperty and result null, so the
				// replace is skipped.
				ParseReplaceRequestDataFromStream(dataPoint,
					profileAssociation,
					requestStream,
					out DPValueProperty destProperty,
					out ReplaceHistoryRequest result,
					out setHistExc);
				List<KeyValuePair[]> getDataKeysList = new List<KeyValuePair[]>();
				getDataKeysList.Add(m_TorsaRixEngines.GetDbKeys(dataPoint, true));
				// The replace runs only when parsing succeeded.
				if (setHistExc == null) {
					List<ValueRecord> records = PrepareDbValueRecords(rcwdbSettings, getDataKeys, destProperty, result.History);
					// The same key set is sent both as the replace selector and on each record.
					ReplaceDataResponse replDataResp = await rcwdb.ReplaceDataAsync(getDataKeysList, result.From, result.To, records.ToArray()); 
					// A result of 0 is treated as failure.
					if (replDataResp.ReplaceDataResult == 0) {
						setHistExc = new ArgumentException(string.Format("Cannot replace the data (records length: {0}, records saved: {1})", records.Count, replDataResp.ReplaceDataResult));
					}
				}
			});

			// Thrown after DoOperationWithTorsaRixProfile has closed the client.
			if (setHistExc != null) {
				throw setHistExc;
			}
		}

		/// <summary>
		/// Deserializes a setHistoryRequest root from the stream, using the target property's
		/// history value reader for the value nodes. Any failure is returned through exc as an
		/// ArgumentException, and the two other outputs are null.
		/// </summary>
		private static void ParseSetRequestDataFromStream(DataPoint dataPoint, TorsaRixProfileAssociation profileAssociation, Stream requestStream,
			out DPValueProperty destProperty, out SetHistoryRequest result, out Exception exc)
		{
			try {
				// Rewinds the stream first, so it must be seekable and is read from the start
				// whatever its position.
				requestStream.Position = 0;
				String propertyToStore = "Output";
				if (profileAssociation.ValueProvider is DpValuePropertyValueProvider) {
					propertyToStore = (profileAssociation.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore;
				}
				// Resolves the target the same way as the read paths; a missing property makes the
				// next call throw, which ends in the catch.
				destProperty = dataPoint.ValueProperties[propertyToStore];
				var reader = new RalrovoXmlSerializer(requestStream, null);
				reader.SerializationParameters.SetData("histValReader", destProperty.GetHistoryValueReaderPublic()); // Needed for serialization of the node "history/value" [complete dynamic data structure]
				result = reader.ReadRoot<SetHistoryRequest>("http://dev.scada-history.example/scada/history",
					"setHistoryRequest");
				// exc stays null only on success, and callers test it before using result.
				exc = null;
			}
			catch (Exception ex) {
				// Every out parameter is assigned on both paths, as the language requires.
				destProperty = null;
				result = null;
				exc = new ArgumentException("Exception parsing SetHistory request: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Same parsing as ParseSetRequestDataFromStream, but for a replaceHistoryRequest root,
		/// which also carries From and To.
		/// </summary>
		private static void ParseReplaceRequestDataFromStream(DataPoint dataPoint, TorsaRixProfileAssociation profileAssociation, Stream requestStream,
			out DPValueProperty destProperty, out ReplaceHistoryRequest result, out Exception exc) {
			try {
				// Rewinds so the whole request is read.
				requestStream.Position = 0;
				String propertyToStore = "Output";
				if (profileAssociation.ValueProvider is DpValuePropertyValueProvider) {
					propertyToStore = (profileAssociation.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore;
				}
				destProperty = dataPoint.ValueProperties[propertyToStore];
				var reader = new RalrovoXmlSerializer(requestStream, null);
				reader.SerializationParameters.SetData("histValReader", destProperty.GetHistoryValueReaderPublic()); // Needed for serialization of the node "history/value" [complete dynamic data structure]
				result = reader.ReadRoot<ReplaceHistoryRequest>("http://dev.scada-history.example/scada/history",
					"replaceHistoryRequest");
				exc = null;
			}
			catch (Exception ex) {
				destProperty = null;
				result = null;
				exc = new ArgumentException("Exception parsing ReplaceHistory request: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Turns each history item into a database record with the given keys and an interval in
		/// seconds. The default is 180. A non-zero item interval overrides it; otherwise sampling
		/// trigger conditions in the settings set it.
		/// </summary>
		private List<ValueRecord> PrepareDbValueRecords(TorsaRixSettingsValue? rcwdbSettings, KeyValuePair[] getDataKeys, DPValueProperty destProperty,
			List<ValuePropertyHistoryItem> historyItems)
		{
			// A null item list gives an empty list.
			List<ValueRecord> records = new List<ValueRecord>(1);
			if (historyItems != null) {
				foreach (ValuePropertyHistoryItem item in historyItems) {
					ValuePropertyHistoryItem thisItem = item; // to avoid modification of the closure
					ValueRecord vr = CreateDbValueRecord(thisItem, destProperty);
					// 180 seconds is used when neither the item nor any sampling trigger supplies
					// an interval.
					vr.Interval = 180;
					bool intervalFound = false;
					if (item.Interval != null) { // provided interval overrides the config
						if (item.Interval.Value.TotalSeconds != 0) {
							vr.Interval = item.Interval.Value.TotalSeconds;
							intervalFound = true;
						}
					}

					// The break exits only the conditions loop, so each association with a
					// sampling condition overwrites the value. With two associations sampling at
					// 60 s and 300 s the record gets 300.
					if (!intervalFound && rcwdbSettings.Value.Associations != null) {
						for (int i = 0; i < rcwdbSettings.Value.Associations.Length; i++) {
							if (rcwdbSettings.Value.Associations[i].Triggers != null) {
								if (rcwdbSettings.Value.Associations[i].Triggers.Conditions != null) {
									for (int j = 0; j < rcwdbSettings.Value.Associations[i].Triggers.Conditions.Length; j++) {
										// Only the first SamplingTriggerCondition of each
										// association is read.
										if (rcwdbSettings.Value.Associations[i].Triggers.Conditions[j] is SamplingTriggerCondition) {
											vr.Interval = (rcwdbSettings.Value.Associations[i].Triggers.Conditions[j] as SamplingTriggerCondition).Interval.TotalSeconds;
											// Leaves the conditions loop and moves on to the next
											// association.
											break;
										}
									}
								}
							}
						}
					}

					// Every record shares the same key array.
					vr.Keys = getDataKeys;

					records.Add(vr);
				}
			}

			return records;
		}

		/// <summary>
		/// Builds a record from the item's timestamp and value, trying boolean-capable,
		/// double-capable and string-capable properties in that order. Conversion errors are
		/// swallowed, and a missing record is reported by the exception below.
		/// </summary>
		private ValueRecord CreateDbValueRecord(ValuePropertyHistoryItem historyItem, DPValueProperty property)
		{
			ValueRecord record = null;
			try {
				// The first type check that succeeds decides the conversion.
				if (property.CanGetType(typeof(Boolean))) {
					record = new ValueRecord(historyItem.TimeStamp, (Double)historyItem.Value);
				}
				else if (property.CanGetType(typeof(Double))) {
					record = new ValueRecord(historyItem.TimeStamp, (Double)historyItem.Value);
				}
				else if (property.CanGetType(typeof(String))) {
					record = new ValueRecord(historyItem.TimeStamp, (String)historyItem.Value);
				}
			}
			catch (Exception) { }

			// Reached when no type matched or the cast threw; the message names the value's
			// runtime type.
			if (record == null) {
				// note: vsetky property by mali mat definovany Type
				throw new NotImplementedException("History type not implemented: " + historyItem.Value.GetType());
			}

			return record;
		}


		/// <summary>
		/// Determines whether all the data points have the appropriate history provider set.
		/// </summary>
		/// <remarks>Used by the new GetHitory and SetHistory DPMethods that bypass the DataSourceProvider, thus HasHistoryProviderSetFor could not be used</remarks>
		public bool HasHistorySetFor(List<DataPoint> dataPoints)
		{
			// A null list gives true, and null entries are skipped.
			bool result = true;
			if (dataPoints != null) {
				for (int i = 0; i < dataPoints.Count; i++) {
					// Stops at the first data point without the settings property.
					if (dataPoints[i] != null && dataPoints[i].ValueProperties["TorsaRix_V2"] == null) {
						result = false;
						break;
					}
				}
			}

			return result;
		}
	}
}
