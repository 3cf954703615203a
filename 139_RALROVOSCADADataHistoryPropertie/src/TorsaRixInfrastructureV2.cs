/*
 * Serves history for data points whose settings live in a "TorsaRix_V2" value property, reading
 * from and writing to a remote database through TorsaRixClient. Project lifecycle callbacks
 * forward to one TorsaRixProfileEngines object, which also supplies the profiles, associations and
 * keys that every query uses. Reads come in three forms: raw history paged across one or more
 * matching database variables (GetHistory → GetHistoryForProfile → VariableData), point queries at
 * a reference time, and aggregated queries. Each read resolves the profile and keys, makes an
 * empty copy of the target property's type, opens a client, fills the copy's history and closes
 * the client in a finally block. Writes and deletions run through DoOperationWithTorsaRixProfile,
 * and the static m_AsyncGetDataUnsupported flag is set from the profile before each fetch to
 * choose between synchronous paged calls and async calls.
 */
using RALROVO.Core;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.ServerAccess;
using RALROVO.SCADA.Core;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Security;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Languages;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    /// <summary>
    /// Lifecycle callbacks and history requests both reach the shared m_TorsaRixEngines object, so
    /// the engines must be initialized for a project before queries against that project can find
    /// profiles or keys.
    /// </summary>
    class TorsaRixInfrastructureV2 : IValuePropertyHistoryProvider
    {
        /// <summary>
        /// Paired with the library GUID as the lookup key in the server's volatile storage; both
        /// parts must match the key under which the instance was stored.
        /// </summary>
        internal const string KernelStorageId = "TorsaRixInfrastructureV2";
        private IServerEnvironment m_ServerEnvironment = null;

        /// <summary>
        /// Created once in the constructor and never replaced, so every callback and query in this
        /// class works against the same engine state.
        /// </summary>
        private TorsaRixProfileEngines m_TorsaRixEngines;

        /// <summary>
        /// Returns null when serverEnvironment is null, and also when nothing is stored under the
        /// key or the stored object has another type, because of the `as` cast; callers must check
        /// for null.
        /// </summary>
        internal static TorsaRixInfrastructureV2 GetTorsaRixInfrastructureV2FromKernelVolatileStorage(IServerEnvironment serverEnvironment)
        {
            if (serverEnvironment != null)
                return serverEnvironment.VolatileStorage.GetFromVolatileStorage(PropertiesLibrary.m_LibraryGuid, KernelStorageId) as TorsaRixInfrastructureV2;
            return null;
        }

        /// <summary>
        /// Only stores the environment and creates an empty engine container; the engines hold no
        /// profiles until InitializeEngines runs for a project.
        /// </summary>
        public TorsaRixInfrastructureV2(IServerEnvironment serverEnvironment)
        {
            m_ServerEnvironment = serverEnvironment;
            m_TorsaRixEngines = new TorsaRixProfileEngines();
        }

        /// <summary>
        /// runCommand is a flag set, so the bitwise test passes whenever the Run bit is present,
        /// even together with other bits; commands without that bit return and leave the engines
        /// untouched.
        /// </summary>
        internal void BeforeProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            if ((runCommand & RunCommand.Run) != RunCommand.Run)
            {
                return;
            }
            else
            {
                InitializeEngines(startingParams.Project);
            }
        }

        /// <summary>
        /// Also callable on its own, outside BeforeProjectStarted, to build the engines for a
        /// project without a run-command check.
        /// </summary>
        internal void InitializeEngines(Project project)
        {
            // Initialize engines
            m_TorsaRixEngines.Initialize(project);
        }

        /// <summary>
        /// Engines are removed only when the parent diagnostic reports a stop in progress; the
        /// method returns true in every case, including when nothing is removed.
        /// </summary>
        internal bool ProjectStopped(ProjectStoppingParams stoppingParams)
        {
            if (stoppingParams.ParentDiag.IsStopping())
                m_TorsaRixEngines.RemoveEngines(stoppingParams.Project);
            return true;
        }

        /// <summary>
        /// Registration adds the property to the engines, which is how later lookups by data point
        /// (profile, association, keys) can find it; UnregisterProperty reverses this.
        /// </summary>
        internal void RegisterProperty(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty, ILocalRunServices localRunServices)
        {
            m_TorsaRixEngines.AddProperty(torsaRixSettingsValueProperty);
        }

        internal void UnregisterProperty(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty, ILocalRunServices localRunServices)
        {
            m_TorsaRixEngines.RemoveProperty(torsaRixSettingsValueProperty);
        }

        /// <summary>
        /// The stop request is raised only while the parent diagnostic reports stopping;
        /// WaitToStopAsync then awaits the engines and ProjectStopped removes them, each under its
        /// own call.
        /// </summary>
        internal void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
        {
            if (stoppingParams.ParentDiag.IsStopping())
                m_TorsaRixEngines.SetStopRequest(stoppingParams.Project);
        }

        internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
        {
            await m_TorsaRixEngines.WaitToStopAsync(stoppingParams);
        }

        /// <summary>
        /// Unlike BeforeProjectStarted, activation has no runCommand check and always runs for the
        /// given project.
        /// </summary>
        internal void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            m_TorsaRixEngines.Activate(startingParams.Project);
        }

        /// <summary>
        /// Forwards to the overload without the state string, so point queries carry no paging
        /// state between calls.
        /// </summary>
        public async Task<DPValuePropertyCollection> GetHistorySpecificAsync(string forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount, string historyState)
        {
            return await GetHistorySpecificAsync(forceUrl, dataPoints, refTime, dataSpecification, valueOffset, valueCount);
        }

        /// <summary>
        /// Merges the results of every TorsaRixProfileAssociation of every data point into one
        /// collection, in data point order and then association order; a null list throws, an empty
        /// list returns an empty collection, and data points without settings or associations add
        /// nothing.
        /// </summary>
        public async Task<DPValuePropertyCollection> GetHistorySpecificAsync(string forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount)
        {
            if (dataPoints != null)
            {
                DPValuePropertyCollection result = new DPValuePropertyCollection();
                // Declared outside the loop and reset for each data point.
                TorsaRixSettingsValue? rcwdbSettings = null;

                for (int i = 0; i < dataPoints.Count; i++)
                {
                    rcwdbSettings = null;
                    // The settings are read from the value property named TorsaRix_V2.
                    var rcwdbSettingsProp = dataPoints[i].ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;
                    // The `as` cast gives null both when the property is missing and when it has
                    // another type; in both cases rcwdbSettings stays null and HasValue below is
                    // false.
                    if (rcwdbSettingsProp != null)
                        rcwdbSettings = rcwdbSettingsProp.GetTypedValue<TorsaRixSettingsValue>();
                    if (rcwdbSettings.HasValue)
                    {
                        if (rcwdbSettings.Value.Associations != null)
                        {
                            foreach (var item in rcwdbSettings.Value.Associations)
                            {
                                if (item is TorsaRixProfileAssociation)
                                {
                                    if (item is TorsaRixProfileAssociation torsaRixProfAssoc)
                                    {
                                        // Associations are queried one after another; a failing
                                        // association returns an empty collection instead of
                                        // throwing, so the remaining associations still run.
                                        DPValuePropertyCollection oneHist = await GetOneHistorySpecificAsync(torsaRixProfAssoc, forceUrl, dataPoints[i], refTime, (int)dataSpecification, (int)valueOffset, (int)valueCount, null);
                                        result.PropertyList.AddRange(oneHist.PropertyList);
                                    }
                                }
                            }
                        }
                    }
                }
                return result;
            }
            else
            {
                throw new ArgumentException("No datapoints with history specified.");
            }
        }
        /// <summary>
        /// Fetches the records that the database picks for refTime under dataSpecification for one
        /// association and returns them as a single new property with history. Every failure is
        /// traced and results in an empty collection; nothing is thrown to the caller. The client
        /// is built from the profile's own URL.
        /// </summary>
        public async Task<DPValuePropertyCollection> GetOneHistorySpecificAsync
            (TorsaRixProfileAssociation torsaRixProf, string forceUrl, DataPoint dataPoint, DateTime refTime, int dataSpecification, int valueOffset, int valueCount, string historyState)
        {
            DPValuePropertyCollection resultList = new DPValuePropertyCollection();
            try
            {
                // "Output" stays the property name unless the association's value provider is a
                // DpValuePropertyValueProvider; if that provider names an empty property, the
                // check below skips the query and the result is empty.
                string propName = "Output";

                if (torsaRixProf.ValueProvider is DpValuePropertyValueProvider)
                {
                    propName = (torsaRixProf.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore;
                }


                TorsaRixProfile profileInstance = m_TorsaRixEngines.GetDbProfileInstance(dataPoint.ParentProject, torsaRixProf.ProfileId);
                KeyValuePair[] myKeys = torsaRixProf.GetKeys(profileInstance, true);
                DPValueProperty propertyWithHistory = null;

                // The history goes onto a fresh object whose type comes from the live property,
                // not onto the live property itself.
                if (!string.IsNullOrEmpty(propName))
                {
                    DPValueProperty fromOriginal = dataPoint.ValueProperties[propName];
                    if (fromOriginal != null)
                    {
                        // Follows ReferenceValueProperty links to the property they point at,
                        // stopping at a null link or at a link back to an already visited
                        // property; for A→B→A the walk stops with fromOriginal set to B.
                        if (fromOriginal is ReferenceValueProperty referenceProperty)
                        {
                            HashSet<DPValueProperty> visited = new HashSet<DPValueProperty>();
                            while (fromOriginal is ReferenceValueProperty && (fromOriginal as ReferenceValueProperty).ReferencedValueProperty != null)
                            {
                                visited.Add(fromOriginal);
                                if (visited.Contains((fromOriginal as ReferenceValueProperty).ReferencedValueProperty))
                                {
                                    break;
                                }
                                fromOriginal = (fromOriginal as ReferenceValueProperty).ReferencedValueProperty;
                            }
                        }
                        // Needs the resolved type to have a (name, unit, third-argument)
                        // constructor; if it does not, Activator throws and the outer catch traces
                        // it, leaving the result empty.
                        propertyWithHistory = Activator.CreateInstance(fromOriginal.GetType(), fromOriginal.Name, fromOriginal.Unit, null) as DPValueProperty;
                    }

                }

                // Without a target property or at least one key there is nothing to query, and the
                // method returns an empty collection.
                if (propertyWithHistory != null && myKeys != null && myKeys.Length > 0)
                {
                    TorsaRixClient rcwdb = null;
                    try
                    {
                        List<ValueItem> dataPointHistory = new List<ValueItem>();

                        // Passing null as the URL makes GetTorsaRixClient use the profile's URL;
                        // the client opened here is closed in the finally block below.
                        rcwdb = GetTorsaRixClient(profileInstance, null, rcwdb);

                        List<KeyValuePair[]> keysToQuery = new List<KeyValuePair[]> { myKeys };
                        // This field is static, so the value written here is shared by all
                        // instances and is what VariableData reads on its next fetch.
                        m_AsyncGetDataUnsupported = profileInstance.AsyncGetDataUnsupported;
                        // Number of variables requested per page in the synchronous path.
                        int batchCount = 500;
                        int variableOffset = 0;
                        List<MultipleValueRecord> mvrResult = null;
                        if (m_AsyncGetDataUnsupported)
                        {
                            mvrResult = new List<MultipleValueRecord>();
                            // The out parameter overwrites variableOffset with the next page's
                            // start, and a negative value ends the loop; for example, offsets 0 →
                            // 500 → -1 make two calls whose records are appended in order.
                            while (variableOffset >= 0)
                            {
                                mvrResult.AddRange(rcwdb.GetParticularData(keysToQuery, refTime, (ParticularDataSpecification)dataSpecification,
                                    variableOffset, batchCount, out variableOffset, out string resultTypeSuggested));

                            }
                        }
                        else
                        {
                            // The `is` pattern leaves mvrResult null when the call returns null,
                            // so the check below skips building history.
                            if ((await rcwdb.GetParticularDataAsync(keysToQuery.ToArray(), refTime, (ParticularDataSpecification)dataSpecification)) is MultipleValueRecord[] pData)
                            {
                                mvrResult = pData.ToList();
                            }
                        }

                        if (mvrResult != null && mvrResult.Count > 0)
                        {
                            // Only the first returned record contributes values, even when the
                            // database returns several records.
                            dataPointHistory.AddRange(mvrResult[0].Values);

                            // CreateHistory adds each value through the data point's core onto the
                            // copy, by the value's own type.
                            CreateHistory(dataPoint, dataPointHistory, propertyWithHistory, null);
                            ValuePropertyHistory histEnv = propertyWithHistory.HistoryEnvironment;
                            if (histEnv != null)
                            {
                                // The history environment identifies the source (project, data
                                // point, property name) so the copy can be matched back to its
                                // origin; a zero interval is stored.
                                histEnv.ProjectId = dataPoint.ParentProject.Id;
                                histEnv.DpId = dataPoint.Id;
                                histEnv.PropertyName = propName;
                                histEnv.Interval = new TimeSpan(0);
                            }

                            resultList.PropertyList.Add(propertyWithHistory);
                        }
                    }
                    catch (Exception exc)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception on getting data from JalmeDor DB: {0}", exc.ToString());
                    }
                    finally
                    {
                        // Runs on success and on failure, so the client is closed once the query
                        // has ended either way.
                        if (rcwdb != null)
                            rcwdb.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception on getting data from JalmeDor DB: {0}", exc.ToString());
            }
            // Holds one property when data was found and nothing otherwise; callers merge its list
            // without checking.
            return resultList;

        }

        public async Task<DPValuePropertyCollection> GetHistoryTransformedAsync(string forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount)
        {
            return await GetHistoryTransformedAsync(forceUrl, dataPoints, aggregationRequest, valueOffset, valueCount, null);
        }

        /// <summary>
        /// Same walk as the point query: every association of every data point is aggregated
        /// separately and the results are appended to one collection; a null list throws
        /// ArgumentException.
        /// </summary>
        public async Task<DPValuePropertyCollection> GetHistoryTransformedAsync(string forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount, string historyState)
        {
            if (dataPoints != null)
            {
                DPValuePropertyCollection result = new DPValuePropertyCollection();
                TorsaRixSettingsValue? rcwdbSettings = null;

                for (int i = 0; i < dataPoints.Count; i++)
                {
                    rcwdbSettings = null;
                    var rcwdbSettingsProp = dataPoints[i].ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;
                    if (rcwdbSettingsProp != null)
                        rcwdbSettings = rcwdbSettingsProp.GetTypedValue<TorsaRixSettingsValue>();
                    if (rcwdbSettings.HasValue)
                    {
                        if (rcwdbSettings.Value.Associations != null)
                        {
                            foreach (var item in rcwdbSettings.Value.Associations)
                            {
                                if (item is TorsaRixProfileAssociation)
                                {
                                    if (item is TorsaRixProfileAssociation torsaRixProfAssoc)
                                    {
                                        DPValuePropertyCollection oneHist = await GetOneHistoryTransformedAsync(torsaRixProfAssoc, forceUrl, dataPoints[i], aggregationRequest, (int)valueOffset, (int)valueCount, null);
                                        result.PropertyList.AddRange(oneHist.PropertyList);
                                    }
                                }
                            }
                        }
                    }
                }
                return result;
            }
            else
            {
                throw new ArgumentException("No datapoints with history specified.");
            }
        }

        /// <summary>
        /// Requests aggregated values (per the requested aggregation types) for one association and
        /// returns them as one new property whose history holds one item per interval and type.
        /// Failures are traced and give an empty collection.
        /// </summary>
        public async Task<DPValuePropertyCollection> GetOneHistoryTransformedAsync
            (TorsaRixProfileAssociation torsaRixProf, string forceUrl, DataPoint dataPoint, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount, string historyState)
        {
            DPValuePropertyCollection resultList = new DPValuePropertyCollection();
            try
            {
                string propName = "Output";
                if (torsaRixProf.ValueProvider is DpValuePropertyValueProvider)
                {
                    propName = (torsaRixProf.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore;
                }

                TorsaRixProfile profileInstance = m_TorsaRixEngines.GetDbProfileInstance(dataPoint.ParentProject, torsaRixProf.ProfileId);
                KeyValuePair[] myKeys = torsaRixProf.GetKeys(profileInstance, true);
                DPValueProperty propertyWithHistory = null;

                if (!string.IsNullOrEmpty(propName))
                {
                    DPValueProperty fromOriginal = dataPoint.ValueProperties[propName];
                    if (fromOriginal != null)
                    {
                        if (fromOriginal is ReferenceValueProperty referenceProperty)
                        {
                            HashSet<DPValueProperty> visited = new HashSet<DPValueProperty>();
                            while (fromOriginal is ReferenceValueProperty && (fromOriginal as ReferenceValueProperty).ReferencedValueProperty != null)
                            {
                                visited.Add(fromOriginal);
                                if (visited.Contains((fromOriginal as ReferenceValueProperty).ReferencedValueProperty))
                                {
                                    break;
                                }
                                fromOriginal = (fromOriginal as ReferenceValueProperty).ReferencedValueProperty;
                            }
                        }
                        propertyWithHistory = Activator.CreateInstance(fromOriginal.GetType(), fromOriginal.Name, fromOriginal.Unit, null) as DPValueProperty;
                    }

                }

                if (propertyWithHistory != null && myKeys != null && myKeys.Length > 0)
                {
                    TorsaRixClient rcwdb = null;
                    try
                    {
                        rcwdb = GetTorsaRixClient(profileInstance, null, rcwdb);

                        List<KeyValuePair[]> keysToQuery = new List<KeyValuePair[]> { myKeys };
                        m_AsyncGetDataUnsupported = profileInstance.AsyncGetDataUnsupported;
                        // The same size limits both the variable page and the line page in the
                        // synchronous path.
                        int batchSize = 500;
                        int nextVariableOffset = 0;
                        int nextLineOffset = 0;
                        List<Db.Server.Shared.VariableAggregate> vaResult = new List<Db.Server.Shared.VariableAggregate>();
                        
                        // SpecifyKind only relabels From and To as UTC without converting the
                        // clock time, so callers must already pass UTC values; each aggregation
                        // type is cast by its numeric value, so both enums must use the same
                        // numbering.
                        AggregationRequest aggReq = new AggregationRequest()
                            {
                                From = DateTime.SpecifyKind(aggregationRequest.From, DateTimeKind.Utc),
                                To = DateTime.SpecifyKind(aggregationRequest.To, DateTimeKind.Utc),
                                Interpolation = aggregationRequest.Interpolation,
                                IsoPattern = aggregationRequest.IsoPattern,
                                MaxNeighborDistance = aggregationRequest.MaxNeighborDistance,
                                TimeZone = aggregationRequest.TimeZone,
                                Types = Array.ConvertAll(aggregationRequest.Types, v => (AggregationType)(int)v),
                                DefaultValue = aggregationRequest.DefaultValue
                            };
                        if (m_AsyncGetDataUnsupported)
                        {
                            // Pages continue while both out offsets stay non-negative; the first
                            // negative offset on either axis ends the loop.
                            while (nextVariableOffset >= 0 && nextLineOffset >= 0)
                            {
                                vaResult.AddRange(rcwdb.GetTransformedData(aggReq, keysToQuery, nextVariableOffset, batchSize, out nextVariableOffset,
                                    nextLineOffset, batchSize, out nextLineOffset, out string resultTypeSuggested));
                            }
                        }
                        else
                        {
                            // A null Data leaves vaResult as the empty list created above, so the
                            // row loop does not run.
                            var getTransformedDataResult = await rcwdb.GetTransformedDataAsync(aggReq, keysToQuery);
                            if (getTransformedDataResult.Data != null)
                            {
                                vaResult = getTransformedDataResult.Data;
                            }
                        }
                        for (int r = 0; r < vaResult.Count; r++)
                        {
                            VariableAggregate row = vaResult[r];
                            // Each returned row is compared on its primary keys with the
                            // association's keys; rows for other variables are skipped.
                            KeyValuePair[] itemKeysToMatch = myKeys;
                            // The match is tested against this row; matching rows add their data to
                            // the same property instance, which is listed once.
                            if (FindPropertyHistoryInTransformedData(new List<VariableAggregate> { row }, itemKeysToMatch) != null)
                            {

                                // Intervals from every matching row are appended to the same
                                // property, so two matching rows give one property with the
                                // history of both.
                                CreateHistoryWithoutDp(propertyWithHistory, row.Data, null, aggregationRequest);
                                // The environment gets the project and data point ids only;
                                // property name and interval are left as the property created
                                // them.
                                if (propertyWithHistory.HistoryEnvironment != null)
                                {
                                    propertyWithHistory.HistoryEnvironment.DpId = dataPoint.Id;
                                    propertyWithHistory.HistoryEnvironment.ProjectId = dataPoint.ParentProject.Id;
                                }
                                // The list check keeps the one shared property from being listed
                                // once per matching row.
                                if (!resultList.PropertyList.Contains(propertyWithHistory))
                                    resultList.PropertyList.Add(propertyWithHistory);
                            }
                        }
                        vaResult = null;
                    }
                    catch (Exception exc)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception on getting data from JalmeDor DB: {0}", exc.ToString());
                    }
                    finally
                    {
                        if (rcwdb != null)
                            rcwdb.Close();
                    }


                }
            }
            catch (Exception exc)
            {
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception on getting data from JalmeDor DB: {0}", exc.ToString());
            }
            return resultList;
        }

        /// <summary>
        /// Maps one requested aggregation type to the matching member of the interval; an unknown
        /// type throws ArgumentException, which leaves CreateHistoryWithoutDp and is traced by the
        /// caller's catch.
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
        /// Adds one history item per interval and per requested type, interval by interval: three
        /// intervals with types Min and Max give up to six items in the order Min1, Max1, Min2,
        /// Max2, Min3, Max3. Null data or an empty array adds nothing.
        /// </summary>
        private void CreateHistoryWithoutDp(DPValueProperty propertyWithHistory, Interval[] data, TypeCast explicitTypeCast, AggregationRequestParameters aggregationParameters)
        {
            if (propertyWithHistory == null)
                throw new ArgumentException("CreateHistory: propertyWithHistory cannot be null.");

            if (data != null && data.Length > 0)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    Interval item = data[i];
                    for (int j = 0; j < aggregationParameters.Types.Length; j++)
                    {
                        // A null time point (no value for that type in this interval) is skipped
                        // without adding an item.
                        TimePoint typedPoint = GetTypeTimePointFromInterval(item, aggregationParameters.Types[j]);
                        if (typedPoint != null)
                        {
                            // A point without a stamp gets DateTime.MinValue as both time stamp
                            // and good-through time; every item is added as a double with a zero
                            // interval.
                            propertyWithHistory.AddHistoryValueIfTypeIsSupported<double>(new ValuePropertyHistoryItem(typedPoint.Value, typedPoint.Stamp.HasValue ? typedPoint.Stamp.Value : DateTime.MinValue, typedPoint.Stamp.HasValue ? typedPoint.Stamp.Value : DateTime.MinValue, TimeSpan.FromSeconds(0)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Data of the first row whose primary keys equal keysToMatch under
        /// KeyValuePair.Equals with both flags set, or null when the list is null or no row
        /// matches; the caller only tests for non-null.
        /// </summary>
        private Interval[] FindPropertyHistoryInTransformedData(List<VariableAggregate> historyData, KeyValuePair[] keysToMatch)
        {
            if (historyData != null)
            {
                for (int i = 0; i < historyData.Count; i++)
                {
                    if (KeyValuePair.Equals(
                            KeyValuePair.GetPrimaryKeys(historyData[i].Keys).ToArray(),
                            KeyValuePair.GetPrimaryKeys(keysToMatch).ToArray(),
                            true, true
                        )
                    )
                    {
                        return historyData[i].Data;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a client for forceUrl, or for the profile's URL when forceUrl is null or empty;
        /// an https scheme selects the "TorsaRixHttpsAccess" configuration and any other scheme
        /// "TorsaRixAccess". The incoming rcwdb value is replaced, never reused.
        /// </summary>
        private static TorsaRixClient GetTorsaRixClient(TorsaRixProfile profile, string forceUrl, TorsaRixClient rcwdb)
        {
            try
            {
                if (string.IsNullOrEmpty(forceUrl))
                {
                    forceUrl = profile.Url;
                }
                Uri url = new Uri(forceUrl);
                if (url.Scheme == "https")
                {
                    rcwdb = new TorsaRixClient(false, "TorsaRixHttpsAccess", url);
                }
                else
                {
                    rcwdb = new TorsaRixClient(false, "TorsaRixAccess", url);
                }
                // Credentials always come from the profile, even when a different URL was forced.
                rcwdb.Credentials = new Credentials(profile.UserName, profile.Password.Text);
            }
            catch (Exception e)
            {
                throw new ArgumentException("TorsaRixV2: Exception when creating DB client: {0}", e.ToString());
            }
            return rcwdb;
        }

        /// <summary>
        /// Runs the action only when the data point has TorsaRix_V2 settings; exceptions from the
        /// action are traced and rethrown, and the client is always closed.
        /// </summary>
        private async Task DoOperationWithTorsaRixProfile(DataPoint dataPoint, TorsaRixProfile profile, Func<TorsaRixClient, TorsaRixSettingsValue, Task> action)
        {
            // A null data point, or one without TorsaRix_V2 settings, returns without running the
            // action or raising an error.
            if (dataPoint != null)
            {

                TorsaRixSettingsValue? rcwdbSettings = null;
                var rcwdbSettingsProp = dataPoint.ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;
                if (rcwdbSettingsProp != null)
                    rcwdbSettings = rcwdbSettingsProp.GetTypedValue<TorsaRixSettingsValue>();

                if (rcwdbSettings.HasValue)
                {
                    TorsaRixClient rcwdb = null;
                    try
                    {
                        rcwdb = GetTorsaRixClient(profile, null, rcwdb);
                        // The settings value handed to the action is the one read just above, so
                        // the action can rely on it being present.
                        await action(rcwdb, rcwdbSettings.Value);
                    }
                    catch (Exception exc)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "Exception on JalmeDor DB v2 call: dp: {1}, project: {2}, exc: {0}", exc.ToString(), dataPoint.Id, dataPoint.ParentProject?.Id);
                        // The trace records the data point and project ids before the original
                        // exception continues to the caller.
                        throw;
                    }
                    finally
                    {
                        if (rcwdb != null)
                            rcwdb.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the profile and association for the data point, parses the request body into
        /// history items and saves them as records. Parse failures and a zero save count reach the
        /// caller as exceptions; a data point without settings saves nothing and raises nothing.
        /// </summary>
        public async Task SetHistoryAsync(DataPoint dataPoint, Stream requestStream, string format)
        {
            TorsaRixProfile profile = m_TorsaRixEngines.FindProfileInstance(dataPoint);
            TorsaRixProfileAssociation profileAssociation = m_TorsaRixEngines.GetProfileAssociation(dataPoint);
            // The lambda reports parse and save failures through this captured variable; it is
            // rethrown after the wrapper returns.
            Exception setHistExc = null;
            await DoOperationWithTorsaRixProfile(dataPoint, profile,
                async (rcwdb, rcwdbSettings) =>
                {
                    // Keys come from the engines for this data point, not from the association's
                    // GetKeys as in the read paths.
                    KeyValuePair[] myKeys = m_TorsaRixEngines.GetDbKeys(dataPoint, true);
                    DPValueProperty destProperty = null;
                    SetHistoryRequest result = null;
                    ParseRequestDataFromStream(dataPoint, profileAssociation, requestStream, out destProperty, out result, out setHistExc);

                    if (setHistExc == null)
                    {
                        // One record is built per history item in the request; the records share
                        // the same key array.
                        ValueRecord[] records = PrepareDbValueRecords(rcwdbSettings, myKeys, destProperty, result).ToArray();
                        // A save count of zero counts as failure and is reported after the wrapper
                        // returns.
                        if ((await rcwdb.SaveDataAsync(records)) == 0)
                        {
                            setHistExc = new ArgumentException($"Cannot save the data (records length: {records.Length})");
                        }
                    }
                });
            if (setHistExc != null)
                throw setHistExc;
        }

        /// <summary>
        /// With deleteVariable the whole database variable is removed and the time range is
        /// ignored; otherwise only data between utcFrom and utcTo is deleted and the keys and
        /// returned code are traced.
        /// </summary>
        public async Task DeleteHistoryAsync(DataPoint dataPoint, bool deleteVariable, DateTime utcFrom, DateTime utcTo)
        {
            ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Calling DeleteHistory on DP: {0} [{1}] from: {2} to: {3}", dataPoint.Name, dataPoint.Id, utcFrom, utcTo);
            TorsaRixProfile profile = m_TorsaRixEngines.FindProfileInstance(dataPoint);
            await DoOperationWithTorsaRixProfile(dataPoint, profile,
                async (rcwdb, rcwdbSettings) =>
                {
                    List<KeyValuePair[]> keysToQuery = new List<KeyValuePair[]>();
                    // A single key set, the data point's own keys, is sent in both branches.
                    keysToQuery.Add(m_TorsaRixEngines.GetDbKeys(dataPoint,true));
                    int returnCode = 0;
                    if (deleteVariable)
                    {
                        var result = await rcwdb.DeleteVariables(keysToQuery);
                        returnCode = result.returnCode;
                    }
                    else
                    {
                        // Builds one "key: … value: …" line per key pair for the trace message
                        // before the delete.
                        StringBuilder builder = new StringBuilder();
                        foreach (var keysRow in keysToQuery)
                        {
                            foreach (var keyValue in keysRow)
                            {
                                builder.Append($"key: {keyValue.Key} value: {keyValue.Value}\n");
                            }
                        }
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Calling DeleteHistory on DP: {0} [{1}] from: {2} to: {3} variables: {4}", dataPoint.Name, dataPoint.Id, utcFrom, utcTo, builder.ToString());
                        var delDataResult = await rcwdb.DeleteData(keysToQuery, utcFrom, utcTo);
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Calling DeleteHistory on DP: {0} [{1}] from: {2} to: {3} DB retuned: {4}", dataPoint.Name, dataPoint.Id, utcFrom, utcTo, delDataResult.returnCode);
                        returnCode = delDataResult.returnCode;
                    }
                });
        }

        /// <summary>
        /// Reads a setHistoryRequest document from the stream into result, with destProperty set to
        /// the data point's target property. It never throws; on any failure both outputs are null
        /// and exc holds an ArgumentException.
        /// </summary>
        private static void ParseRequestDataFromStream(DataPoint dataPoint, TorsaRixProfileAssociation profileAssociation,
            Stream requestStream, out DPValueProperty destProperty, out SetHistoryRequest result, out Exception exc)
        {
            try
            {
                // The stream is rewound first, so it must be seekable; a non-seekable stream
                // throws here and ends in exc.
                requestStream.Position = 0;
                string propertyToStore = "Output";
                if (profileAssociation.ValueProvider is DpValuePropertyValueProvider vpvp)
                    propertyToStore = vpvp.NameOfPropertyToStore;
                destProperty = dataPoint.ValueProperties[propertyToStore];

                RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer xs = new RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer(requestStream);
                // The deserializer gets the destination property's history value reader, so values
                // in the document are read in that property's value type.
                xs.SerializationParameters.SetData("histValReader", destProperty.GetHistoryValueReaderPublic());
                result = xs.ReadRoot<SetHistoryRequest>("http://scada-history.example/scada/history", "setHistoryRequest");
                exc = null;
            }
            catch (Exception e)
            {
                destProperty = null;
                result = null;
                exc = new ArgumentException("Exception parsing SetHistory request: {0}", e.Message);
            }
        }

        /// <summary>
        /// Turns each history item into a database record with the given keys and an interval in
        /// seconds. The item's own non-zero interval wins; otherwise a sampling trigger from the
        /// settings is used, and 180 seconds is the fallback. For example an item with 60 s gives
        /// 60, and an item without one under an association with a 10 s sampling trigger gives 10.
        /// </summary>
        private List<ValueRecord> PrepareDbValueRecords(TorsaRixSettingsValue? rcwdbSettings, KeyValuePair[] getDataKeys, DPValueProperty destProperty, SetHistoryRequest result)
        {
            List<ValueRecord> records = new List<ValueRecord>(1);
            foreach (ValuePropertyHistoryItem historyItem in result.History)
            {
                ValuePropertyHistoryItem properHistoryItem = historyItem;
                ValueRecord record = CreateDbValueRecord(properHistoryItem, destProperty);
                record.Interval = 180; // Default value - 3 minutes
                
                // Search the interval
                if (properHistoryItem.Interval.HasValue && properHistoryItem.Interval.Value.TotalSeconds != 0)
                {
                    record.Interval = properHistoryItem.Interval.Value.TotalSeconds;
                }
                else
                {
                    // rcwdbSettings.Value throws when the settings are null; the caller passes
                    // settings that DoOperationWithTorsaRixProfile already found present.
                    if (rcwdbSettings.Value.Associations != null)
                    {
                        // The loop continues over all associations, so a sampling trigger in a
                        // later association overrides one found in an earlier association.
                        for (int aIndex = 0; aIndex < rcwdbSettings.Value.Associations.Length; aIndex++)
                        {
                            if (rcwdbSettings.Value.Associations[aIndex].Triggers != null)
                            {
                                if (rcwdbSettings.Value.Associations[aIndex].Triggers.Conditions != null)
                                {
                                    for (int tIndex = 0; tIndex < rcwdbSettings.Value.Associations[aIndex].Triggers.Conditions.Length; tIndex++)
                                    {
                                        var triggerCondition = rcwdbSettings.Value.Associations[aIndex].Triggers.Conditions[tIndex];
                                        if (triggerCondition is SamplingTriggerCondition conditionWithInterval)
                                        {
                                            record.Interval = conditionWithInterval.Interval.TotalSeconds;
                                            // Leaves only the condition loop, so the first
                                            // sampling condition of each association is the one
                                            // considered.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Every record gets the same key array instance.
                record.Keys = getDataKeys;
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// Picks the record's value type from what the property can hold, testing bool, then
        /// double, then string. A bool becomes 1.0 or 0.0. The double branch unboxes, so a value
        /// boxed as another numeric type fails. Any conversion failure is swallowed and ends as a
        /// NotImplementedException naming the value's runtime type.
        /// </summary>
        private ValueRecord CreateDbValueRecord(ValuePropertyHistoryItem historyItem, DPValueProperty property)
        {
            ValueRecord record = null;
            try
            {
                if (property.CanGetType(typeof(bool)))
                {
                    record = new ValueRecord(historyItem.TimeStamp, Convert.ToDouble(historyItem.Value));
                }
                else if (property.CanGetType(typeof(double)))
                {
                    record = new ValueRecord(historyItem.TimeStamp, (double)historyItem.Value);
                }
                else if (property.CanGetType(typeof(string)))
                {
                    record = new ValueRecord(historyItem.TimeStamp, (string)historyItem.Value);
                }
            }
            catch (Exception)
            {

            }
            if (record == null)
                throw new NotImplementedException("History type not implemented: " + historyItem.Value.GetType().ToString());
            return record;
        }

        /// <summary>
        /// Returns true for a null or empty list and skips null entries; the first data point
        /// lacking a TorsaRix_V2 property makes the result false.
        /// </summary>
        public bool HasHistorySetFor(List<DataPoint> dataPoints)
        {
            bool hasHistorySet = true;
            if (dataPoints != null)
            {
                for (int i = 0; i < dataPoints.Count; i++)
                {
                    if (dataPoints[i] != null && dataPoints[i].ValueProperties["TorsaRix_V2"] == null)
                    {
                        hasHistorySet = false;
                        break;
                    }
                }
            }
            return hasHistorySet;
        }

        /// <summary>
        /// Shared by all instances and read by the nested VariableData; each fetch path writes it
        /// from its profile just before fetching, and true selects the synchronous paged calls.
        /// </summary>
        private static bool m_AsyncGetDataUnsupported = true;


        public async Task<DPValueProperty> GetHistoryAsync(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount)
        {
            return await GetHistoryAsync(forceUrl, dataPoint, utcFrom, utcTo, valueOffset, valueCount, null);
        }

        /// <summary>
        /// Both async overloads end in GetHistory, which itself runs asynchronously.
        /// </summary>
        public async Task<DPValueProperty> GetHistoryAsync(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, string historyState)
        {
            return await GetHistory(forceUrl, dataPoint, utcFrom, utcTo, valueOffset, valueCount, historyState);
        }
        public Task<DPValueProperty> GetHistory(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount)
        {
            return GetHistory(forceUrl, dataPoint, utcFrom, utcTo, valueOffset, valueCount, null);
        }

        /// <summary>
        /// Returns the raw history of the first TorsaRixProfileAssociation only; later associations
        /// are not read.
        /// </summary>
        public async Task<DPValueProperty> GetHistory(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, string historyState)
        {
            if (dataPoint != null)
            {
                TorsaRixSettingsValue? rcwdbSettings = null;
                var rcwdbSettingsProp = dataPoint.ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;
                if (rcwdbSettingsProp != null)
                    rcwdbSettings = rcwdbSettingsProp.GetTypedValue<TorsaRixSettingsValue>();
                if (rcwdbSettings.HasValue)
                {
                    if (rcwdbSettings.Value.Associations != null)
                    {
                        foreach (var item in rcwdbSettings.Value.Associations)
                        {
                            if (item is TorsaRixProfileAssociation)
                            {
                                if (item is TorsaRixProfileAssociation torsaRixProfAssoc)
                                {
                                    // Returns straight from the loop, so any associations after
                                    // the first one are never queried.
                                    return await GetHistoryForProfile(torsaRixProfAssoc, dataPoint, forceUrl, utcFrom, utcTo, (int)valueOffset, (int)valueCount, historyState);
                                }
                            }
                        }
                    }
                }
            }
            // Reached for a null data point, missing settings, null associations or no
            // TorsaRixProfileAssociation among them.
            throw new ArgumentException("Cannot retrieve the data");
        }


        /// <summary>
        /// One database variable in a merged read. Data holds at most one record, the currently
        /// loaded page; Offset is the server value offset where that page starts, NextValueOffset
        /// the offset to request next (-1 when there is none), ActualOffset the position inside the
        /// page and Index the position in VariableData.m_Data.
        /// </summary>
        private class SeriesItem
        {
            public KeyValuePair[] Keys;
            public List<MultipleValueRecord> Data;
            public int Offset;
            public int ActualOffset;
            public int NextValueOffset;
            public int Index;

            /// <summary>
            /// NextValueOffset starts at the requested offset, because SetDataEqualKeys asks for
            /// the next page from NextValueOffset and so the first fetch begins there.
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
            /// Keeps only the first record of the new page and replaces the previous page. With
            /// valueCount 100 and a start of 0, the first page gives Offset 0 and NextValueOffset
            /// 100; the next gives Offset 100 and NextValueOffset 200, or -1 on the last page.
            /// </summary>
            public void SetData(List<MultipleValueRecord> data, int nextValueOffset)
            {
                if (Data.Count == 0)
                {
                    Data.Add(data[0]);
                }
                else
                {
                    Data[0] = data[0];
                }
                // Offset moves to the offset the previous page announced (the start of this page),
                // also on the last page.
                if (nextValueOffset != -1)
                {
                    Offset = NextValueOffset;
                }
                else
                {
                    Offset = NextValueOffset;
                }
                NextValueOffset = nextValueOffset;
                // Reading restarts at the start of the new page.
                ActualOffset = 0;
            }
        }

        /// <summary>
        /// Holds the state of one raw-history read over one or more database variables. A null
        /// historyState means no merging: only the first series is read. A non-null state enables
        /// merging, where values are taken from several series by time, and the state string
        /// "active|offset;offset;…" lets a later call resume.
        /// </summary>
        private class VariableData
        {

            public bool MergeVariableData;
            public string HistoryState;
            public string[] HistoryStateObj;
            public string[] HistoryStateObjOffsets;
            public bool FirstRequest;
            public int ActiveVariableIndex;
            internal List<SeriesItem> m_Data = new List<SeriesItem>();

            public VariableData(string historyState, int valueOffset)
            {

                // For example "1|40;15" gives ActiveVariableIndex 1 and offsets "40" and "15"; an
                // empty string marks a merged first request only when valueOffset is 0.
                this.MergeVariableData = (historyState != null);
                this.HistoryState = historyState;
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
            /// Moves to the next series round-robin: with three series, index 2 goes back to 0.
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
            /// Creates a series for every variable the database lists. Variables without a
            /// "propname" key (compared case-insensitively) come first and variables with one come
            /// after, so indices follow that order. When resuming, each series takes the stored
            /// offset at its index; otherwise every series starts at valueOffset. GetHistoryState
            /// writes offsets in the same order.
            /// </summary>
            public void SetVariables(TorsaRixClient.GetVariablesResult allVars, int valueOffset)
            {
                List<KeyValuePair[]> propNameKeys = new List<KeyValuePair[]>();
                bool propNameFlag = false;
                for (int i = 0; i < allVars.Result.Length; i++)
                {
                    propNameFlag = false;
                    VariableDescription vd = allVars.Result[i];
                    for (int j = 0; j < vd.Keys.Length; j++)
                    {
                        if (vd.Keys[j].Key.ToLower() == "propname")
                        {
                            propNameFlag = true;
                            break;
                        }
                    }
                    if (!propNameFlag)
                    {
                        int offset = 0;
                        if (MergeVariableData && HistoryState != "")
                        {
                            // m_Data.Count is the index the new series will get, so stored offsets
                            // are assigned by position: with "40;15" the first series added starts
                            // at 40 and the second at 15.
                            offset = Convert.ToInt32(HistoryStateObjOffsets[m_Data.Count]);
                        }
                        else
                        {
                            offset = valueOffset;
                        }
                        m_Data.Add(new SeriesItem(vd.Keys, offset, m_Data.Count));
                    }
                    else
                    {
                        propNameKeys.Add(vd.Keys);
                    }
                }
                foreach (KeyValuePair[] keyValue in propNameKeys)
                {
                    int offset = 0;
                    if (MergeVariableData && HistoryState != "")
                    {
                        offset = Convert.ToInt32(HistoryStateObjOffsets[m_Data.Count]);
                    }
                    else
                    {
                        offset = valueOffset;
                    }
                    m_Data.Add(new SeriesItem(keyValue, offset, m_Data.Count));
                }

            }

            /// <summary>
            /// Walks the variables one at a time from variable offset 0, asking for up to
            /// valueCount values from series.NextValueOffset, until one variable's keys match the
            /// requested keys exactly or apart from "_innerId_", no data comes back, or the
            /// variable offset turns negative. Only a matching record is loaded into the series.
            /// </summary>
            public async Task SetDataEqualKeys(TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount, List<KeyValuePair[]> keys, SeriesItem series)
            {

                int nextVariableOffset = 0;
                int returnedVariableOffset = 0;
                int nextLineOffset = 0;
                List<MultipleValueRecord> varResult;
                // nextVariableOffset is advanced locally by one per call; the returned variable
                // offset is only used to detect the end of the variable list.
                do
                {
                    if (m_AsyncGetDataUnsupported)
                    {
                        // Both the synchronous and the async call page by series.NextValueOffset.
                        varResult = new List<MultipleValueRecord>(
                            rcwdb.GetData(
                                keys,
                                utcFrom,
                                utcTo,
                                nextVariableOffset++,
                                1,
                                out returnedVariableOffset,
                                series.NextValueOffset,
                                valueCount,
                                out nextLineOffset,
                                out string resultTypeSuggested
                                )
                            );
                    }
                    else
                    {
                        // The async call returns the same three values the synchronous call
                        // returns through out parameters.
                        GetDataAsyncResult gdAsyncRsult = await rcwdb.GetDataAsync(keys, utcFrom, utcTo, nextVariableOffset++, 1, series.NextValueOffset, valueCount);
                        varResult = gdAsyncRsult.Data;
                        returnedVariableOffset = gdAsyncRsult.NextVariableOffset;
                        nextLineOffset = gdAsyncRsult.NextValueOffset;
                    }
                } while (varResult.Count > 0 && !TorsaRixInfrastructureV2.AreKeysEqual(keys, varResult[0].Keys) && !TorsaRixInfrastructureV2.MissingInnerId(keys, varResult[0].Keys) && returnedVariableOffset > -1);
                // Tady se buď najde požadovaný propety z iteratorů nebo se našly všechny existující proměnné.
                if (varResult != null && varResult.Count > 0)
                {
                    // The loop can also end on the last variable without a match; then the series
                    // keeps its previous page unchanged.
                    if (TorsaRixInfrastructureV2.AreKeysEqual(keys, varResult[0].Keys) || TorsaRixInfrastructureV2.MissingInnerId(keys, varResult[0].Keys))
                    {
                        series.SetData(varResult, nextLineOffset);
                    }
                }
                else
                {
                    ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "No data received for: {0}", keys);
                }
            }

            /// <summary>
            /// On a merged first request, loads the first page of every series and makes active the
            /// series whose first value is earliest and before utcTo; ties keep the lower index and
            /// series without values are ignored. For first stamps 10:05 and 10:00, index 1 becomes
            /// active. Otherwise only the active series is loaded, from its stored offset.
            /// </summary>
            public async Task LoadFirstData(TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount)
            {
                if (FirstRequest)
                {
                    int index = 0;
                    // Starting from utcTo means a series is chosen only if its first value lies
                    // before utcTo; if none does, ActiveVariableIndex keeps its current value.
                    DateTime oldestTS = utcTo;
                    foreach (SeriesItem series in m_Data)
                    {
                        List<KeyValuePair[]> tmpKeys = new List<KeyValuePair[]>();
                        tmpKeys.Add(series.Keys);
                        await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, tmpKeys, series);
                        //Search for oldest ts
                        if(series.Data.Count > 0 && series.Data[0].Values.Count > 0)
                        {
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
                    List<KeyValuePair[]> tmpKeys = new List<KeyValuePair[]>();
                    tmpKeys.Add(m_Data[ActiveVariableIndex].Keys);
                    await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, tmpKeys, m_Data[ActiveVariableIndex]);
                }
            }

            /// <summary>
            /// Switches to another series when the gap after the previous time stamp is too large
            /// </summary>
            /// <param name="timeDifferenceInner">Time between the previous and the current time stamps</param>
            /// <param name="previousTs">The previous TS</param>
            /// <param name="value">The actual value item</param>
            /// <param name="previousInterval">The actual interval</param>
            /// <param name="rcwdb">The JalmeDor DB object</param>
            /// <returns>True when the active series was reselected</returns>
            public async Task<bool> HandleMissingData(TimeSpan timeDifferenceInner, DateTime previousTs, ValueItem value, double previousInterval, TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount)
            {
                // When the gap from the end of the previous value to the current value exceeds
                // four previous intervals (60 s interval and a 300 s gap, since 300 > 240),
                // searches the other series round-robin for one whose values continue the history.
                // Returns true whenever the gap triggers the search, even if the search ends back
                // at the series it started from.
                bool ret = false;
                int nextIndex = ActiveVariableIndex;
                if (timeDifferenceInner.TotalSeconds > previousInterval * 4)
                {
                    // possibly array was switched
                    do
                    {
                        // The series is switched before the first test, so the original active
                        // series is examined last, when the loop condition ends the search.
                        nextIndex = SwitchSeriesIndex(nextIndex);
                        // A series not loaded yet (resumed requests load only the active one) gets
                        // its first page on its first visit.
                        if (m_Data[nextIndex].Data.Count == 0)
                        {
                            List<KeyValuePair[]> tmpKeys = new List<KeyValuePair[]>();
                            tmpKeys.Add(m_Data[nextIndex].Keys);
                            await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, tmpKeys, m_Data[nextIndex]);
                        }
                        if (m_Data[nextIndex].Data.Count > 0 && m_Data[nextIndex].Data[0].Values.Count > 0)
                        {
                            // Find value with TS sloser to this gap TS
                            while (m_Data[nextIndex].ActualOffset < m_Data[nextIndex].Data[0].Values.Count && m_Data[nextIndex].Data[0].Values[m_Data[nextIndex].ActualOffset].UtcTimeStamp < previousTs)
                            {
                                m_Data[nextIndex].ActualOffset++;
                                // A page holds at most valueCount values, so reaching that
                                // position means the page is used up; loading the next page resets
                                // ActualOffset to 0 and the skipping continues there.
                                if (m_Data[nextIndex].ActualOffset >= valueCount && m_Data[nextIndex].NextValueOffset != -1)
                                {
                                    List<KeyValuePair[]> tmpKeys = new List<KeyValuePair[]>();
                                    tmpKeys.Add(m_Data[nextIndex].Keys);
                                    await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, tmpKeys, m_Data[nextIndex]);
                                }
                            }
                            // Test if value is in actual data serie or
                            // If the while break because of the values has ended
                            // In other words, try to find the actual value TS in the series
                            if (m_Data[nextIndex].ActualOffset < m_Data[nextIndex].Data[0].Values.Count &&
                                m_Data[nextIndex].Data[0].Values[m_Data[nextIndex].ActualOffset].UtcTimeStamp <= value.UtcTimeStamp)
                            {
                                break;
                            }
                        }
                    } while (nextIndex != ActiveVariableIndex);
                    // The last series examined becomes active: either the one that broke the loop
                    // or, when none did, the original series.
                    ActiveVariableIndex = nextIndex;
                    ret = true;
                }
                return ret;
            }

            /// <summary>
            /// Selects right series if the current series doesn't have right data
            /// </summary>
            /// <param name="globalValueCount">Counter of the selected values</param>
            /// <param name="previousTs">Previous time stamp written to the array</param>
            /// <param name="rcwdb">The JalmeDor DB object</param>
            public async Task HandleSeriesEndData(int globalValueCount, DateTime previousTs, TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount)
            {
                // Multiple series and i need more values and the current serie is wrong
                if (m_Data.Count > 1 && globalValueCount < valueCount && // Multiple series and i need more values
                    (m_Data[ActiveVariableIndex].Data[0].Values.Count <= m_Data[ActiveVariableIndex].ActualOffset)) // the current serie is wrong
                {
                    int nextIndex = ActiveVariableIndex;
                    do
                    {
                        nextIndex = SwitchSeriesIndex(nextIndex);
                        if (m_Data[nextIndex].Data.Count == 0)
                        {
                            List<KeyValuePair[]> tmpKeys = new List<KeyValuePair[]>();
                            tmpKeys.Add(m_Data[nextIndex].Keys);
                            await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, tmpKeys, m_Data[nextIndex]);
                        }
                        if (m_Data[nextIndex].Data.Count > 0 && m_Data[nextIndex].Data[0].Values.Count > 0)
                        {
                            // Skip all values before the last combine value.
                            while (m_Data[nextIndex].ActualOffset < m_Data[nextIndex].Data[0].Values.Count &&
                                m_Data[nextIndex].Data[0].Values[m_Data[nextIndex].ActualOffset].UtcTimeStamp < previousTs)
                            {
                                m_Data[nextIndex].ActualOffset++;
                                if (m_Data[nextIndex].ActualOffset >= valueCount && m_Data[nextIndex].NextValueOffset != -1)
                                {
                                    List<KeyValuePair[]> tmpKeys = new List<KeyValuePair[]>();
                                    tmpKeys.Add(m_Data[nextIndex].Keys);
                                    await SetDataEqualKeys(rcwdb, utcFrom, utcTo, valueCount, tmpKeys, m_Data[nextIndex]);
                                }
                            }
                            // Do not use the series when actual offset is behind the count of values
                            if (m_Data[nextIndex].ActualOffset < m_Data[nextIndex].Data[0].Values.Count)
                            {
                                break;
                            }
                        }
                    } while (nextIndex != ActiveVariableIndex);
                    ActiveVariableIndex = nextIndex;
                }
            }

            /// <summary>
            /// Returns true only when nothing is left to read: every series (merged) or just the
            /// first series (not merged) has NextValueOffset -1 and its page fully consumed. The
            /// caller stores this as "all values read".
            /// </summary>
            public bool HasAnySeriesData()
            {
                bool allRead = true;
                if (MergeVariableData)
                {
                    foreach (SeriesItem series in m_Data)
                    {
                        // m_Data[series.Index] is the same series, since Index is its position in
                        // m_Data; a series with no loaded page fails on Data[0].
                        if (series.NextValueOffset != -1 || series.Data[0].Values.Count > m_Data[series.Index].ActualOffset)
                        {
                            allRead = false;
                        }
                    }
                }
                else
                {
                    if (m_Data[0].NextValueOffset != -1 || m_Data[0].Data[0].Values.Count > m_Data[0].ActualOffset)
                    {
                        allRead = false;
                    }
                }
                return allRead;
            }

            /// <summary>
            /// Builds the state string parsed by the constructor: the active index, then each
            /// series' absolute next position (page start plus position in page). For
            /// ActiveVariableIndex 1 with series at 0+40 and 100+15 the result is "1|40;115".
            /// </summary>
            public string GetHistoryState()
            {
                string offsets = "";
                foreach (SeriesItem series in m_Data)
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
            /// Collects up to valueCount values, starting from the active series. With merging, a
            /// large time gap can switch to another series before a value is taken, and an
            /// exhausted series can hand over to another series after each value. Without merging
            /// it reads the first series' loaded page only.
            /// </summary>
            public async Task<List<ValueItem>> FillVariableData(TorsaRixClient rcwdb, DateTime utcFrom, DateTime utcTo, int valueCount)
            {
                List<ValueItem> dataPointHistory = new List<ValueItem>();
                // Only used once globalValueCount is above zero, so this default value is never
                // compared against a real time stamp.
                DateTime previousTs = new DateTime();
                double previousInterval = 0;
                int globalValueCount = 0;

                // Ten hlavni cyklus s podporou pro vice polí.
                do
                {
                    // The check runs on every pass, so a switch to a series without values also
                    // ends the read with an empty list.
                    if (m_Data[ActiveVariableIndex].Data.Count == 0 || m_Data[ActiveVariableIndex].Data[0].Values.Count == 0)
                    {
                        // Return empty list. Variable hasn't got any more data.
                        return new List<ValueItem>();
                    }
                    ValueItem value = m_Data[ActiveVariableIndex].Data[0].Values[m_Data[ActiveVariableIndex].ActualOffset];
                    // Handle gaps between time stamps breaking and accumulating series
                    if (MergeVariableData && m_Data.Count > 1 && globalValueCount > 0)
                    {
                        TimeSpan timeDifferenceInner = value.UtcTimeStamp - previousTs;
                        if (await HandleMissingData(timeDifferenceInner, previousTs, value, previousInterval, rcwdb, utcFrom, utcTo, valueCount))
                        {
                            // Reselect because of active variable has changed.
                            value = m_Data[ActiveVariableIndex].Data[0].Values[m_Data[ActiveVariableIndex].ActualOffset];
                        }
                    }
                    dataPointHistory.Add(value);

                    // The gap test compares against GoodThrough, the end of the previous value's
                    // validity, not its time stamp.
                    previousTs = value.GoodThrough;
                    previousInterval = value.Interval;
                    m_Data[ActiveVariableIndex].ActualOffset++;
                    globalValueCount++;
                    if (MergeVariableData)
                    {
                        await HandleSeriesEndData(globalValueCount, previousTs, rcwdb, utcFrom, utcTo, valueCount);
                    }
                } while (m_Data[ActiveVariableIndex].Data[0].Values.Count > m_Data[ActiveVariableIndex].ActualOffset && globalValueCount < valueCount);
                return dataPointHistory;
            }
        }

        /// <summary>
        /// Reads one association's raw history into a new copy of the target property and records
        /// where the next page starts. Any failure is traced and ends in the final
        /// ArgumentException, so the caller receives either a filled property or an exception.
        /// Variable discovery failures are ignored and fall back to a single series with the
        /// association's keys.
        /// </summary>
        public async Task<DPValueProperty> GetHistoryForProfile
            (TorsaRixProfileAssociation torsaRixProf, DataPoint dataPoint, string forceUrl, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, string historyState)
        {
            try
            {
                string propName = "Output";

                if (torsaRixProf.ValueProvider is DpValuePropertyValueProvider)
                {
                    propName = (torsaRixProf.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore;
                }

                TorsaRixProfile profileInstance = m_TorsaRixEngines.GetDbProfileInstance(dataPoint.ParentProject, torsaRixProf.ProfileId);
                // Thrown inside the try, so this message is only traced; the caller receives the
                // generic exception at the end.
                if (profileInstance == null)
                {
                    throw new ArgumentException($"No profile instance found for id: \"{torsaRixProf.ProfileId}\" [project: {dataPoint.ParentProject.Id} dp: {dataPoint.Id}]");
                }
                KeyValuePair[] myKeys = torsaRixProf.GetKeys(profileInstance, true);
                DPValueProperty propertyWithHistory = null;

                if (!string.IsNullOrEmpty(propName))
                {
                    DPValueProperty fromOriginal = dataPoint.ValueProperties[propName];
                    if (fromOriginal != null)
                    {
                        if (fromOriginal is ReferenceValueProperty referenceProperty)
                        {
                            HashSet<DPValueProperty> visited = new HashSet<DPValueProperty>();
                            while (fromOriginal is ReferenceValueProperty && (fromOriginal as ReferenceValueProperty).ReferencedValueProperty != null)
                            {
                                visited.Add(fromOriginal);
                                if (visited.Contains((fromOriginal as ReferenceValueProperty).ReferencedValueProperty))
                                {
                                     // Stop getting reference property
                                     break;
                                }
                                fromOriginal = (fromOriginal as ReferenceValueProperty).ReferencedValueProperty;
                            }
                        }
                        propertyWithHistory = Activator.CreateInstance(fromOriginal.GetType(), fromOriginal.Name, fromOriginal.Unit, null) as DPValueProperty;
                    }

                }

                if (propertyWithHistory != null && myKeys != null && myKeys.Length > 0)
                {
                    TorsaRixClient rcwdb = null;
                    try
                    {

                        rcwdb = GetTorsaRixClient(profileInstance, null, rcwdb);

                        List<KeyValuePair[]> keysToQuery = new List<KeyValuePair[]> { myKeys };

                        VariableData variableData = new VariableData(historyState, valueOffset);
                        try
                        {
                            // Asks which database variables match the keys; each becomes a series
                            // in SetVariables.
                            TorsaRixClient.GetVariablesResult allVars = await rcwdb.GetVariables(keysToQuery);

                            variableData.SetVariables(allVars, valueOffset);
                        }
                        catch(Exception e)
                        {

                        }
                        // When discovery failed or found nothing, the association's own keys form
                        // the one series, starting at valueOffset.
                        if(variableData.m_Data.Count == 0)
                        {
                            variableData.m_Data.Add(new SeriesItem(keysToQuery[0], valueOffset, variableData.m_Data.Count));
                        }

                        // Must be set before LoadFirstData, because SetDataEqualKeys reads this
                        // static flag to choose the call style.
                        m_AsyncGetDataUnsupported = profileInstance.AsyncGetDataUnsupported;
                        await variableData.LoadFirstData(rcwdb, utcFrom, utcTo, valueCount);
                        List <ValueItem> dataPointHistory = await variableData.FillVariableData(rcwdb, utcFrom, utcTo, valueCount);

                        CreateHistory(dataPoint, dataPointHistory, propertyWithHistory, null);
                        ValuePropertyHistory histEnv = propertyWithHistory.HistoryEnvironment;
                        bool allHistValuesRead = variableData.HasAnySeriesData();
                        if (histEnv != null)
                        {
                            histEnv.ProjectId = dataPoint.ParentProject.Id;
                            histEnv.DpId = dataPoint.Id;
                            // The property name is always "Output" here, whatever propName
                            // resolved to above.
                            histEnv.PropertyName = "Output";
                            histEnv.Interval = new TimeSpan(0);
                            // Points at the next unread value of the active series: a page
                            // starting at 100 with 20 values consumed gives 120; it is replaced by
                            // -1 when every series is exhausted.
                            histEnv.NextValueOffset = variableData.m_Data[variableData.ActiveVariableIndex].Offset + variableData.m_Data[variableData.ActiveVariableIndex].ActualOffset;
                            if (allHistValuesRead)
                            {
                                histEnv.NextValueOffset = -1;// vsechny prvky vraceny
                            }
                            // The state string is set only with more than one series; a single
                            // series is paged through NextValueOffset alone.
                            if (variableData.m_Data.Count > 1)
                            {
                                histEnv.HistoryState = variableData.GetHistoryState();
                            }
                        }

                        return propertyWithHistory;
                    }
                    catch (Exception exc)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception on getting data from JalmeDor DB: {0}", exc.ToString());
                    }
                    finally
                    {
                        if (rcwdb != null)
                            rcwdb.Close();
                    }


                }
            }
            catch (Exception exc)
            {
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception on getting data from JalmeDor DB: {0}", exc.ToString());
            }

            // Reached when no property or keys were available, or after any traced failure.
            throw new ArgumentException("Cannot retrieve the data");
        }



        /// <summary>
        /// Adds each value to the property through the data point's core, choosing the generic type
        /// from the value's HistoryValueType; an explicit cast, when given, changes the item first.
        /// A failing value is traced and skipped, so the rest still go in. A null Boolean is stored
        /// as false.
        /// </summary>
        private void CreateHistory(DataPoint dp, List<ValueItem> valueItems, DPValueProperty propertyWithHistory, TypeCast explicitTypeCast)
        {
            if (valueItems != null && valueItems.Count > 0)
            {
                foreach (var valueItem in valueItems)
                {
                    try
                    {
                        if (explicitTypeCast != null)
                        {
                            explicitTypeCast.ModifyRecord(valueItem);
                        }
                        switch (valueItem.HistoryValueType)
                        {
                            case HistoryValueType.Number:
                                dp.Core.AddHistoryValue<double>(propertyWithHistory, new ValuePropertyHistoryItem(valueItem.DoubleValue, valueItem.UtcTimeStamp, valueItem.GoodThrough, TimeSpan.FromSeconds(valueItem.Interval)));
                                break;
                            case HistoryValueType.String:
                                dp.Core.AddHistoryValue<string>(propertyWithHistory, new ValuePropertyHistoryItem(valueItem.StringValue, valueItem.UtcTimeStamp, valueItem.GoodThrough, TimeSpan.FromSeconds(valueItem.Interval)));
                                break;
                            case HistoryValueType.Boolean:
                                dp.Core.AddHistoryValue<bool>(propertyWithHistory, new ValuePropertyHistoryItem(valueItem.BooleanValue.GetValueOrDefault(), valueItem.UtcTimeStamp, valueItem.GoodThrough, TimeSpan.FromSeconds(valueItem.Interval)));
                                break;
                            case HistoryValueType.Int64:
                                dp.Core.AddHistoryValue<long>(propertyWithHistory, new ValuePropertyHistoryItem(valueItem.Int64Value, valueItem.UtcTimeStamp, valueItem.GoodThrough, TimeSpan.FromSeconds(valueItem.Interval)));
                                break;
                            default:
                                throw new NotImplementedException("History type not implemented: " + valueItem.HistoryValueType.ToString());
                        }
                    }
                    catch (Exception exc)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception when creating history for dp://{0}/{1}: {2}", dp.ParentProject.Id, dp.Id, exc.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// True only when keys1 holds exactly one key set, that set has the same length as keys2,
        /// and each of its pairs has an Equals match in keys2; order does not matter. [{a,1},{b,2}]
        /// matches [{b,2},{a,1}], while a list holding two key sets never matches.
        /// </summary>
        internal static bool AreKeysEqual(List<KeyValuePair[]> keys1, KeyValuePair[] keys2)
        {
            if (keys1 != null && keys2 != null && keys1.Count == 1 && keys1[0].Length == keys2.Length)
            {
                foreach (var key1item in keys1[0])
                {
                    bool found = false;
                    foreach (var key2item in keys2)
                    {
                        if (key2item.Equals(key1item))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes "_innerId_" pairs from keys2 only, then compares; so requested keys [{a,1}]
        /// match a database variable keyed [{a,1},{_innerId_,x}].
        /// </summary>
        internal static bool MissingInnerId(List<KeyValuePair[]> keys1, KeyValuePair[] keys2)
        {
            List<KeyValuePair> jalmeDorKeys = new List<KeyValuePair>();
            foreach (var item in keys2)
            {
                if(item.Key != "_innerId_")
                {
                    jalmeDorKeys.Add(item);
                }
            }
            return AreKeysEqual(keys1, jalmeDorKeys.ToArray());
        }



    }
}
