/*
 * Connects SCADA data points to a time-series store reached through TorsaRixClient. It keeps one
 * engine per project through the start and stop callbacks. It also serves plain history reads,
 * reads at a reference time, aggregated reads, writes, deletes and replaces for data points that
 * carry a "TorsaRix_V1" settings property. Each history call turns those settings into a key set
 * and a target property, loads the project configuration for URL and credentials, opens a client
 * and queries. Returned records become history items on a freshly created property of the target's
 * type. The static m_AsyncGetDataUnsupported flag is copied from configuration before each fetch
 * and decides whether blocking or task-based client calls are used.
 */
using RALROVO.Core.Persistence.Xml;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.ServerAccess;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
    /// <summary>
    /// Emulates part of the TorsaRix infrastructure from SCADA core.
    /// </summary>
    internal class TorsaRixInfrastructure : IValuePropertyHistoryProvider
    {
        /// <summary>
        /// The storage ID for this infrastructure part.
        /// </summary>
        internal const String KernelStorageId = "TorsaRixInfrastructure";

        /// <summary>
        /// Gets the IO Server plugin system environment.
        /// </summary>
        private IServerEnvironment m_ServerEnvironment;

        /// <summary>
        /// Volatile engines for JalmeDor DB.
        /// </summary>
        private ProjectTorsaRixEngines m_TorsaRixEngines;

        /// <summary>
        /// Shared by every instance and by the nested VariableData, which reads it in
        /// SetDataEqualKeys. The plain, specific and transformed reads each overwrite it from the
        /// loaded configuration right before fetching. True selects the blocking GetData,
        /// GetParticularData and GetTransformedData calls with explicit paging; false selects the
        /// single task-based calls. Being static, all concurrent reads share the one value.
        /// </summary>
        private static bool m_AsyncGetDataUnsupported = false;

        /// <summary>
        /// Gets the TorsaRix infrastructure from the kernel volatile storage.
        /// </summary>
        /// <param name="serverEnvironment">The IO Server plugin server environment.</param>
        /// <returns>The TorsaRix infrastructure or null if it is not initialized.</returns>
        internal static TorsaRixInfrastructure GetTorsaRixInfrastructureFromKernelVolatileStorage(IServerEnvironment serverEnvironment)
        {
            // A null environment yields null rather than an exception, the same result as when
            // nothing is stored.
            if (serverEnvironment != null)
            {
                // The entry is keyed by the library GUID plus KernelStorageId. The as cast turns a
                // missing entry, or an object of another type, into null, so callers must check
                // the result before use.
                return serverEnvironment.VolatileStorage.GetFromVolatileStorage(PropertiesLibrary.m_LibraryGuid, TorsaRixInfrastructure.KernelStorageId) as TorsaRixInfrastructure;
            }

            return null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TorsaRixInfrastructure"/> class.
        /// </summary>
        /// <param name="serverEnvironment">The IO Server plugin server environment.</param>
        public TorsaRixInfrastructure(IServerEnvironment serverEnvironment)
        {
            // Kept for the history operations, which pass it to
            // ProjectTorsaRixConfiguration.LoadConfigurationAsync to read URL, credentials and the
            // sync flag.
            m_ServerEnvironment = serverEnvironment;
            // One engine collection per instance. Projects and settings properties are added to it
            // and removed from it through the lifecycle and registration methods below.
            m_TorsaRixEngines = new ProjectTorsaRixEngines();
        }

        /// <summary>
        /// Called by the plugin before project is started.
        /// </summary>
        /// <param name="startingParams">Starting parameters for a project.</param>
        /// <param name="runCommand">Running mode for the <see cref="Project"/>.</param>
        /// <exception cref="ArgumentException">If configuration is invalid.</exception>
        /// <summary>
        /// Called by the plugin when a project is loaded, reloaded or unloaded. This infrastructure
        /// reads the project's TorsaRix configuration at each start and history operation
        /// (<see cref="ProjectTorsaRixConfiguration.LoadConfigurationAsync"/>), so it keeps nothing to
        /// refresh here.
        /// </summary>
        internal void ProjectChange(ProjectChangeParams changeParams)
        {
        }

        /// <summary>
        /// Prepares the project's engine before start. Only for run commands with the Continue
        /// flag, it loads the configuration, checks that it belongs to the starting project and
        /// adds an engine for that project, which ProjectStarted later activates for the same
        /// project.
        /// </summary>
        internal void BeforeProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            // RunCommand is tested as a bit set. Any command without the Continue bit returns
            // here, so no engine is added for this start.
            if ((runCommand & RunCommand.Continue) != RunCommand.Continue)
            {
                return;
            }

            // .Result blocks this thread until the configuration has loaded, since this callback
            // is synchronous. A failure inside the load surfaces wrapped in an AggregateException.
            ProjectTorsaRixConfiguration torsaRixConfiguration = ProjectTorsaRixConfiguration.LoadConfigurationAsync(startingParams.Project, startingParams.ServerEnvironment).Result;

            // A configuration whose Project id differs from the starting project is rejected with
            // ArgumentException, which aborts the start before any engine is added.
            if (torsaRixConfiguration.Project.Id != startingParams.Project.Id)
            {
                throw new ArgumentException(String.Format("Bad project JalmeDor DB configuration for project {0}", startingParams.Project.Id));
            }

            // Prepare engine
            m_TorsaRixEngines.AddEngine_ThreadSafe(startingParams.Project, torsaRixConfiguration);
        }

        /// <summary>
        /// Called by the plugin after project is stopped.
        /// </summary>
        /// <param name="stoppingParams">Stopping parameters for a project.</param>
        internal void ProjectStopped(ProjectStoppingParams stoppingParams)
        {
            // Engines are removed only when the parent diagnostics report that a stop is in
            // progress; on any other stop notification the engine stays registered.
            if (stoppingParams.ParentDiag.IsStopping())
            {
                m_TorsaRixEngines.RemoveEngine_ThreadSafe(stoppingParams.Project);
            }
        }

        /// <summary>
        /// Registers the property.
        /// </summary>
        /// <param name="torsaRixSettingsValueProperty">The JalmeDor DB settings value property.</param>
        /// <param name="localRunServices">The local run services interface.</param>
        internal void RegisterProperty(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty, RALROVO.SCADA.Shared.Runtime.ILocalRunServices localRunServices)
        {
            // Adds the settings property to the engine collection; UnregisterProperty removes it
            // again, so the two calls pair on the same instance.
            m_TorsaRixEngines.AddProperty_ThreadSafe(torsaRixSettingsValueProperty);
        }

        /// <summary>
        /// Unregisters the property.
        /// </summary>
        /// <param name="torsaRixSettingsValueProperty">The JalmeDor DB settings value property.</param>
        /// <param name="localRunServices">The local run services interface.</param>
        internal void UnregisterProperty(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty, RALROVO.SCADA.Shared.Runtime.ILocalRunServices localRunServices)
        {
            m_TorsaRixEngines.RemoveProperty_ThreadSafe(torsaRixSettingsValueProperty);
        }

        /// <summary>
        /// Called by the plugin before project is stopped.
        /// </summary>
        /// <param name="stoppingParams">Stopping parameters for a project.</param>
        internal void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
        {
            // Only signals the engine to stop, under the same IsStopping condition as
            // ProjectStopped. The wait happens in WaitToStopAsync and removal in ProjectStopped.
            if (stoppingParams.ParentDiag.IsStopping())
            {
                // Stop the engine
                m_TorsaRixEngines.SetStopRequest(stoppingParams.Project);
            }
        }

        /// <summary>
        /// Completes when the engine collection reports that the stop for these parameters has
        /// finished; the stop request itself is set in BeforeProjectStopped.
        /// </summary>
        internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
        {
          await  m_TorsaRixEngines.WaitToStopAsync(stoppingParams);
        }

        /// <summary>
        /// Called by the plugin after project is started.
        /// </summary>
        /// <param name="startingParams">Starting parameters for a project.</param>
        /// <param name="runCommand">Run command for the engine.</param>
        internal void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            // Activates the engine that BeforeProjectStarted added for this project; the run
            // command is not consulted here.
            m_TorsaRixEngines.Activate(startingParams.Project);
        }

        /// <summary>
        /// Gets the history for the specific <see cref="ValuePropertyHistory"/> container (if any).
        /// </summary>
        /// <param name="forceUrl">The URL to fit in case the internal is null.</param>
        /// <param name="dataPoint"></param>
        /// <param name="utcFrom">The interval UTC from.</param>
        /// <param name="utcTo">The interval UTC to.</param>
        /// <param name="valueOffset">Offset of the value.</param>
        /// <param name="valueCount">Number of the values.</param>
        /// <returns>Retrieved property.</returns>
        public async Task<DPValueProperty> GetHistoryAsync(String forceUrl, DataPoint dataPoint, DateTime utcFrom,
          DateTime utcTo, int valueOffset, int valueCount)
        {
            // Delegates with a null history state, which VariableData treats as a non-merging
            // read: only the series at index 0 is filled and no switching between series happens.
            return await GetHistoryAsync(forceUrl, dataPoint, utcFrom, utcTo, valueOffset, valueCount, null);
        }

        /// <summary>
        /// Gets the history for the specific <see cref="ValuePropertyHistory"/> container (if any).
        /// </summary>
        /// <param name="forceUrl">The URL to fit in case the internal is null.</param>
        /// <param name="dataPoint"></param>
        /// <param name="utcFrom">The interval UTC from.</param>
        /// <param name="utcTo">The interval UTC to.</param>
        /// <param name="valueOffset">Offset of the value.</param>
        /// <param name="valueCount">Number of the values.</param>
        /// <param name="historyState">Internal use only</param>
        /// <returns>Retrieved property.</returns>
        public async Task<DPValueProperty> GetHistoryAsync(String forceUrl, DataPoint dataPoint, 
            DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, string historyState)
        {
            // Test whether we can do the operation
            if (dataPoint != null)
            {
                // The whole read hinges on the settings stored in the "TorsaRix_V1" property. Its
                // typed value supplies the key set, the target property name, the type cast, the
                // store name and the interval.
                TorsaRixSettingsValue? rcwdbSettings = null;

                // The as cast makes a missing property, or one of another type, yield null, which
                // leads to the BoolValueProperty return below instead of an error.
                TorsaRixSettingsValueProperty rcwdbProp = dataPoint.ValueProperties["TorsaRix_V1"] as TorsaRixSettingsValueProperty;

                if (rcwdbProp != null)
                {
                    rcwdbSettings = rcwdbProp.GetTypedValue<TorsaRixSettingsValue>();
                }

                // From here on every failure path ends at the ArgumentException after the outer
                // if. A missing target property, an empty key set, or any exception caught below
                // all fall through to it.
                if (rcwdbSettings != null)
                {
                    try
                    {
                        string propertyName;
                        // Returns the key set that identifies the stored variable. Through the out
                        // parameter it also gives the name of the data point property whose type
                        // the history should take. Every caller in this class passes the same two
                        // boolean flags.
                        KeyValuePair[] getDataKeys = rcwdbSettings.Value.ExtractKeysToGetData(out propertyName, false, true);
                        DPValueProperty propertyWithHistory = null;

                        //trysolve lookup prop
                        if (!String.IsNullOrEmpty(propertyName))
                        {
                            // Looks the target up among the data point's own value properties; an
                            // unknown name leaves propertyWithHistory null and the request fails.
                            DPValueProperty sourceProp = dataPoint.ValueProperties[propertyName];
                            if (sourceProp != null)
                            {
                                if (sourceProp is ReferenceValueProperty)
                                {
                                    // Follows reference properties to the property they point at,
                                    // so the history takes the type of the final target. The
                                    // visited set stops cycles. Example: A references B and B
                                    // references A. A is recorded and the walk moves to B; B is
                                    // recorded, its target A is already seen, so the walk stops on
                                    // B.
                                    var visited = new HashSet<DPValueProperty>();
                                    while (sourceProp is ReferenceValueProperty && ((sourceProp as ReferenceValueProperty).ReferencedValueProperty != null))
                                    {
                                        visited.Add(sourceProp);
                                        if (visited.Contains((sourceProp as ReferenceValueProperty).ReferencedValueProperty))
                                        {
                                            break;
                                        }
                                        sourceProp = (sourceProp as ReferenceValueProperty).ReferencedValueProperty;
                                    }
                                }
                                // Creates a new, empty property of the resolved type through its
                                // (name, unit, null) constructor; the history is added to this
                                // copy, not to the live property. A type without such a
                                // constructor makes CreateInstance throw, which the outer catch
                                // logs.
                                propertyWithHistory = Activator.CreateInstance(sourceProp.GetType(), sourceProp.Name, sourceProp.Unit, null) as DPValueProperty;
                            }
                        }

                        // Both a target property and a non-empty key set are required; otherwise
                        // no query is sent and the method ends in ArgumentException.
                        if (propertyWithHistory != null && getDataKeys != null && getDataKeys.Length > 0)
                        {
                            // Let us load the config from database and use it
                            ProjectTorsaRixConfiguration dbConfig = await ProjectTorsaRixConfiguration.LoadConfigurationAsync(dataPoint.ParentProject, m_ServerEnvironment);
                            // Declared outside the try so the finally can close whatever client
                            // was created, even when a later step throws.
                            TorsaRixClient rcwdb = null;

                            try
                            {
                                // Create client with data
                                if (String.IsNullOrEmpty(forceUrl))
                                {
                                    // A null or empty forceUrl falls back to the configured URL. A
                                    // caller-supplied URL replaces it, but the configured
                                    // credentials are still used.
                                    forceUrl = dbConfig.Url;
                                }

                                Uri address = new Uri(forceUrl);

                                // The scheme picks the client endpoint configuration: "https" uses
                                // the secure one and every other scheme, including "http", the
                                // plain one. Uri reports the scheme in lower case, so an
                                // upper-case URL still matches.
                                if (address.Scheme == "https")
                                {
                                    rcwdb = new TorsaRixClient(false, "TorsaRixHttpsAccess", address);
                                }
                                else
                                {
                                    rcwdb = new TorsaRixClient(false, "TorsaRixAccess", address);
                                }

                                rcwdb.Credentials = new Credentials(dbConfig.UserName, dbConfig.Password.Text);

                                // Prepare request data.
                                List<KeyValuePair[]> keysToQuery = new List<KeyValuePair[]>();
                                // The client's query methods take a list of key sets; this read
                                // always sends exactly one.
                                keysToQuery.Add(getDataKeys);
                                
                                // The history state decides the merge mode. Null gives a single
                                // non-merging read. An empty string starts a merged read, marked
                                // as a first request when the offset is 0. A non-empty state
                                // resumes one at the saved active series and offsets.
                                VariableData variableData = new VariableData(historyState, valueOffset);

                                // Function 'GetVariables' is not supported on certain kernels. In these cases we make no use of variables, just getData with equal Ids.
                                try
                                {
                                    // Asks which server variables match the key set, since one key
                                    // set can match several variables; SetVariables turns each
                                    // into a SeriesItem. Any exception here is swallowed and the
                                    // read continues with the single series added below.
                                    var allVars = await rcwdb.GetVariables(keysToQuery);
                                    variableData.SetVariables(allVars, valueOffset);

                                }
                                catch (Exception)
                                {
                                    // The history values are then queried with a single series only.
                                }

                                // When GetVariables failed or matched nothing, the requested keys
                                // become the only series, at index 0, starting at the requested
                                // offset.
                                if (variableData.m_Data.Count == 0)
                                {
                                    variableData.m_Data.Add(new SeriesItem(keysToQuery[0], valueOffset, variableData.m_Data.Count));
                                }

                                // Copied into the shared static flag before any data request,
                                // because SetDataEqualKeys reads it to choose between GetData and
                                // GetDataAsync.
                                m_AsyncGetDataUnsupported = dbConfig.AsyncGetDataUnsupported;

                                // Loads the first pages. On a first merged request every series is
                                // loaded and the one with the oldest first value becomes active;
                                // otherwise only the active series is loaded.
                                await variableData.LoadFirstData(rcwdb, utcFrom, utcTo, valueCount);

                                // Fill the history content of property.
                                var dataPointHistory = await variableData.FillVariableData(rcwdb, utcFrom, utcTo, valueCount);

                                // Writes the collected values into the new property through the
                                // data point's core, applying the settings' type cast to each
                                // value first.
                                CreateHistory(dataPoint, dataPointHistory, propertyWithHistory, rcwdbSettings.Value.ExplicitTypeCast);

                                // Set history state
                                var valHistoryEnv = propertyWithHistory.HistoryEnvironment;
                                // HasAnySeriesData returns true only when every checked series has
                                // no further page and no unread value in its loaded page, which is
                                // what this flag holds.
                                bool areSeriesExhausted = variableData.HasAnySeriesData();
                                if (valHistoryEnv != null)
                                {
                                    valHistoryEnv.ProjectId = dataPoint.ParentProject.Id;
                                    valHistoryEnv.DpId = dataPoint.Id;
                                    valHistoryEnv.PropertyName = rcwdbSettings.Value.NameOfPropertyToStore;
                                    valHistoryEnv.Interval = rcwdbSettings.Value.Interval;
                                    // The resume offset is the active series' page start plus how
                                    // far into that page reading got; for a page starting at 100
                                    // with 37 values consumed it is 137.
                                    valHistoryEnv.NextValueOffset = variableData.m_Data[variableData.ActiveVariableIndex].Offset + variableData.m_Data[variableData.ActiveVariableIndex].ActualOffset;

                                    if (areSeriesExhausted)
                                    {
                                        // -1 tells the caller there is nothing more to fetch, the
                                        // same marker the series use for "no further page".
                                        valHistoryEnv.NextValueOffset = -1;
                                    }
                                    if (variableData.m_Data.Count > 1)
                                    {
                                        // The state string is returned only when more than one
                                        // series exists; a single series is resumed from
                                        // NextValueOffset alone.
                                        valHistoryEnv.HistoryState = variableData.GetHistoryState();
                                    }
                                }

                                // Returned from inside the try, so the finally still closes the
                                // client before the caller gets the property.
                                return propertyWithHistory;
                            }
                            catch (Exception)
                            {
                                // ignored - method go on to exception!
                            }
                            finally
                            {
                                if (rcwdb != null)
                                {
                                    rcwdb.Close();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions outside the client block are logged here, such as a failed
                        // configuration load or a failed CreateInstance; the method then still
                        // throws ArgumentException.
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception on getting data from JalmeDor DB: {0}", ex.ToString());
                    }
                }
                else
                {
                    // A data point without TorsaRix settings gets an empty BoolValueProperty
                    // instead of an exception.
                    return new BoolValueProperty(dataPoint);
                }
            }

            throw new ArgumentException("Cannot retrieve the data");
        }

        /// <summary>
        /// Adds each fetched value to the data point's history for the given property. The type
        /// cast works on the ValueItem before the type switch reads it. An unknown HistoryValueType
        /// throws NotImplementedException and abandons the remaining values.
        /// </summary>
        private void CreateHistory(DataPoint dp, List<ValueItem> valueItems, DPValueProperty propertyWithHistory, TypeCast explicitTypeCast)
        {
            // A null or empty list adds nothing and does not throw.
            if (valueItems != null && valueItems.Count > 0)
            {
                foreach (ValueItem value in valueItems)
                {
                    // casting
                    if (explicitTypeCast != null)
                    {
                        // The cast changes the ValueItem object itself, which is the same object
                        // held in the list passed in.
                        explicitTypeCast.ModifyRecord(value);
                    }
                    switch (value.HistoryValueType)
                    {
                        case HistoryValueType.Double:
                            // Timestamp and GoodThrough pass through unchanged; the interval in
                            // seconds becomes a TimeSpan, so 60 becomes one minute.
                            dp.Core.AddHistoryValue<double>(propertyWithHistory, new ValuePropertyHistoryItem(value.DoubleValue, value.UtcTimeStamp, value.GoodThrough, TimeSpan.FromSeconds(value.Interval)));
                            break;
                        case HistoryValueType.String:
                            dp.Core.AddHistoryValue<string>(propertyWithHistory, new ValuePropertyHistoryItem(value.StringValue, value.UtcTimeStamp, value.GoodThrough, TimeSpan.FromSeconds(value.Interval)));
                            break;
                        case HistoryValueType.Boolean:
                            // A missing boolean is stored as false rather than skipped.
                            dp.Core.AddHistoryValue<bool>(propertyWithHistory, new ValuePropertyHistoryItem(value.BooleanValue ?? false, value.UtcTimeStamp, value.GoodThrough, TimeSpan.FromSeconds(value.Interval)));
                            break;
                        case HistoryValueType.Int64:
                            dp.Core.AddHistoryValue<long>(propertyWithHistory, new ValuePropertyHistoryItem(value.Int64Value, value.UtcTimeStamp, value.GoodThrough, TimeSpan.FromSeconds(value.Interval)));
                            break;
                        default:
                            throw new NotImplementedException("History type not implemented: " + value.HistoryValueType);
                    }
                }
            }
        }

        /// <summary>
        /// Same conversion as CreateHistory, but for reads that span several data points. Values go
        /// through AddHistoryValueIfTypeIsSupported on the standalone property instead of the data
        /// point core.
        /// </summary>
        private void CreateHistoryWithoutDp(DPValueProperty propertyWithHistory, List<ValueItem> valueItems, TypeCast explicitTypeCast)
        {
            if (valueItems != null && valueItems.Count > 0)
            {
                foreach (ValueItem value in valueItems)
                {
                    // casting
                    if (explicitTypeCast != null)
                    {
                        explicitTypeCast.ModifyRecord(value);
                    }
                    switch (value.HistoryValueType)
                    {
                        case HistoryValueType.Double:
                            propertyWithHistory.AddHistoryValueIfTypeIsSupported<double>(new ValuePropertyHistoryItem(value.DoubleValue, value.UtcTimeStamp, value.GoodThrough, TimeSpan.FromSeconds(value.Interval)));
                            break;
                        case HistoryValueType.String:
                            propertyWithHistory.AddHistoryValueIfTypeIsSupported<string>(new ValuePropertyHistoryItem(value.StringValue, value.UtcTimeStamp, value.GoodThrough, TimeSpan.FromSeconds(value.Interval)));
                            break;
                        case HistoryValueType.Boolean:
                            propertyWithHistory.AddHistoryValueIfTypeIsSupported<bool>(new ValuePropertyHistoryItem(value.BooleanValue ?? false, value.UtcTimeStamp, value.GoodThrough, TimeSpan.FromSeconds(value.Interval)));
                            break;
                        case HistoryValueType.Int64:
                            propertyWithHistory.AddHistoryValueIfTypeIsSupported<long>(new ValuePropertyHistoryItem(value.Int64Value, value.UtcTimeStamp, value.GoodThrough, TimeSpan.FromSeconds(value.Interval)));
                            break;
                        default:
                            throw new NotImplementedException("History type not implemented: " + value.HistoryValueType);
                    }
                }
            }
        }

        /// <summary>
        /// Class for retrieving data from one media type. 
        /// 
        /// Tis class fills whole property history from one media. It consider fact, that there multiple points along the way.
        /// </summary>
        class SeriesItem
        {
            /// <summary>
            /// The key set that identifies this series on the server; every page request for the
            /// series sends exactly these keys.
            /// </summary>
            public KeyValuePair[] Keys;
            /// <summary>
            /// Holds at most one page, always at index 0, replaced by SetData. It stays empty until
            /// the first matching load, which HandleMissingData and HandleSeriesEndData check
            /// before reading Data[0].
            /// </summary>
            public List<MultipleValueRecord> Data;
            /// <summary>
            /// Value offset of the loaded page's start within the series, combined with
            /// ActualOffset to compute resume positions.
            /// </summary>
            public int Offset;
            /// <summary>
            /// Index of the next unread value inside the loaded page; reset to 0 on each new page.
            /// </summary>
            public int ActualOffset;
            /// <summary>
            /// Value offset to request next from the server; -1 means the server reported no
            /// further page.
            /// </summary>
            public int NextValueOffset;
            /// <summary>
            /// Position of this series in VariableData.m_Data, fixed at creation.
            /// </summary>
            public int Index;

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
            /// Stores the first record of a fetched page and moves the offsets. Offset becomes the
            /// offset this page was requested with, and NextValueOffset the one the server
            /// returned. Example: a series at 0 requests a page and the server answers with next
            /// offset 100, giving Offset 0 and NextValueOffset 100. The next request is made at 100
            /// and sets Offset to 100. When the server returns -1, Offset instead advances by the
            /// number of values received.
            /// </summary>
            public void SetData(List<MultipleValueRecord> data, int nextValueOffset)
            {
                // Only data[0] is kept, since each request asks for one variable; the caller only
                // passes a non-empty list.
                if (Data.Count == 0)
                {
                    Data.Add(data[0]);
                }
                else
                {
                    Data[0] = data[0];
                }

                if (nextValueOffset != -1)
                {
                    Offset = NextValueOffset;
                }
                else
                {
                    Offset += data[0].Values.Count;
                }

                NextValueOffset = nextValueOffset;
                // A new page is read from its start.
                ActualOffset = 0;
            }
        }

        /// <summary>
        /// Merges one or more server series that share a key set into a single timeline.
        /// SetVariables, or the single fallback series, creates the SeriesItems and LoadFirstData
        /// loads their first pages. FillVariableData then walks the active series and, in merge
        /// mode, jumps to another series at gaps or when the active one runs out. GetHistoryState
        /// records where each series stopped so a later request can resume.
        /// </summary>
        class VariableData
        {
            /// <summary>
            /// True whenever a history state string was passed, even an empty one; only then do gap
            /// handling and series switching run.
            /// </summary>
            public bool MergeVariableData;
            public string HistoryState;
            /// <summary>
            /// The state split on '|': index 0 is the active series index, index 1 the
            /// ';'-separated per-series offsets.
            /// </summary>
            public string[] HistoryStateObj;
            /// <summary>
            /// Per-series resume offsets, read by SetVariables by series position; holds the raw
            /// '|' split until a non-empty state replaces it.
            /// </summary>
            public string[] HistoryStateObjOffsets;
            /// <summary>
            /// Set only for a merged read with an empty state at value offset 0; makes
            /// LoadFirstData load every series.
            /// </summary>
            public bool FirstRequest;
            /// <summary>
            /// The series currently being read; starts at 0 unless a state or LoadFirstData chooses
            /// another.
            /// </summary>
            public int ActiveVariableIndex;

            /// <summary>
            /// Series in the order SetVariables added them; each SeriesItem.Index equals its
            /// position in this list.
            /// </summary>
            internal List<SeriesItem> m_Data = new List<SeriesItem>();


            /// <summary>
            /// Example: state "1|40;25" gives ActiveVariableIndex 1 and offsets "40" and "25".
            /// State "" with offset 0 marks a first request, and null leaves merge mode off. A
            /// non-empty state without '|' throws IndexOutOfRangeException, and a non-numeric index
            /// throws FormatException.
            /// </summary>
            public VariableData(string historyState, int valueOffset)
            {
                MergeVariableData = historyState != null;
                HistoryState = historyState;

                if (MergeVariableData)
                {
                    HistoryStateObj = historyState.Split('|');
                    HistoryStateObjOffsets = historyState.Split('|');
                    if (historyState != "")
                    {
                        ActiveVariableIndex = Convert.ToInt32(HistoryStateObj[0]);
                        HistoryStateObjOffsets = HistoryStateObj[1].Split(';');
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
            /// Cycles to the next series, wrapping to 0 after the last; with three series 0 gives
            /// 1, 1 gives 2 and 2 gives 0.
            /// </summary>
            public int SwitchSeriesIndex(int index)
            {
                index = index + 1;

                if (index >= m_Data.Count)
                {
                    index = 0;
                }

                return index;
            }

            /// <summary>
            /// Sorts the variable data.
            /// </summary>
            /// <param name="allVars">The variable descriptors.</param>
            /// <param name="valueOffset">Offset of the value.</param>
            public void SetVariables(RALROVO.Db.ServerAccess.TorsaRixClient.GetVariablesResult allVars, int valueOffset)
            {
                // Collects the key sets that carry a "propname" key so they can be added after all
                // the others. The order decides series indexes and therefore which saved offset
                // each series gets.
                List<KeyValuePair[]> keysWithVariable = new List<KeyValuePair[]>();
                bool hasVar = false;

                // There are variables with key "PropName". They are added after the others.
                for (int i = 0; i < allVars.Result.Length; i++)
                {
                    hasVar = false;
                    VariableDescription v = allVars.Result[i];
                    for (int i2 = 0; i2 < v.Keys.Length; i2++)
                    {
                        // The key name is compared in lower case, so "PropName" and "PROPNAME"
                        // count the same.
                        if (v.Keys[i2].Key.ToLower() == "propname")
                        {
                            hasVar = true;
                            break;
                        }
                    }

                    // Property does not have variable
                    if (!hasVar)
                    {
                        int offset2 = 0;

                        // A resumed state gives each series the saved offset at its position: for
                        // "1|40;25" the first series created starts at 40 and the second at 25.
                        // Otherwise every series starts at the requested valueOffset.
                        if (MergeVariableData && HistoryState != "")
                        {
                            offset2 = Convert.ToInt32(HistoryStateObjOffsets[m_Data.Count]);
                        }
                        else
                        {
                            offset2 = valueOffset;
                        }

                        m_Data.Add(new SeriesItem(v.Keys, offset2, m_Data.Count));
                    }
                    else
                    {
                        keysWithVariable.Add(v.Keys);
                    }
                }

                // Variables with a property-name key come last, so in a resumed state their
                // offsets follow those of the other series.
                foreach (KeyValuePair[] varKeys in keysWithVariable)
                {
                    int offset2 = 0;
                    if (MergeVariableData && HistoryState != "")
                    {
                        offset2 = Convert.ToInt32(HistoryStateObjOffsets[m_Data.Count]);
                    }
                    else
                    {
                        offset2 = valueOffset;
                    }

                    m_Data.Add(new SeriesItem(varKeys, offset2, m_Data.Count));
                }
            }

            /// <summary>
            /// Fetches the next page for one series. The server is asked for one variable at a
            /// time, from variable offset 0 upward. It stops when a returned record carries exactly
            /// the series keys or those keys plus an "_innerId_" key, when nothing comes back, or
            /// when the server reports no further variable (-1). Only a matching record is stored
            /// through SetData; otherwise the series is left as it was.
            /// </summary>
            public async Task SetDataEqualKeys(TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount, 
                List<KeyValuePair[]> keys, SeriesItem series)
            {
                int nextVariableOffset = 0;

                List<MultipleValueRecord> result;
                int nextVariableOffsetLocal = 0;
                int nextValueOffset = 0;

                // If we do not recognize proper variable, iterate over all variables, until we find the data
                do
                {
                    // The shared static flag selects the blocking or the task-based client call;
                    // both yield the records, the next variable offset and the next value offset.
                    if (m_AsyncGetDataUnsupported)
                    {
                        // The value offset always comes from the series, so repeated calls for the
                        // same series walk its pages. The error text from the blocking call is not
                        // inspected.
                        result = new List<MultipleValueRecord>(rcwdb.GetData(keys, utcFrom, utcTo, nextVariableOffset++, 1, out nextVariableOffsetLocal, series.NextValueOffset, valueCount, out nextValueOffset, out string error));
                    }
                    else
                    {
                        var resultStruct = await rcwdb.GetDataAsync(keys, utcFrom, utcTo, nextVariableOffset++, 1, series.NextValueOffset, valueCount);
                        result = resultStruct.Data;
                        nextVariableOffsetLocal = resultStruct.NextVariableOffset;
                        nextValueOffset = resultStruct.NextValueOffset;
                    }
                } while (result.Count > 0 && !AreKeysEqual(keys, result[0].Keys) && !MissingInnerId(keys, result[0].Keys) && nextVariableOffsetLocal > -1);

                // The loop can also stop on an empty result or on the last variable, so the match
                // is checked again before storing.
                if (result.Count > 0 && (AreKeysEqual(keys, result[0].Keys) || MissingInnerId(keys, result[0].Keys)))
                {
                    series.SetData(result, nextValueOffset);
                }
            }

            /// <summary>
            /// On a first request every series gets its first page, and the one whose first value
            /// is oldest becomes active, so the merged timeline starts at the earliest data.
            /// oldestTS starts at utcTo, so a series whose first value is not before utcTo never
            /// wins; if none wins, index 0 stays active. Otherwise only the active series is
            /// loaded, at its saved offset.
            /// </summary>
            public async Task LoadFirstData(TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount)
            {
                if (FirstRequest)
                {
                    int index = 0;
                    DateTime oldestTS = utcTo;

                    foreach (SeriesItem series in m_Data)
                    {
                        List<KeyValuePair[]> keysToLoad = new List<KeyValuePair[]>();
                        keysToLoad.Add(series.Keys);

                        await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, keysToLoad, series);

                        // Example: first values at 10:05, 10:01 and 10:03 make series 1 active.
                        if (series.Data[0].Values.Count > 0 && series.Data[0].Values[0].UtcTimeStamp < oldestTS)
                        {
                            ActiveVariableIndex = index;
                            oldestTS = series.Data[0].Values[0].UtcTimeStamp;
                        }
                        index++;
                    }
                }
                else
                {
                    List<KeyValuePair[]> keysToLoad = new List<KeyValuePair[]>();
                    keysToLoad.Add(m_Data[ActiveVariableIndex].Keys);

                    await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, keysToLoad, m_Data[ActiveVariableIndex]);
                }
            }

            /// <summary>
            /// Detects a gap and looks for another series to fill it. A gap is a step from the
            /// previous value's GoodThrough to the next timestamp longer than four previous
            /// intervals. With a 60 s interval, GoodThrough 10:00:00 and next value 10:05:00, 300 s
            /// exceeds 240 s. The search visits series cyclically after the active one and stops at
            /// the first whose next value, after skipping values older than previousTs, is not
            /// later than the gap value. Returns true whenever a gap was seen.
            /// </summary>
            public async Task<bool> HandleMissingData(TimeSpan timeDifferenceInner, DateTime previousTs, ValueItem value, 
                double previousInterval, TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount)
            {
                bool dataFound = false;

                if (timeDifferenceInner.TotalSeconds > previousInterval * 4.0)
                {
                    int nextSeriesIndex = ActiveVariableIndex;
                    do
                    {
                        nextSeriesIndex = SwitchSeriesIndex(nextSeriesIndex);

                        // A series not yet loaded gets its first page here, at its own
                        // NextValueOffset.
                        if (m_Data[nextSeriesIndex].Data.Count == 0)
                        {
                            List<KeyValuePair[]> keysNext = new List<KeyValuePair[]>();
                            keysNext.Add(m_Data[nextSeriesIndex].Keys);
                            await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, keysNext, m_Data[nextSeriesIndex]);
                        }

                        if (m_Data[nextSeriesIndex].Data[0].Values.Count == 0)
                        {
                            // continue jumps to the while test, so an empty series is skipped but
                            // the walk still ends after one full cycle.
                            continue;
                        }

                        // Skips values stamped before previousTs, so the switch does not repeat
                        // time the previous value already covered.
                        while (m_Data[nextSeriesIndex].ActualOffset < m_Data[nextSeriesIndex].Data[0].Values.Count &&
                                m_Data[nextSeriesIndex].Data[0].Values[m_Data[nextSeriesIndex].ActualOffset].UtcTimeStamp < previousTs)
                        {
                            m_Data[nextSeriesIndex].ActualOffset++;
                            // Once the skip reaches valueCount and the server has more pages, the
                            // next page is fetched. SetData resets ActualOffset to 0, so the skip
                            // continues on the new page.
                            if (m_Data[nextSeriesIndex].ActualOffset >= valueCount && m_Data[nextSeriesIndex].NextValueOffset != -1)
                            {
                                List<KeyValuePair[]> keysNext = new List<KeyValuePair[]>();
                                keysNext.Add(m_Data[nextSeriesIndex].Keys);
                                await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, keysNext, m_Data[nextSeriesIndex]);
                            }
                        }

                        if (m_Data[nextSeriesIndex].ActualOffset < m_Data[nextSeriesIndex].Data[0].Values.Count &&
                            m_Data[nextSeriesIndex].Data[0].Values[m_Data[nextSeriesIndex].ActualOffset].UtcTimeStamp <= value.UtcTimeStamp)
                        {
                            break;
                        }
                    } while (nextSeriesIndex != ActiveVariableIndex);
                    // If no other series qualifies, the loop ends back on the active index and
                    // reading continues there.
                    ActiveVariableIndex = nextSeriesIndex;
                    dataFound = true;
                }

                return dataFound;
            }

            /// <summary>
            /// Switches series only when all of these hold: more than one series is merged, fewer
            /// than valueCount values were taken, and the active series' loaded page is used up. It
            /// moves to the next series with an unread value at or after previousTs, using the same
            /// skip and reload steps as HandleMissingData. The active series itself is not
            /// refetched here.
            /// </summary>
            public async Task HandleSeriesEndData(int globalValueCount, DateTime previousTs, 
                TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount)
            {
                if (m_Data.Count > 1 && globalValueCount < valueCount &&
                    m_Data[ActiveVariableIndex].Data[0].Values.Count <= m_Data[ActiveVariableIndex].ActualOffset)
                {
                    int nextSeriesIndex = ActiveVariableIndex;
                    do
                    {
                        nextSeriesIndex = SwitchSeriesIndex(nextSeriesIndex);

                        if (m_Data[nextSeriesIndex].Data.Count == 0)
                        {
                            List<KeyValuePair[]> keysNext = new List<KeyValuePair[]>();
                            keysNext.Add(m_Data[nextSeriesIndex].Keys);
                            await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, keysNext, m_Data[nextSeriesIndex]);
                        }

                        if (m_Data[nextSeriesIndex].Data[0].Values.Count == 0)
                        {
                            continue;
                        }

                        while (m_Data[nextSeriesIndex].ActualOffset < m_Data[nextSeriesIndex].Data[0].Values.Count &&
                                m_Data[nextSeriesIndex].Data[0].Values[m_Data[nextSeriesIndex].ActualOffset].UtcTimeStamp < previousTs)
                        {
                            m_Data[nextSeriesIndex].ActualOffset++;
                            if (m_Data[nextSeriesIndex].ActualOffset >= valueCount && m_Data[nextSeriesIndex].NextValueOffset != -1)
                            {
                                List<KeyValuePair[]> keysNext = new List<KeyValuePair[]>();
                                keysNext.Add(m_Data[nextSeriesIndex].Keys);
                                await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, keysNext, m_Data[nextSeriesIndex]);
                            }
                        }

                        if (m_Data[nextSeriesIndex].ActualOffset < m_Data[nextSeriesIndex].Data[0].Values.Count)
                        {
                            break;
                        }
                    } while (nextSeriesIndex != ActiveVariableIndex);
                    ActiveVariableIndex = nextSeriesIndex;
                }
            }

            /// <summary>
            /// Returns true only when reading is finished. In merge mode every series must have no
            /// further page (NextValueOffset -1) and no unread value in its loaded page; otherwise
            /// only series 0 is checked.
            /// </summary>
            public bool HasAnySeriesData()
            {
                bool areSeriesExhausted = true;

                if (MergeVariableData)
                {
                    foreach (SeriesItem series in m_Data)
                    {
                        // Any one series with a further page or an unread value makes the result
                        // false.
                        if (series.NextValueOffset != -1 || series.Data[0].Values.Count > m_Data[series.Index].ActualOffset)
                        {
                            areSeriesExhausted = false;
                        }
                    }
                }
                else
                {
                    if (m_Data[0].NextValueOffset != -1 || m_Data[0].Data[0].Values.Count > m_Data[0].ActualOffset)
                    {
                        areSeriesExhausted = false;
                    }
                }
                return areSeriesExhausted;
            }

            /// <summary>
            /// Builds the resume string that the constructor reads back: the active index, '|', and
            /// each series' page offset plus read position joined by ';'. With series at 40+5 and
            /// 25+0 and series 0 active, it returns "0|45;25".
            /// </summary>
            public string GetHistoryState()
            {
                string offsets = "";
                foreach(SeriesItem series in m_Data)
                {
                    if (offsets != "")
                    {
                        offsets += ";";
                    }
                    offsets += (series.Offset + m_Data[series.Index].ActualOffset).ToString();
                }
                return ActiveVariableIndex.ToString() + "|" + offsets;
            }
        
            /// <summary>
            /// Fills at most <paramref name="valueCount"/> of data points.
            /// </summary>
            /// <param name="rcwdb">The TorsaRix client.</param>
            /// <param name="utcFrom">Utc interval from.</param>
            /// <param name="utcTo">Utc interval to.</param>
            /// <param name="valueCount">Number of history values.</param>
            /// <returns>List of individual historical items of given data point.</returns>
            public async Task<List<ValueItem>> FillVariableData(TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo,
              int valueCount)
            {
                // Values are taken from the active series one at a time. In merge mode, gaps and
                // used-up pages may switch the active series between values, so the list
                // interleaves series in reading order.
                List<ValueItem> dataPointHistory = new List<ValueItem>();

                // previousTs starts at DateTime's default; it is only compared once at least one
                // value has been taken.
                DateTime previousTs = new DateTime();
                double previousInterval = 0;

                int globalValueCount = 0;

                // Fill history data continuously.
                do
                {
                    // No values in the given variable
                    if (m_Data[ActiveVariableIndex].Data[0].Values.Count == 0)
                    {
                        // An empty active page ends the read with an empty list; other series are
                        // not consulted.
                        return new List<ValueItem>();
                    }

                    ValueItem value = m_Data[ActiveVariableIndex].Data[0].Values[m_Data[ActiveVariableIndex].ActualOffset];

                    // Gap checks need a previous value, so the first value of each call is taken
                    // as is.
                    if (MergeVariableData && m_Data.Count > 1 && globalValueCount > 0)
                    {
                        TimeSpan timeDifferenceInner = value.UtcTimeStamp - previousTs;

                        // Handle missing data
                        bool missingData = await HandleMissingData(timeDifferenceInner, previousTs, value, previousInterval, rcwdb, utcFrom, utcTo, valueCount);

                        if (missingData)
                        {
                            // After a gap check the value is re-read from the now active series,
                            // replacing the one found after the gap.
                            value = m_Data[ActiveVariableIndex].Data[0].Values[m_Data[ActiveVariableIndex].ActualOffset];
                        }
                    }

                    dataPointHistory.Add(value);

                    // GoodThrough, not the timestamp, is kept as the reference, so a gap is
                    // measured from the end of the previous value's validity.
                    previousTs = value.GoodThrough;
                    previousInterval = value.Interval;

                    m_Data[ActiveVariableIndex].ActualOffset++;
                    globalValueCount++;

                    // Once the current variable is exhausted, switch to another one
                    if (MergeVariableData)
                    {
                        // Runs after every value, so a used-up page hands over to another series
                        // before the loop test below looks at it.
                        await HandleSeriesEndData(globalValueCount, previousTs, rcwdb, utcFrom, utcTo, valueCount);
                    }

                } while (m_Data[ActiveVariableIndex].Data[0].Values.Count > m_Data[ActiveVariableIndex].ActualOffset &&
                    globalValueCount < valueCount); // Cannot read more

                return dataPointHistory;
            }

        }
        /// <summary>
        /// Gets the history for the specific <see cref="ValuePropertyHistory"/> container (if 
        /// any). This method can take multiple <see cref="DataPoint"/>s and retrieves multiple
        /// properties.
        /// </summary>
        /// <param name="forceUrl">The URL to fit in case the internal is null.</param>
        /// <param name="dataPoints">List of data points.</param>
        /// <param name="refTime">The ref time.</param>
        /// <param name="dataSpecification">The data specification.</param>
        /// <param name="valueOffset">Offset of the value.</param>
        /// <param name="valueCount">Number of the values.</param>
        /// <returns>Collection of requested properties.</returns>
        public async Task<DPValuePropertyCollection> GetHistorySpecificAsync(String forceUrl, List<DataPoint> dataPoints,
          DateTime refTime, int dataSpecification, int valueOffset, int valueCount)
        {
            return await GetHistorySpecificAsync(forceUrl, dataPoints, refTime, dataSpecification, valueOffset, valueCount, null);
        }

        /// <summary>
        /// Gets the history for the specific <see cref="ValuePropertyHistory"/> container (if 
        /// any). This method can take multiple <see cref="DataPoint"/>s and retrieves multiple
        /// properties.
        /// </summary>
        /// <param name="forceUrl">The URL to fit in case the internal is null.</param>
        /// <param name="dataPoints">List of data points.</param>
        /// <param name="refTime">The ref time.</param>
        /// <param name="dataSpecification">The data specification.</param>
        /// <param name="valueOffset">Offset of the value.</param>
        /// <param name="valueCount">Number of the values.</param>
        /// <param name="historyState">Internal use only</param>
        /// <returns>Collection of requested properties.</returns>
        public async Task<DPValuePropertyCollection> GetHistorySpecificAsync(String forceUrl, List<DataPoint> dataPoints,
          DateTime refTime, int dataSpecification, int valueOffset, int valueCount,  string historyState)
        {
            // Gathers every data point's key set and a fresh target property first. It then sends
            // all key sets in one query and matches the returned records back by their id keys. A
            // null list ends in ArgumentException.
            if (dataPoints != null)
            {
                Project loadConfigProject = null;

                List<KeyValuePair[]> keysToQuery = new List<KeyValuePair[]>();
                List<System.Tuple<DPValueProperty, KeyValuePair[], TypeCast>> propertyResultsList = new List<System.Tuple<DPValueProperty, KeyValuePair[], TypeCast>>();

                foreach (var dp in dataPoints)
                {
                    // Configuration, URL and credentials come from the first data point with a
                    // parent project; all points are queried over that one connection.
                    if (loadConfigProject == null && dp.ParentProject != null)
                    {
                        loadConfigProject = dp.ParentProject;
                    }

                    TorsaRixSettingsValue? dbSettings = null;

                    TorsaRixSettingsValueProperty rcwDbProp = dp.ValueProperties["TorsaRix_V1"] as TorsaRixSettingsValueProperty;
                    if (rcwDbProp != null)
                    {
                        dbSettings = rcwDbProp.GetTypedValue<TorsaRixSettingsValue>();
                    }

                    // Points without settings are skipped silently. A point whose settings fail to
                    // resolve is logged and skipped, so one bad point does not stop the others.
                    if (dbSettings != null)
                    {
                        try
                        {
                            TorsaRixSettingsValue dbProp = dbSettings.Value;
                            string propertyName;
                            KeyValuePair[] getDataKeys = dbProp.ExtractKeysToGetData(out propertyName, false, true);

                            DPValueProperty propertyWithHistory = null;
                            //trysolve lookup prop
                            if (!String.IsNullOrEmpty(propertyName))
                            {
                                DPValueProperty sourceProp = dp.ValueProperties[propertyName];
                                if (sourceProp != null)
                                {
                                    if (sourceProp is ReferenceValueProperty)
                                    {
                                        var visited = new HashSet<DPValueProperty>();
                                        while (sourceProp is ReferenceValueProperty && ((sourceProp as ReferenceValueProperty).ReferencedValueProperty != null))
                                        {
                                            visited.Add(sourceProp);
                                            if (visited.Contains((sourceProp as ReferenceValueProperty).ReferencedValueProperty))
                                            {
                                                break;
                                            }
                                            sourceProp = (sourceProp as ReferenceValueProperty).ReferencedValueProperty;
                                        }
                                    }

                                    // Same reference walk and fresh property as in
                                    // GetHistoryAsync; here an exception from CreateInstance is
                                    // logged for that data point alone and the point is dropped.
                                    propertyWithHistory = Activator.CreateInstance(sourceProp.GetType(), sourceProp.Name, sourceProp.Unit, null) as DPValueProperty;

                                    if(propertyWithHistory!= null && getDataKeys != null && getDataKeys.Length > 0)
                                    {
                                        keysToQuery.Add(getDataKeys);

                                        // The copy gets the resolved source's parent data point,
                                        // which the result loop uses for DpId and ProjectId.
                                        propertyWithHistory.ParentDataPoint = sourceProp.ParentDataPoint;

                                        // Each tuple keeps the property, its key set for matching
                                        // and its type cast.
                                        propertyResultsList.Add(Tuple.Create(propertyWithHistory, getDataKeys, dbSettings.Value.ExplicitTypeCast));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception on getting JalmeDor DB properties from data points: {0}", ex.ToString());
                        }
                    }
                }

                // With no usable key set nothing is queried and the method ends in
                // ArgumentException.
                if (keysToQuery.Count > 0)
                {
                    ProjectTorsaRixConfiguration dbConfig = await ProjectTorsaRixConfiguration.LoadConfigurationAsync(loadConfigProject, m_ServerEnvironment);

                    // Due Close() is not asynchronous
                    TorsaRixClient rcwdb = null;

                    try
                    {
                        if (String.IsNullOrEmpty(forceUrl))
                        {
                            forceUrl = dbConfig.Url;
                        }


                        Uri address = new Uri(forceUrl);

                        if (address.Scheme == "https")
                        {
                            rcwdb = new TorsaRixClient(false, "TorsaRixHttpsAccess", address);
                        }
                        else
                        {
                            rcwdb = new TorsaRixClient(false, "TorsaRixAccess", address);
                        }

                        rcwdb.Credentials = new Credentials(dbConfig.UserName, dbConfig.Password.Text);

                        // Copied into the shared static flag; here it decides between paged
                        // blocking calls and one task-based call.
                        m_AsyncGetDataUnsupported = dbConfig.AsyncGetDataUnsupported;

                        int nextVariableOffset = 0;

                        List<MultipleValueRecord[]> resultList = new List<MultipleValueRecord[]>();
                        if (m_AsyncGetDataUnsupported)
                        {
                            // Pages through the variables 500 at a time; each call returns the
                            // offset of the next page and a negative value ends the loop. A null
                            // page is skipped, but the loop still advances by the returned offset.
                            while (nextVariableOffset >= 0)
                            {
                                // dataSpecification is cast to ParticularDataSpecification without
                                // validation, so any integer passes; refTime is the reference
                                // point for that specification.
                                MultipleValueRecord[] result = rcwdb.GetParticularData(keysToQuery, refTime, (ParticularDataSpecification)dataSpecification,
                                  nextVariableOffset, 500, out nextVariableOffset, out string error);
                                if (result != null)
                                {
                                    resultList.Add(result);
                                }
                            }
                        }
                        else
                        {
                            // The task-based variant takes all key sets in one call and returns
                            // one array, added as a single page.
                            var resultAsync = await rcwdb.GetParticularDataAsync(keysToQuery.ToArray(), refTime, (ParticularDataSpecification)dataSpecification);
                            if (resultAsync != null)
                            {
                                resultList.Add(resultAsync);
                            }
                        }

                        DPValuePropertyCollection retCollection = new DPValuePropertyCollection();

                        for (int j = 0; j < resultList.Count; j++)
                        {
                            for (int i = 0; i < resultList[j].Length; i++)
                            {
                                MultipleValueRecord result = resultList[j][i];
                                // Records are matched on id keys only, through AreKeyKeysEqual,
                                // and the first matching tuple wins; records that match nothing
                                // are dropped.
                                var match = FindPropertyHistory(propertyResultsList, result.Keys);

                                if(match != null)
                                {
                                    // Values go straight onto the standalone property. If two
                                    // records match the same tuple, its history receives both and
                                    // the property is added to the collection twice.
                                    CreateHistoryWithoutDp(match.Item1, result.Values, match.Item3);

                                    if(match.Item1.HistoryEnvironment != null)
                                    {
                                        // Uses the parent data point set on the copy during
                                        // collection.
                                        match.Item1.HistoryEnvironment.DpId = match.Item1.ParentDataPoint.Id;
                                        match.Item1.HistoryEnvironment.ProjectId = match.Item1.ParentDataPoint.ParentProject.Id;
                                    }

                                    retCollection.PropertyList.Add(match.Item1);
                                }
                            }
                        }

                        // Returned from inside the try, so the client is closed first. On an
                        // exception the error is logged, the client closed, and the method ends in
                        // ArgumentException.
                        return retCollection;
                    }
                    catch (Exception ex)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception on getting data from JalmeDor DB: {0}", ex.ToString());
                    }
                    finally
                    {
                        if (rcwdb != null)
                        {
                            rcwdb.Close();
                        }
                    }
                }
            }

            throw new ArgumentException("Cannot retrieve the data");
        }

        /// <summary>
        /// Gets the transformed history for data points (if any).
        /// </summary>
        /// <param name="forceUrl">The URL to fit in case the internal is null.</param>
        /// <param name="dataPoints">The list of data points.</param>
        /// <param name="aggregationRequest">The request for the transformation (see <see cref="AggregationRequestParameters"/>).</param>
        /// <param name="valueOffset">Offset of the value.</param>
        /// <param name="valueCount">Number of the values.</param>
        /// <returns>Collection of requested properties.</returns>
        public async Task<DPValuePropertyCollection> GetHistoryTransformedAsync(String forceUrl, List<DataPoint> dataPoints,
          AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount)
        {
            return await GetHistoryTransformedAsync(forceUrl, dataPoints, aggregationRequest, valueOffset, valueCount, null);
        }

        /// <summary>
        /// Gets the transformed history for data points (if any).
        /// </summary>
        /// <param name="forceUrl">The URL to fit in case the internal is null.</param>
        /// <param name="dataPoints">The list of data points.</param>
        /// <param name="aggregationRequest">The request for the transformation (see <see cref="AggregationRequestParameters"/>).</param>
        /// <param name="valueOffset">Offset of the value.</param>
        /// <param name="valueCount">Number of the values.</param>
        /// <param name="historyState">Internal use only</param>
        /// <returns>Collection of requested properties.</returns>
        public async Task<DPValuePropertyCollection> GetHistoryTransformedAsync(String forceUrl, List<DataPoint> dataPoints,
          AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount, string historyState)
        {
            // Unlike the specific read, each data point gets its own configuration load, client
            // and aggregation query. Failures are logged per point, so the collection holds
            // whatever points succeeded and may be empty. Only a null list throws.
            if (dataPoints != null)
            {
                DPValuePropertyCollection retCollection = new DPValuePropertyCollection();

                Project loadConfigProject = null;

                // Tuples accumulate across all data points, so matching for a later point also
                // searches the properties created for earlier ones.
                List<System.Tuple<DPValueProperty, KeyValuePair[], TypeCast>> propertyResultsList = new List<System.Tuple<DPValueProperty, KeyValuePair[], TypeCast>>();

                foreach (var dp in dataPoints)
                {
                    // A fresh key list per point keeps each query to that point's own key set.
                    List<KeyValuePair[]> keysToQuery = new List<KeyValuePair[]>();

                    if (loadConfigProject == null && dp.ParentProject != null)
                    {
                        loadConfigProject = dp.ParentProject;
                    }

                    TorsaRixSettingsValue? dbSettings = null;

                    TorsaRixSettingsValueProperty rcwDbProp = dp.ValueProperties["TorsaRix_V1"] as TorsaRixSettingsValueProperty;
                    if (rcwDbProp != null)
                    {
                        dbSettings = rcwDbProp.GetTypedValue<TorsaRixSettingsValue>();
                    }

                    if (dbSettings != null)
                    {
                        try
                        {
                            TorsaRixSettingsValue dbProp = dbSettings.Value;
                            string propertyName;
                            KeyValuePair[] getDataKeys = dbProp.ExtractKeysToGetData(out propertyName, false, true);

                            DPValueProperty propertyWithHistory = null;
                            //trysolve lookup prop
                            if (!String.IsNullOrEmpty(propertyName))
                            {
                                DPValueProperty sourceProp = dp.ValueProperties[propertyName];
                                if (sourceProp != null)
                                {
                                    if (sourceProp is ReferenceValueProperty)
                                    {
                                        var visited = new HashSet<DPValueProperty>();
                                        while (sourceProp is ReferenceValueProperty && ((sourceProp as ReferenceValueProperty).ReferencedValueProperty != null))
                                        {
                                            visited.Add(sourceProp);
                                            if (visited.Contains((sourceProp as ReferenceValueProperty).ReferencedValueProperty))
                                            {
                                                break;
                                            }
                                            sourceProp = (sourceProp as ReferenceValueProperty).ReferencedValueProperty;
                                        }
                                    }

                                    propertyWithHistory = Activator.CreateInstance(sourceProp.GetType(), sourceProp.Name, sourceProp.Unit, null) as DPValueProperty;

                                    if (propertyWithHistory != null && getDataKeys != null && getDataKeys.Length > 0)
                                    {
                                        keysToQuery.Add(getDataKeys);

                                        propertyWithHistory.ParentDataPoint = sourceProp.ParentDataPoint;

                                        propertyResultsList.Add(Tuple.Create(propertyWithHistory, getDataKeys, dbSettings.Value.ExplicitTypeCast));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception on getting JalmeDor DB properties from data points: {0}", ex.ToString());
                        }
                    }

                    if (keysToQuery.Count > 0)
                    {
                        // The configuration comes from the first parent project seen so far, not
                        // necessarily this point's own.
                        ProjectTorsaRixConfiguration dbConfig = await ProjectTorsaRixConfiguration.LoadConfigurationAsync(loadConfigProject, m_ServerEnvironment);

                        // Due Close() is not asynchronous
                        TorsaRixClient rcwdb = null;

                        try
                        {
                            // forceUrl is the method parameter, so once the first point fills it
                            // from configuration, later points reuse that URL.
                            if (String.IsNullOrEmpty(forceUrl))
                            {
                                forceUrl = dbConfig.Url;
                            }


                            Uri address = new Uri(forceUrl);

                            if (address.Scheme == "https")
                            {
                                rcwdb = new TorsaRixClient(false, "TorsaRixHttpsAccess", address);
                            }
                            else
                            {
                                rcwdb = new TorsaRixClient(false, "TorsaRixAccess", address);
                            }

                            rcwdb.Credentials = new Credentials(dbConfig.UserName, dbConfig.Password.Text);

                            m_AsyncGetDataUnsupported = dbConfig.AsyncGetDataUnsupported;

                            // Page sizes for the blocking call: up to 500 aggregations and 500
                            // variables per request.
                            int aggregationCount = 500;
                            int variableCount = 500;

                            int nextAggregationOffset = 0;
                            int nextVariableOffset = 0;

                            List<VariableAggregate> resultList = new List<VariableAggregate>();
 
                            // From and To are relabelled as UTC with SpecifyKind, which changes
                            // only the Kind and not the clock time. The interpolation and
                            // aggregation types are converted by numeric enum cast.
                            AggregationRequest request = new AggregationRequest()
                            {
                                From = DateTime.SpecifyKind(aggregationRequest.From, DateTimeKind.Utc),
                                To = DateTime.SpecifyKind(aggregationRequest.To, DateTimeKind.Utc),
                                Interpolation = (InterpolationType)aggregationRequest.Interpolation,
                                IsoPattern = aggregationRequest.IsoPattern,
                                MaxNeighborDistance = aggregationRequest.MaxNeighborDistance,
                                TimeZone = aggregationRequest.TimeZone,
                                Types = Array.ConvertAll(aggregationRequest.Types, v => (AggregationType) v),
                                DefaultValue = aggregationRequest.DefaultValue
                            };
                            if (m_AsyncGetDataUnsupported)
                            {
                                // Keeps paging while both returned offsets are non-negative; the
                                // first negative offset ends it.
                                while (nextAggregationOffset >= 0 && nextVariableOffset >= 0)
                                {
                                    resultList.AddRange(rcwdb.GetTransformedData(request, keysToQuery, nextAggregationOffset, aggregationCount, out nextAggregationOffset, nextVariableOffset, variableCount, out nextVariableOffset, out string error));
                                }
                            }
                            else
                            {
                                var aggregationResult = await rcwdb.GetTransformedDataAsync(request, keysToQuery);

                                if (aggregationResult.Data != null)
                                {
                                    resultList.AddRange(aggregationResult.Data);
                                }
                            }
                        
                            for(int i = 0; i < resultList.Count; i++)
                            {
                                VariableAggregate aggregate = resultList[i];
                                Interval[] result = resultList[i].Data;

                                TypeCast explicitTypeCast;
                                // Matches on the primary keys of both key sets and returns the
                                // first matching property together with its type cast.
                                DPValueProperty propertyWithHistory = FindPropertyForHistoryTransformed(propertyResultsList, aggregate.Keys, out explicitTypeCast);

                                if (propertyWithHistory != null && result != null)
                                {
                                    // Each requested aggregation type adds one value per returned
                                    // interval.
                                    CreateHistoryTransformedWithoutDp(propertyWithHistory, aggregate.Data, explicitTypeCast, aggregationRequest);

                                    if (propertyWithHistory.HistoryEnvironment != null)
                                    {
                                        propertyWithHistory.HistoryEnvironment.DpId = propertyWithHistory.ParentDataPoint.Id;
                                        propertyWithHistory.HistoryEnvironment.ProjectId = propertyWithHistory.ParentDataPoint.ParentProject.Id;
                                    }

                                    retCollection.PropertyList.Add(propertyWithHistory);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception on getting data from JalmeDor DB: {0}", ex.ToString());
                        }
                        finally
                        {
                            if (rcwdb != null)
                            {
                                rcwdb.Close();
                            }
                        }
                    }
                }

                // Reached after all points, also when none produced data.
                return retCollection;
            }

            throw new ArgumentException("Cannot retrieve the data");
        }

        /// <summary>
        /// Returns the first tuple whose primary keys equal those of keysToMatch; explicitTypeCast
        /// is null when nothing matches.
        /// </summary>
        private DPValueProperty FindPropertyForHistoryTransformed(List<Tuple<DPValueProperty, KeyValuePair[], TypeCast>> resultList, KeyValuePair[] keysToMatch, out TypeCast explicitTypeCast)
        {
            if (resultList != null)
            {
                for (int i = 0; i < resultList.Count; i++)
                {
                    if (KeyValuePair.Equals(KeyValuePair.GetPrimaryKeys(resultList[i].Item2).ToArray(), KeyValuePair.GetPrimaryKeys(keysToMatch).ToArray(), true, true))
                    {
                        explicitTypeCast = resultList[i].Item3;
                        return resultList[i].Item1;
                    }
                }
            }

            explicitTypeCast = null;
            return null;
        }

        /// <summary>
        /// For each interval, and within it each requested aggregation type in request order, adds
        /// that aggregation's time point as a double history value. With 3 intervals and types Min
        /// and Max, up to 6 values are added: Min then Max for the first interval, and so on. A
        /// time point without a stamp uses DateTime.MinValue as timestamp and GoodThrough, and the
        /// interval is always zero.
        /// </summary>
        private void CreateHistoryTransformedWithoutDp(DPValueProperty propertyWithHistory, Interval[] data, TypeCast explicitTypeCast, AggregationRequestParameters aggregationParameters)
        {
            if (propertyWithHistory == null)
            {
                throw new ArgumentException("CreateHistory: propertyWithHistory cannot be null.");
            }

            if (data != null && data.Length > 0)
            {
                // Multiple timestamps for the one returned value
                foreach (var i in data)
                {
                    // For each time stamp, find all requested values
                    for(int j = 0; j < aggregationParameters.Types.Length; j++)
                    {
                        TimePoint timePoint = GetTypeTimePointFromInterval(i, aggregationParameters.Types[j]);

                        // A null time point is skipped and adds nothing.
                        if(timePoint != null)
                        {
                            propertyWithHistory.AddHistoryValueIfTypeIsSupported<double>(new ValuePropertyHistoryItem(timePoint.Value, timePoint.Stamp != null ? (DateTime)timePoint.Stamp : DateTime.MinValue ,
                                                                                                                                        timePoint.Stamp != null ? (DateTime)timePoint.Stamp : DateTime.MinValue, TimeSpan.FromSeconds(0)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each supported aggregation type to the matching field of the interval; any other
        /// value throws ArgumentException, which the caller's per-point catch logs.
        /// </summary>
        private TimePoint GetTypeTimePointFromInterval(Interval interval, AggregationType_CopiedFromDb type)
        {
            switch (type)
            {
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
        /// Loads the configuration and runs the action with a connected client. Exceptions from
        /// the action are passed on to the caller, and the client is always closed.
        /// </summary>
        private async Task DoOperationWithTorsaRixSettings(DataPoint dataPoint, Func<TorsaRixClient, TorsaRixSettingsValueProperty, TorsaRixSettingsValue, Task> action)
        {
            // The configuration is loaded before the settings check, so a data point without
            // settings still costs one configuration load.
            ProjectTorsaRixConfiguration dbConfig = await ProjectTorsaRixConfiguration.LoadConfigurationAsync(dataPoint.ParentProject, m_ServerEnvironment);

            if (dataPoint != null)
            {
                TorsaRixSettingsValue? dbProp_X = null;

                TorsaRixSettingsValueProperty dbProp = dataPoint.ValueProperties["TorsaRix_V1"] as TorsaRixSettingsValueProperty;
                if (dbProp != null)
                {
                    dbProp_X = dbProp.GetTypedValue<TorsaRixSettingsValue>();
                }

                // Without settings the action never runs and the call completes without error, so
                // callers cannot tell a skipped write or delete from a successful one.
                if (dbProp_X != null)
                {
                    // Due Close() is not asynchronous
                    TorsaRixClient rcwdb = null;

                    try
                    {
                        // Create client with data
                        rcwdb = GetTorsaRixClient(dbConfig.Url, rcwdb);
                        // Always the configured URL and credentials; these write operations take
                        // no URL override.
                        rcwdb.Credentials = new Credentials(dbConfig.UserName, dbConfig.Password.Text);

                        await action(rcwdb, dbProp, dbProp_X.Value);
                    }
                    catch
                    {
                        // Rethrows with the original stack; the finally below still closes the
                        // client.
                        throw;
                    }
                    finally
                    {
                        if (rcwdb != null)
                        {
                            rcwdb.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the history for the given <see cref="ValuePropertyHistory"/> container (if any).
        /// </summary>
        /// <param name="dataPoint">The data point to get the data for.</param>
        /// <param name="requestStream">History request data.</param>
        /// <param name="format">The format of data.</param>
        public async Task SetHistoryAsync(DataPoint dataPoint, Stream requestStream, string format)
        {
            // Parses the request with the stored property's value reader, turns each history item
            // into a database record with the series keys and an interval, and saves them all in
            // one call.
            await DoOperationWithTorsaRixSettings(dataPoint, async (rcwdb, dbProp, rcwdbSettings) =>
                 {
                     // Prepare data
                     string propertyName;
                     KeyValuePair[] getDataKeys = rcwdbSettings.ExtractKeysToGetData(out propertyName, false, true);

                     DPValueProperty destProperty;
                     SetHistoryRequest result;
                     ParseRequestDataFromStream(dataPoint, requestStream, dbProp, out destProperty, out result);

                     ValueRecord[] dataRecords = PrepareDbValueRecords(rcwdbSettings, getDataKeys, destProperty, result.History).ToArray();

                     // Save data
                     if (await rcwdb.SaveDataAsync(dataRecords) == 0)
                     {
                         // A result of 0 from SaveDataAsync is treated as failure and reported as
                         // ArgumentException; the client is still closed by
                         // DoOperationWithTorsaRixSettings.
                         throw new ArgumentException("Cannot save the data");
                     }
                 });
        }

        /// <summary>
        /// Deletes the history values for given <see cref="ValuePropertyHistory"/> container (if any).
        /// </summary>
        /// <param name="dataPoint">The data point to get the data for.</param>
        /// <param name="deleteVariable">If set to <c>true</c> the whole variable will be removed. (And <paramref name="utcFrom"/> and <paramref name="utcTo"/> is irrelevant.)</param>
        /// <param name="utcFrom">The interval UTC from.</param>
        /// <param name="utcTo">The interval UTC to.</param>
        public async Task DeleteHistoryAsync(DataPoint dataPoint, bool deleteVariable, DateTime utcFrom, DateTime utcTo)
        {
            // Deletes either the whole variable or only the values between utcFrom and utcTo. The
            // return codes are discarded, so only exceptions report failure.
            await DoOperationWithTorsaRixSettings(dataPoint, async (rcwdb, dbProp, rcwdbSettings) =>
                {
                    string propertyName;

                    // Prepare data
                    List<KeyValuePair[]> keysToQuery = new List<KeyValuePair[]>();
                    keysToQuery.Add(rcwdbSettings.ExtractKeysToGetData(out propertyName, false, true));

                    // Delete history
                    if (deleteVariable)
                    {
                        _ = (await rcwdb.DeleteVariables(keysToQuery)).returnCode;
                    }
                    else
                    {
                        _ = (await rcwdb.DeleteData(keysToQuery, utcFrom, utcTo)).returnCode;
                    }
                });
        }

        /// <summary>
        /// Replaces the history values between the request's From and To by the request's values.
        /// </summary>
        /// <param name="dataPoint">The data point to replace the data of.</param>
        /// <param name="requestStream">Replace history request data.</param>
        public async Task ReplaceHistoryAsync(DataPoint dataPoint, Stream requestStream)
        {
            await DoOperationWithTorsaRixSettings(dataPoint, async (rcwdb, dbProp, rcwdbSettings) =>
                {
                    KeyValuePair[] getDataKeys = rcwdbSettings.ExtractKeysToGetData(out string propertyName, false, true);
                    ReplaceHistoryRequest result = ReadRequestFromStream<ReplaceHistoryRequest>(dataPoint, requestStream, dbProp, "replaceHistoryRequest", out DPValueProperty destProperty);
                    ValueRecord[] dataRecords = PrepareDbValueRecords(rcwdbSettings, getDataKeys, destProperty, result.History).ToArray();

                    // The range From..To and the new records are sent in one call for the single
                    // key set; a result of 0 is reported as ArgumentException.
                    ReplaceDataResponse response = await rcwdb.ReplaceDataAsync(new List<KeyValuePair[]> { getDataKeys }, result.From, result.To, dataRecords);
                    if (response.ReplaceDataResult == 0)
                    {
                        throw new ArgumentException("Cannot replace the data");
                    }
                });
        }

        /// <summary>
        /// The passed client is not used. A new one is created from the URL's scheme, with https
        /// picking the secure endpoint configuration, and returned for the caller to close.
        /// </summary>
        private static TorsaRixClient GetTorsaRixClient(string forceUrl, TorsaRixClient rcwdb)
        {
            Uri address = new Uri(forceUrl);

            if (address.Scheme == "https")
            {
                rcwdb = new TorsaRixClient(false, "TorsaRixHttpsAccess", address);
            }
            else
            {
                rcwdb = new TorsaRixClient(false, "TorsaRixAccess", address);
            }

            return rcwdb;
        }

        private static void ParseRequestDataFromStream(DataPoint dataPoint, Stream requestStream,
          TorsaRixSettingsValueProperty dbProp, out DPValueProperty destProperty, out SetHistoryRequest result)
        {
            // Root element "setHistoryRequest"; ReplaceHistoryAsync uses the same reader with
            // "replaceHistoryRequest".
            result = ReadRequestFromStream<SetHistoryRequest>(dataPoint, requestStream, dbProp, "setHistoryRequest", out destProperty);
        }

        /// <summary>Reads a set or replace history request, its values read by the stored property's history value reader.</summary>
        private static T ReadRequestFromStream<T>(DataPoint dataPoint, Stream requestStream, TorsaRixSettingsValueProperty dbProp,
          string rootName, out DPValueProperty destProperty) where T : class, RALROVO.Core.Persistence.Serialization.IRalrovoSerializable, new()
        {
            // Rewinds the stream so a request that was already read can be parsed again; the
            // stream must therefore be seekable.
            requestStream.Position = 0;
            // The destination is the property the settings name as the store target. Its history
            // value reader is handed to the serializer so item values are read in that property's
            // type.
            destProperty = dataPoint.ValueProperties[dbProp.Value.NameOfPropertyToStore];
            RalrovoXmlSerializer xs = new RalrovoXmlSerializer(requestStream);
            xs.SerializationParameters.SetData("histValReader", destProperty.GetHistoryValueReaderPublic());
            return xs.ReadRoot<T>("http://dev.jalmedor.eu/scada/history", rootName);
        }

        private List<ValueRecord> PrepareDbValueRecords(TorsaRixSettingsValue? rcwdbSettings, KeyValuePair[] getDataKeys,
          DPValueProperty destProperty, List<ValuePropertyHistoryItem> history)
        {
            List<ValueRecord> dataRecords = new List<ValueRecord>(1);
            foreach (var hi in history)
            {
                ValueRecord dbVal = CreateDbValueRecord(hi, destProperty);

                // An item's own non-zero interval wins; otherwise the settings interval is used.
                // An item with no interval, under a 60 s settings interval, gets 60.
                if (hi.Interval != null && hi.Interval.Value.TotalSeconds != 0)
                {
                    dbVal.Interval = hi.Interval.Value.TotalSeconds;
                }
                else
                {
                    dbVal.Interval = rcwdbSettings.Value.Interval.TotalSeconds;
                }

                // Every record shares the same key array instance.
                dbVal.Keys = getDataKeys;

                dataRecords.Add(dbVal);
            }

            return dataRecords;
        }

        private ValueRecord CreateDbValueRecord(ValuePropertyHistoryItem historyItem, DPValueProperty property)
        {
            // Only in separated methods with generic 
            ValueRecord res = null;

            try
            {
                if (property.CanGetType(typeof(bool)))
                {
                    res = new ValueRecord(historyItem.TimeStamp, Convert.ToDouble(historyItem.Value));
                }
                else if (property.CanGetType(typeof(double)))
                {
                    res = new ValueRecord(historyItem.TimeStamp, (double)historyItem.Value);
                }
                else if (property.CanGetType(typeof(string)))
                {
                    res = new ValueRecord(historyItem.TimeStamp, (string)historyItem.Value);
                }
            }
            catch (Exception)
            {
            }

            if (res == null)
            {
                throw new NotImplementedException("History type not implemented: " + historyItem.Value.GetType());
            }

            return res;
        }

        /// <summary>
        /// Returns the first tuple whose key set's id keys all appear in keysToMatch; extra keys on
        /// either side are ignored.
        /// </summary>
        private Tuple<DPValueProperty, KeyValuePair[], TypeCast> FindPropertyHistory(List<Tuple<DPValueProperty, KeyValuePair[], TypeCast>> historyList, KeyValuePair[] keysToMatch)
        {
            if (historyList != null)
            {
                for (int i = 0; i < historyList.Count; i++)
                {
                    if (AreKeyKeysEqual(new List<KeyValuePair[]> { historyList[i].Item2 }, keysToMatch))
                    {
                        return historyList[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Indicates whether given data point set has history defined
        /// </summary>
        /// <param name="dataPoints">Data points</param>
        /// <returns></returns>
        public bool HasHistorySetFor(List<DataPoint> dataPoints)
        {
            // Starts true, so a null or empty list, and null entries, count as having history. Any
            // non-null point without a "TorsaRix_V1" property makes the answer false.
            bool res = true;

            if (dataPoints != null)
            {
                for (int i = 0; i < dataPoints.Count; i++)
                {
                    if (dataPoints[i] != null && dataPoints[i].ValueProperties["TorsaRix_V1"] == null)
                    {
                        res = false;
                        break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Method asserts equality of collections.
        /// </summary>
        /// <param name="keys1">The list of <see cref="KeyValuePair"/>'s.</param>
        /// <param name="keys2">The array of <see cref="KeyValuePair"/>'s to assert equality.</param>
        /// <returns></returns>
        internal static bool AreKeysEqual(List<KeyValuePair[]> keys1, KeyValuePair[] keys2)
        {
            // Compares only when keys1 holds exactly one key set, of the same length as keys2.
            // Each key of that set must equal some key of keys2, in any order. [{a=1},{b=2}]
            // against [{b=2},{a=1}] is true; against [{a=1},{c=3}] it is false.
            if (keys1 != null && keys2 != null)
            {
                if (keys1.Count == 1 && keys1[0].Length == keys2.Length)
                {
                    foreach (KeyValuePair key in keys1[0])
                    {
                        bool keyFound = false;
                        foreach (var key2 in keys2)
                        {
                            if (key2.Equals(key))
                            {
                                keyFound = true;
                                break;
                            }
                        }

                        if (!keyFound)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Method asserts key equality of collections.
        /// </summary>
        /// <param name="keys1">The list of <see cref="KeyValuePair"/>'s.</param>
        /// <param name="keys2">The array of <see cref="KeyValuePair"/>'s to assert equality.</param>
        /// <returns></returns>
        internal static bool AreKeyKeysEqual(List<KeyValuePair[]> keys1, KeyValuePair[] keys2)
        {
            // Only keys marked IsId in keys1's single set must appear in keys2. Other keys, and
            // extra keys in keys2, are ignored, so a set with no id keys matches any keys2. keys1
            // with more or fewer than one set gives false.
            if (keys1 != null && keys2 != null)
            {
                if (keys1.Count == 1)
                {
                    foreach (var key in keys1[0])
                    {
                        if (key.IsId)
                        {
                            bool keyFound = false;
                            foreach (var key2 in keys2)
                            {
                                if (key2.Equals(key))
                                {
                                    keyFound = true;
                                    break;
                                }
                            }

                            if (!keyFound)
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Drops every "_innerId_" key from keys2 and then compares with AreKeysEqual, so a
        /// returned record that differs only by that key still counts as a match.
        /// </summary>
        internal static bool MissingInnerId(List<KeyValuePair[]> keys1, KeyValuePair[] keys2)
        {
            List<KeyValuePair> keys2WithoutInner = new List<KeyValuePair>();
            foreach (var key in keys2)
            {
                if (key.Key != "_innerId_")
                {
                    keys2WithoutInner.Add(key);
                }
            }

            return AreKeysEqual(keys1, keys2WithoutInner.ToArray());
        }
    }
}
