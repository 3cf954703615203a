/*
 * Persists and restores the current values of a project's data points, and loads and reloads
 * projects in the kernel. SaveDataPointCurrentValuesPartsAsync serializes values to XML and writes
 * a full, differential or incremental file, depending on the DataxMode setting and the time since
 * the last full save. It also removes files that the new write supersedes. LoadProjects reads the
 * project collection from storage, applies startup run commands, checks group layout when domains
 * are used, and hooks implicit-domain getters into permission tags. Startup loading and
 * ReloadProjectData then read each project's data, keep the licence data point count in step,
 * update diagnostics and notify modules through ProjectChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Server.Kernel;
using System.IO;
using RALROVO.Core.Configuration;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Json;
using RALROVO.Core.Persistence.Xml;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.Core.Extensions;
using System.Diagnostics;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Access;
using RALROVO.Core.Ntp;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Collections;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Kernel.Rights;
using System.ServiceModel;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server.Data
{
    public partial class KernelData
    {
        #region Data saving helpers

        /// <summary>
        /// Saves in DataX in incremental chunks throught 'dataxPartInfo'.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <param name="dataVersion">The version of data.</param>
        /// <param name="dps">The data points that should be saved.</param>
        /// <param name="serializeAlarms">Serialize alarms.</param>
        /// <param name="dataxPartInfo">Information about file part saving.</param>
        internal async System.Threading.Tasks.Task<ProjecDataxPartInfo> SaveDataPointCurrentValuesPartsAsync(
            Guid projectId,
            string dataVersion,
            RALROVO.SCADA.Shared.Data.DataPoint[] dps,
            string outputFileExtension,
            ProjecDataxPartInfo dataxPartInfo,
            bool serializeProperties,
            bool serializeAlarms,
            bool serializeBlocks,
            bool serializePendingActions)
        {
            // A null array writes nothing and returns the part info unchanged, so LastSize and the
            // timestamps keep their previous values.
            if (dps == null)
            {
                return dataxPartInfo;
            }
            var isFullDatax = false;
            // DataxMode is clamped to 0..2. Mode 0 always writes a full file, mode 1 writes
            // differentials against the last full save, and mode 2 writes incrementals against the
            // previous incremental save.
            var dataxMode = AppSettingsGetter.GetInt32("DataxMode", 0, 0, 2);

            dataxPartInfo.LastSize = null; // existuje fukncionalita, která dává vždy příležitost
                                           // pro DataxUpdate, tady bude rozhodnuto, zda se zapíše
            if (dataxPartInfo.LastMode != dataxMode)
            {
                dataxPartInfo.LastFullTimeStamp = null;
                dataxPartInfo.LastMode = dataxMode;
            }

            using (var ms = new System.IO.MemoryStream(1024))
            {
                var dpValues = new DataPointValues(projectId, dataVersion, DateTime.UtcNow, dps, null);
                // These flags are passed to the XML serializer through its parameter bag. Only the
                // names are set here; their effect depends on how the DataPointValues
                // serialization reads them.
                var sm = new SerializationParameters();
                sm.SetData("serProps", serializeProperties);
                sm.SetData("serAlarms", serializeAlarms);
                sm.SetData("serBlocks", serializeBlocks);
                sm.SetData("serPendActs", serializePendingActions);
                sm.SetData("SerOnlyValues", true);
                sm.SetData("OmitExcluvive", true);
                sm.SetData("OmitDefinitionProps", true);
                var incrementalCount = 0;
                // A full save is chosen when no full file has been written yet, when the mode is
                // 0, or when the full period has elapsed. The period defaults to 30 minutes and is
                // clamped to 1..1440. For example, with a full save at 10:00 and the default
                // period, a call at 10:31 writes a full file again, while a call at 10:20 writes a
                // partial one.
                if (dataxPartInfo.LastFullTimeStamp == null
                        || dataxPartInfo.LastMode == 0
                        || dataxPartInfo.LastFullTimeStamp?.AddMinutes(AppSettingsGetter.GetInt32("DataxFilesFullPeriodMinutes", 30, 1, 60 * 24)) < DateTime.UtcNow)
                {
                    dataxPartInfo.LastFullTimeStamp = DateTime.UtcNow;
                    isFullDatax = true;
                    // Starting a new full cycle resets the incremental counter, so the first
                    // incremental file after it gets index 0.
                    dataxPartInfo.IncrementalCount = 0;
                }
                else if (dataxPartInfo.LastMode == 1)
                {
                    // In differential mode the cut-off stays at the last full save, so each
                    // differential covers everything since that full file.
                    sm.SetData("serDataxDTFilter", dataxPartInfo.LastFullTimeStamp.Value);
                }
                else if (dataxPartInfo.LastMode == 2)
                {
                    // In incremental mode the cut-off is the previous incremental save, or the
                    // full save if no incremental has been written yet. The counter is raised
                    // before the file name is built: after a full save it goes from 0 to 1 and the
                    // file gets suffix _0.
                    if (dataxPartInfo.LastIncrementalTimeStamp != null)
                    {
                        sm.SetData("serDataxDTFilter", dataxPartInfo.LastIncrementalTimeStamp.Value);
                    }
                    else
                    {
                        sm.SetData("serDataxDTFilter", dataxPartInfo.LastFullTimeStamp.Value);
                    }
                    dataxPartInfo.IncrementalCount++;
                    dataxPartInfo.LastIncrementalTimeStamp = DateTime.UtcNow;
                }

                // The mode and counter are copied into locals here, and the branch below uses
                // these copies to pick the file name.
                var lastDataxMode = dataxPartInfo.LastMode;
                incrementalCount = dataxPartInfo.IncrementalCount;

                new RalrovoXmlSerializer(ms)
                {
                    SerializationParameters = sm
                }.WriteRoot("http://dev.vendor.example/scada/datapoints", "values", dpValues);

                var content = new ScadaContentSave(ms);
                // LastSize records the serialized byte count. It is set only when a write actually
                // happens, because it was nulled at the start of the method.
                dataxPartInfo.LastSize = ms.Length;
                var VacuumParams = new RALROVO.SCADA.ProjectStorage.Shared.VacuumParams { KeepNumber = 0 };
                var options = new Shared.Persistence.Storage.SaveFileOptions { VacuumParams = VacuumParams };


                // Only the name of the plain project file is kept. It lets the full-save cleanup
                // skip the file it has just written.
                ScadaDataId dataxId = ScadaDataId.ForProjectFile(projectId, outputFileExtension);
                var originalFileName = dataxId.Name;

                var dfo = new Shared.Persistence.Storage.DeleteFilesOptions();
                dfo.VacuumParams.DropRecordOnDelete = true;

                // With the name cleared, the search is not limited to the single full file and
                // returns every file found for this identifier, including ones marked deleted. It
                // runs before any save, so a file written in this call is never in the result and
                // cannot be deleted by the loops below.
                dataxId.Name = null;
                var f = await m_Kernel.Storage.FindFilesAsync(dataxId, new FindFilesOptions() { FindAlsoDeletedFiles = true });

                // A full save overwrites the plain file and then deletes every other file the
                // search returned, including differentials and incrementals, because the new full
                // file supersedes them.
                if (isFullDatax)
                {
                    // Save file [.datax]
                    await m_Kernel.Storage.SaveFileAsync(ScadaDataId.ForProjectFile(projectId, outputFileExtension), content, options);
                    // Delete all other datax files.
                    try
                    {
                        // A failed delete is only logged as a warning and ends the cleanup loop.
                        // The new file has already been saved, so the remaining old files simply
                        // stay until a later cleanup.
                        foreach (var item in f.FoundFiles)
                        {
                            if (item.Key.Name != originalFileName)
                            {
                                dataxId.Name = item.Key.Name;
                                await m_Kernel.Storage.DeleteFilesAsync(dataxId, dfo);
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, $"Deleting '{outputFileExtension}' files for project {projectId} error! {x.Message}");
                    }
                }
                else if (lastDataxMode == 1)
                {
                    // Save file [.datax.<timestamp>.diff]
                    await m_Kernel.Storage.SaveFileAsync(ScadaDataId.ForProjectFileWithSuffix(projectId, outputFileExtension, DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ", System.Globalization.CultureInfo.InvariantCulture) + m_DataxFileModeDifferential), content, options);
                    // Delete all other differential and incremental datax files.
                    try
                    {
                        foreach (var item in f.FoundFiles)
                        {
                            if (item.Key.Name.Contains(m_DataxFileModeDifferential)
                                || item.Key.Name.Contains(m_DataxFileModeIncremental))
                            {
                                dataxId.Name = item.Key.Name;
                                await m_Kernel.Storage.DeleteFilesAsync(dataxId, dfo);
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, $"Deleting {outputFileExtension}-diff files for project {projectId} error! {x.Message}");
                    }
                }
                else
                {
                    // Save file [.datax.<timestamp>_<n>.incr]
                    await m_Kernel.Storage.SaveFileAsync(
                        ScadaDataId.ForProjectFileWithSuffix(projectId, outputFileExtension,
                                    DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ", System.Globalization.CultureInfo.InvariantCulture) + "_" + (incrementalCount - 1) + m_DataxFileModeIncremental),
                        content, options);
                }
            }
            return dataxPartInfo;
        }


        #endregion Data saving helpers

        #region Data loading helpers

        /// <summary>
        /// Returns the deserialized collection, or null when the stream is null or reading fails.
        /// Read errors are logged rather than thrown, so callers must check for null. The
        /// implicit-domain getter is passed to the reader so items can resolve a domain lazily.
        /// </summary>
        private static DataPointsCollection LoadDataPointsFromStream(Stream dataStream, string projectNameUsedForLog, Func<string> getImplicitDomain, string dataPartName = null)
        {
            var partNameMsg = dataPartName == null ? string.Empty : $"part '{dataPartName}'";

            if (dataStream != null)
            {
                try
                {
                    DateTime dt = DateTime.UtcNow;
                    var reader = new RalrovoXmlSerializer(dataStream);
                    reader.SerializationParameters.SetData("PO-ImplDom", getImplicitDomain);
                    var dataPointsCollection = reader.ReadRoot<DataPointsCollection>("http://dev.vendor.example/scada/datapoints", "data");
                    // The log records the load duration in seconds, rounded to two decimals.
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Data{0} of project '{1}' loaded in {2}s", partNameMsg, projectNameUsedForLog, Math.Round((DateTime.UtcNow - dt).TotalSeconds, 2));
                    // DataPartName is set after deserialization so the returned collection
                    // remembers which part it came from; it is null for an unnamed load.
                    dataPointsCollection.DataPartName = dataPartName;
                    return dataPointsCollection;
                }
                catch (Exception ex)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Data{0} of project '{1}' cannot be loaded: {2}", partNameMsg, projectNameUsedForLog, ex.GetMessages(true));
                }
            }
            return null;
        }

        #endregion Data loading helpers

        #region Project loading and reloading

        /// <summary>
        /// Intended to run once at startup. It fills the project and active-project lists, loads
        /// each project's data synchronously and rebuilds the project dictionary at the end. A null
        /// collection from LoadProjects means configuration could not be read, and startup is
        /// aborted with an exception.
        /// </summary>
        public void LoadProjects_CalledDuringInitializationOnly()
        {
            m_Projects_ReqKernelProjectDataLock = LoadProjects(m_Kernel);
            if (m_Projects_ReqKernelProjectDataLock != null)
            {
                foreach (var p in m_Projects_ReqKernelProjectDataLock.Projects)
                {
                    m_ActiveProjects_ReqKernelProjectDataLock.Add(p);
                    var pd = m_Kernel.DiagScada.Projects[p.Id];
                    try
                    {
                        // Startup always loads both properties and alarms from the stored data
                        // file.
                        var options = new LoadDataxOptions { loadProps = true, loadAlarms = true };
                        // The async load is blocked on with Result, so this loop handles one
                        // project at a time.
                        var r = this.LoadDataPointsFromPersistentStoreAsync(p.Id, p.Name, p.Domain, options).Result;
                        if (r.Status == ProjectDataStatus.LoadedOk)
                        {
                            // Licence usage is added before the collection is attached. If
                            // attaching throws, the same count is removed again before the
                            // exception propagates, which keeps the licence statistics unchanged
                            // on failure.
                            m_Kernel.LicensingAddNewDps_CalledFromAllPossibleLocks_DoNotLockAnythingElse_ExceptTheLicenseStatsLock(r.DataPointsCollection.DpCount);
                            try
                            {
                                p.SetDataPointCollection(r.DataPointsCollection, ProjectDataStatus.LoadedOk, pd);
                            }
                            catch (Exception ex)
                            {
                                m_Kernel.LicensingRemoveDps_CalledFromAllPossibleLocks_DoNotLockAnythingElse_ExceptTheLicenseStatsLock(r.DataPointsCollection.DpCount);
                                throw new Exception(string.Concat("Initialization of data points failed."), ex);
                            }
                            pd.LoadDataStatus = DiagProjectLoadStatus.OK;
                            // DateTime.MaxValue is used as the time limit for the module
                            // notification at startup.
                            var pc = new ProjectChangeParams(ProjectChangeType.NewProjectLoaded, p, m_Kernel, DateTime.MaxValue, pd);
                            m_Kernel.ProjectChange(pc);
                        }
                        else
                        {
                            // If loading did not succeed, the project keeps no collection and
                            // records the returned status. The project is also marked failed in
                            // diagnostics, but it stays in the active list.
                            p.SetDataPointCollection(null, r.Status, pd);
                            pd.LoadDataStatus = DiagProjectLoadStatus.Failed;
                            pd.SetStatus(DiagStatus.Error, null, "Loading data failed. " + r.Status.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Cannot load data of project '{0}'. Error: {1}", p.Name, ex.ToString());
                        p.SetDataPointCollection(null, ProjectDataStatus.Error, pd);
                        pd.LoadDataStatus = DiagProjectLoadStatus.Failed;
                        pd.SetStatus(DiagStatus.Error, ex, "Loading data failed.");
                    }
                }
            }
            else
            {
                throw new ArgumentException("Invalid configuration of projects.");
            }

            UpdateProjectDictionary_ReqKernelProjectDataLock();
        }

        /// <summary>
        /// Static so it can also serve single-project loads via options. A null kernel yields null,
        /// which startup treats as invalid configuration. The storage call is blocked on
        /// synchronously.
        /// </summary>
        public static ProjectCollection LoadProjects(KernelImplementation kernel, LoadProjectsOptions options = default(LoadProjectsOptions))
        {
            if (kernel != null)
            {
                var l = kernel.Storage.LoadProjectsAsync(options).Result;

                // ExecutionConfiguration
                kernel.Data.m_ProjectBehaviors = l.ProjectBehaviors;
                foreach (var p in l.Projects.Projects)
                {
                    // A project without an execution configuration in the behaviors collection
                    // starts with RunCommand.Stop; otherwise its startup run command is applied.
                    var executionConfiguration = l.ProjectBehaviors[p.Id];
                    p.SetRunCommand(executionConfiguration != null ? executionConfiguration.StartupRunSettings.RunCommand : RunCommand.Stop);
                }

                // The group layout rules are enforced only when at least one project has a
                // non-empty domain. In that case groups must be flat and hold at most one project
                // each.
                if (l.Projects.Projects.Any(o => !string.IsNullOrEmpty(o.Domain)))
                {
                    ThrowIfSubGroupsExist(l.Projects.ProjectGroups);
                    ThrowIfMoreProjectsExistInSingleGroup(l.Projects.ProjectGroups);
                }

                // Getters are attached for every group regardless of whether domains are used;
                // each getter reads the project's domain lazily by id.
                SetImplicitDomainFuncForAllGroups(kernel, l.Projects.ProjectGroups);

                return l.Projects;
            }
            return null;
        }

        private static void ThrowIfSubGroupsExist(List<TaggableGroup<TaggableProjectItem>> projectGroups)
        {
            // Any group whose SubGroups sequence is non-empty fails the whole load.
            if (projectGroups.Any(o => o.SubGroups != null && o.SubGroups.Count<TaggableGroup<TaggableProjectItem>>() > 0))
            {
                throw new Exception("If some projects have set a domain, then projectGroups must not contain any subGroups.");
            }
        }

        private static void ThrowIfMoreProjectsExistInSingleGroup(List<TaggableGroup<TaggableProjectItem>> projectGroups)
        {
            // A group listing two or more projects fails the load; a group with none or one
            // passes.
            if (projectGroups.Any(o => o.SimpleElements != null && o.SimpleElements.Count<TaggableProjectItem>() > 1))
            {
                throw new Exception("If some projects have set a domain, then elements in projectGroups can contain only one project.");
            }
        }

        /// <summary>
        /// For each group, the first simple element's project supplies the domain getter. The
        /// getter is attached to the group's own tags and to that element's tags. Groups with no
        /// project are skipped.
        /// </summary>
        private static void SetImplicitDomainFuncForAllGroups(KernelImplementation kernel, List<TaggableGroup<TaggableProjectItem>> projectGroups)
        {
            foreach (var item in projectGroups)
            {
                var p = item.SimpleElements.FirstOrDefault()?.Project;
                if (p != null)
                {
                    var getImplicitDomain = kernel.CreateProjectGetter(p.Id, o => o.Domain);
                    SetImplicitDomainFuncForAllTags(item.Tags, getImplicitDomain);
                    SetImplicitDomainFuncForAllTags(item.SimpleElements.FirstOrDefault()?.Tags, getImplicitDomain);
                }
            }
        }

        private static void SetImplicitDomainFuncForAllTags(IEnumerable<ITag> tags, Func<string> getImplicitDomain)
        {
            // Only PermissionCollectionTag entries are considered, and a null tag list is accepted
            // and does nothing. Null tags, assignments and permission owners are skipped
            // individually.
            var pcts = tags?.Where(t => t is PermissionCollectionTag).Select(t => t as PermissionCollectionTag);
            if (pcts != null)
            {
                foreach (var pct in pcts)
                {
                    if (pct?.Assignments != null)
                    {
                        foreach (var p in pct.Assignments)
                        {
                            p?.PermissionOwner?.SetImplicitDomainFunc(getImplicitDomain);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the stored data points of a loaded project inside a project call that checks
        /// edit-data rights. On success it invalidates rights caches, notifies modules and records
        /// an event. On failure it reverts licence usage, records an error event and rethrows. The
        /// ctx string always names the current step, so error messages show which stage failed.
        /// </summary>
        internal void ReloadProjectData(ScadaConnectedPrincipalState principalState, Guid projectId, bool acceptingNewDataMode, DeleteDataxOptions deleteDataxOptions, DateTime timeLimitUtc)
        {
            var identity = principalState?.Principal?.Identity;
            var ctx = "Reloading project data";
            var addedDpCount = 0;
            var projectDiagnostics = m_Kernel.DiagScada.Projects[projectId];
            // The token source is created from the time remaining until timeLimitUtc.
            var ct = new CancellationTokenSource((timeLimitUtc - DateTime.UtcNow).OrDebug()).Token;

            try
            {
                SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, projectId, true, DelegateCallOrigin.Application,
                    (dataContext) =>
                    {
                        ctx = "Checking status of old project";
                        var project = m_Projects_ReqKernelProjectDataLock[projectId];
                        var projectInfo = m_ActiveProjects_ReqKernelProjectDataLock.Get(projectId, true);
                        LoadDataPointsResult dpr;

                        // Only a project already in the project list can be reloaded; otherwise
                        // the call fails with NoDataAccessible.
                        if (project == null)
                        {
                            throw new RALROVO.Core.Rest.RemoteData.ResponseException((int)GlobalResultCode.NoDataAccessible, GlobalResultCode.NoDataAccessible.ToString(), "Given project is not loaded.");
                        }

                        // The old project must pass CheckOldProjectIsStopped for the given
                        // acceptingNewDataMode before its data is replaced.
                        if (!CheckOldProjectIsStopped(projectInfo, acceptingNewDataMode))
                        {
                            throw new RALROVO.Core.Rest.RemoteData.ResponseException((int)GlobalResultCode.NoDataAccessible, GlobalResultCode.NoDataAccessible.ToString(), "Old project must be stopped first.");
                        }

                        // dpr is preset to Error with no collection, so the catch block below has
                        // a defined status even if loading throws before dpr is assigned.
                        dpr.Status = ProjectDataStatus.Error;
                        dpr.DataPointsCollection = null;
                        try
                        {
                            ctx = "Storing current count of DPs";
                            // The old count is taken before loading, so the licence check can
                            // compute the difference against the new count.
                            var oldProjectDpCount = GetOldProjectDpCount_ReqKernelProjectDataLock(project);

                            ctx = "Loading data of new project from storage";
                            // When the data file or its alarms are to be deleted, the matching
                            // part is not loaded from it, so the reloaded project starts without
                            // those stored values.
                            var options = new LoadDataxOptions { loadProps = !deleteDataxOptions.deleteDataX, loadAlarms = !deleteDataxOptions.deleteDataXAlarms };
                            dpr = this.LoadDataPointsFromPersistentStoreAsync(project.Id, project.Name, project.Domain, options).Result;
                            if (dpr.Status != ProjectDataStatus.LoadedOk)
                            {
                                throw new RALROVO.Core.Rest.RemoteData.ResponseException($"Failed to read data file. {dpr.Status}.");
                            }
                            var newDataPointsCollection = dpr.DataPointsCollection;

                            ctx = "Checking licence (count of datapoints)";
                            // addedDpCount holds what the licence check added. The outer catch
                            // gives it back if any later step fails.
                            addedDpCount = this.CheckLicenceForDpCount(oldProjectDpCount, newDataPointsCollection.DpCount);

                            projectDiagnostics.Reset(ScadaServerTraceSource.LoggerFactory);

                            ctx = "Initialization of data points";
                            // Diagnostics are reset before the new collection is attached, so
                            // messages from the previous data do not mix with the new ones.
                            project.SetDataPointCollection(newDataPointsCollection, dpr.Status, projectDiagnostics);

                            ctx = "Deleting wanted datax files in project";
                            // Files are deleted only after the new collection is in place. The
                            // async deletion is awaited synchronously inside the call.
                            DeleteDataxFiles(projectId, deleteDataxOptions).Wait();
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // On failure the project is left without data. If clearing
                                // succeeds, addedDpCount becomes 0, so the outer licence revert
                                // has nothing to undo; errors while clearing are swallowed so the
                                // original exception is rethrown.
                                project.SetDataPointCollection(null, dpr.Status, projectDiagnostics);
                                addedDpCount = 0;
                            }
                            catch
                            {
                                // ignored nested exception
                            }

                            projectDiagnostics.LoadDataStatus = DiagProjectLoadStatus.Failed;
                            projectDiagnostics.SetStatus(DiagStatus.Error, ex, $"Loading data failed ({ctx}).");
                            throw;
                        }
                        projectDiagnostics.LoadDataStatus = DiagProjectLoadStatus.OK;

                        // Invalidate project rights
                        ctx = "Invalidate project rights";
                        // Replacing the cache object drops all cached project rights, so they are
                        // recomputed against the reloaded data.
                        m_ProjectRights_ReqKernelProjectDataLock = new ProjectRightsCache();

                        // Invalidate datapoints rights
                        ctx = "Invalidate datapoints rights";
                        projectInfo.InvalidateDpRightTables();

                        // Update datapoints versions
                        ctx = "Update datapoints versions";
                        UserRightsChangesCache.GetInstance.EnforceChangeProjectDPRightsChangesHash(dataContext.ProjectId);

                        // Notify active plugins for this project about change
                        ctx = "Notifying modules";
                        // Modules receive the caller's time limit rather than an unlimited one.
                        var pc = new ProjectChangeParams(ProjectChangeType.ReloadedProjectData, project, m_Kernel, timeLimitUtc, projectDiagnostics);
                        m_Kernel.ProjectChange(pc);

                        // The event record is built by a delegate, so it is created only if the
                        // event system asks for it.
                        m_Kernel.EventSystemRegister.AddNewEvent(projectId, () => { return EventRecord.New(identity, "PROJECT_CONTROL", "Reloaded project data."); });

                    }
                ));
            }
            catch (Exception ex)
            {
                // RevertLicenceDpCount runs for any failure, including rights or stop-state checks
                // that happen before any licence change.
                RevertLicenceDpCount(addedDpCount);

                m_Kernel.EventSystemRegister.AddNewEvent(projectId, () => { return EventRecord.New(identity, "PROJECT_CONTROL_ERROR", "Reload project data error. {0} failed.", ctx); });

                // Response, unauthorized and known response exceptions reach the caller unchanged.
                // Anything else is logged as critical and wrapped in a ResponseException that
                // names the failed step.
                if (ex is RALROVO.Core.Rest.RemoteData.ResponseException ||
                    ex is UnauthorizedAccessException ||
                    ex is KnownResponseException)
                {
                    throw;
                }

                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, $"Reload project data error ({ctx} failed).\r\n{ex.ToString()}");
                throw new RALROVO.Core.Rest.RemoteData.ResponseException(ex, "{0} failed.", ctx);
            }
        }

        /// <summary>
        /// Loads only the requested project by filtering on its id. It returns null, with null
        /// groups, when storage does not contain that project. It throws when the collection has no
        /// project list or when the principal lacks edit-data rights.
        /// </summary>
        private Project LoadNewProject(ScadaConnectedPrincipalState principalState, Guid projectId, out IList<TaggableGroup<TaggableProjectItem>> projectGroups)
        {
            var result = LoadProjects(m_Kernel, new LoadProjectsOptions() { ProjectIdFilter = projectId });
            if (result?.Projects == null)
            {
                throw new Exception("ProjectCollection.Projects is null.");
            }

            var project = result.Projects.FirstOrDefault(o => o.Id == projectId);

            if (project == null)
            {
                projectGroups = null;
                return null;
            }

            // Only groups whose simple elements include this project are kept. The effective
            // rights below are computed from these groups alone.
            projectGroups = result.ProjectGroups.Where(o => o.SimpleElements.FirstOrDefault(p => p.Project.Id == projectId) != null).ToList();

            // External permissions of the principal are mapped to project permissions first. They
            // are then combined with the group rights and the project's domain to build the
            // effective rights table.
            var rights = principalState.Principal.TransformExternalPermissions<ProjectPermission, ProjectPermissionItem>(ScadaExternalPermissions.ProjectMapping);
            var projects = new List<Project> { project };
            var effectiveRights = new RALROVO.Core.Access.Control.GenericEffectiveRightsTable(
                RALROVO.Core.Access.Control.TaggableGroupPermissionCalculation<TaggableProjectItem>.CalculateRightsWithExternalDomainRights(
                        principalState.Principal, projects, projectGroups, true, false, rights, m_Kernel.CreateProjectGetter(projectItem => projectItem.Domain)
                    )
                );

            if (!ProjectPermissionItem.EditProjectDataRightsCheck(project, effectiveRights))
            {
                throw new UnauthorizedAccessException("Unauthorized access to project " + projectId.ToString());
            }

            return project;
        }

        #endregion Project loading and reloading
    }
}
