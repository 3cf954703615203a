/*
 * Storage side of the SCADA kernel data. It loads a project's data-point definitions and saved
 * current values from the kernel storage, writes definitions and current values back, collects
 * what the save loop must persist, and serves project data in pages or as serialized lists under
 * the principal's rights. Definitions live in a main file plus optional part files, found by
 * clearing the name of a file id so it acts as a filter. Current values per project go to a props
 * file and an alarms file, whose per-project state is kept in a locked dictionary between saves.
 * Shared project state is read under the kernel project data lock or inside SetUpProjectCall.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server.Data
{
    /// <summary>
    /// The project files of the kernel data: a project's data (the "data" file, its data parts
    /// "data-p&lt;index&gt;") and its current values (the datax files written by
    /// SaveDataPointCurrentValuesPartsAsync), the chart files under "charts", and the lists the
    /// save loops work through. Written from their callers in KernelData, the runtimes and the
    /// save loops.
    /// </summary>
    public partial class KernelData
    {
        /// <summary>
        /// The same namespace is used to write definitions and to read current-value files.
        /// </summary>
        private const string DataPointsNamespace = "http://dev.vendor.example/scada/datapoints";
        /// <summary>
        /// Part index 3 gives the suffix "p3" on the data-points file id.
        /// </summary>
        private const string DataPartSuffix = "p";

        /// <summary>
        /// A chart file (or the charts config) of a project: the file lies under "charts".
        /// </summary>
        internal static ScadaDataId CreateChartDataId(Guid projectId, string name, string type)
        {
            return ScadaDataId.FromSimpleParents(projectId, type, name, "charts");
        }

        private static ScadaDataId CreateDataPartId(Guid projectId, int partIndex)
        {
            return ScadaDataId.ForProjectFileWithSuffix(projectId, Project.DataPointsItemId, DataPartSuffix + partIndex);
        }

        internal ActiveProjectInfo GetActiveProject(Guid projectId)
        {
            return m_ActiveProjects_ReqKernelProjectDataLock.Get(projectId, true);
        }

        /// <summary>
        /// Rebuilds the read-only dictionary of the loaded projects; the caller holds the kernel
        /// project data lock.
        /// </summary>
        private void UpdateProjectDictionary_ReqKernelProjectDataLock()
        {
            // The new dictionary is built outside m_KernelProjectDictionaryLock and published with
            // one reference assignment, so readers see either the old or the new dictionary in
            // full. Duplicate project ids would make ToDictionary throw.
            var projects = m_Projects_ReqKernelProjectDataLock.Projects.ToDictionary(p => p.Id);
            lock (m_KernelProjectDictionaryLock)
                m_ProjectDictionary_ReqKernelProjectDictionaryLock = new ReadOnlyDictionary<Guid, Project>(projects);
        }

        #region Project data

        /// <summary>
        /// Loads the project's data, merges its data parts into it, then restores the current
        /// values of the datax files the options ask for (full file first, then its differential
        /// or incremental files in time order).
        /// </summary>
        internal async Task<LoadDataPointsResult> LoadDataPointsFromPersistentStoreAsync(Guid projectId, string projectName, string domain, LoadDataxOptions options)
        {
            // LoadDataPointsFromStream takes the implicit domain as a Func, so the parameter is
            // wrapped.
            Func<string> getImplicitDomain = () => domain;
            var main = await m_Kernel.Storage.LoadFileAsync(ScadaDataId.ForProjectFile(projectId, Project.DataPointsItemId));
            // Without a main file the load ends here, and neither parts nor current values are
            // read.
            if (!main.HasData)
                return new LoadDataPointsResult { Status = ProjectDataStatus.FileNotFound };
            var dataPoints = LoadDataPointsFromStream(main.File.FileStream, projectName, getImplicitDomain);
            // A null result means the main file could not be read as data points.
            if (dataPoints == null)
                return new LoadDataPointsResult { Status = ProjectDataStatus.BadFileFormat };

            // With Name cleared, the main-file id is used as a search filter. The main file
            // itself, if returned, is skipped by name below.
            var partsFilter = ScadaDataId.ForProjectFile(projectId, Project.DataPointsItemId);
            partsFilter.Name = null;
            var found = await m_Kernel.Storage.FindFilesAsync(partsFilter);
            var mainName = ScadaDataId.ForProjectFile(projectId, Project.DataPointsItemId).Name;
            // A null FoundFiles counts as no parts. Parts are merged in file-name string order, so
            // when names differ only in the suffix, part 10 merges before part 2.
            foreach (var file in (found.FoundFiles ?? new List<RALROVO.SCADA.ProjectStorage.Shared.FileKeyAndVariation>()).Where(f => f.Key.Name != mainName).OrderBy(f => f.Key.Name))
            {
                var part = await m_Kernel.Storage.LoadFoundFileAsync(file);
                var partData = part.HasData ? LoadDataPointsFromStream(part.File.FileStream, projectName, getImplicitDomain, file.Key.Name) : null;
                // A part that is empty or unreadable fails the load exactly like a refused merge.
                // Everything merged so far is discarded with the ConflictedMerge result.
                if (partData == null || !dataPoints.Merge(partData, projectId))
                    return new LoadDataPointsResult { Status = ProjectDataStatus.ConflictedMerge };
            }

            // Current values are restored only after every part is merged, so points defined in
            // parts receive their values too.
            if (options.loadProps)
                await RestoreCurrentValuesAsync(projectId, DataxPropsFileExtension, dataPoints, false);
            if (options.loadAlarms)
                await RestoreCurrentValuesAsync(projectId, DataxAlarmsFileExtension, dataPoints, true);
            return new LoadDataPointsResult { Status = ProjectDataStatus.LoadedOk, DataPointsCollection = dataPoints };
        }

        private async Task RestoreCurrentValuesAsync(Guid projectId, string extension, DataPointsCollection dataPoints, bool alarms)
        {
            var filter = ScadaDataId.ForProjectFile(projectId, extension);
            // The unfiltered id's name is the full file's name. It is kept to put that file first
            // in the ordering below.
            var fullName = filter.Name;
            filter.Name = null;
            var found = await m_Kernel.Storage.FindFilesAsync(filter);
            if (found.FoundFiles == null)
                return;
            // The full file carries the plain project name; the others sort by their time stamps.
            foreach (var file in found.FoundFiles.OrderBy(f => f.Key.Name == fullName ? string.Empty : f.Key.Name, StringComparer.Ordinal))
            {
                // Each file has its own try block, so a broken file is traced and skipped while
                // later files still apply. Values it set before failing stay set.
                try
                {
                    var loaded = await m_Kernel.Storage.LoadFoundFileAsync(file);
                    if (!loaded.HasData)
                        continue;
                    var values = new RalrovoXmlSerializer(loaded.File.FileStream).ReadRoot<DataPointValues>(DataPointsNamespace, "values");
                    foreach (var item in values.Values)
                    {
                        var dp = dataPoints[item.DataPointId];
                        // Stored values of points that are no longer defined are ignored.
                        if (dp == null)
                            continue;
                        // An alarms file restores only alarm status, and a props file only block
                        // status and property values, so neither kind overwrites the other.
                        if (alarms)
                        {
                            if (item.Alarm != null && dp.Alarm != null)
                                dp.Alarm.InitStatus_UseJustOnStartup(item.Alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock);
                            continue;
                        }
                        if (item.Block != null && dp.Block != null)
                            dp.Block.InitStatus_UseJustOnStartup(item.Block.BlockStatus_ReqSyncLockForAlarmAndBlockLock);
                        foreach (var stored in item.Properties ?? new List<DPValueProperty>())
                        {
                            // Properties the point does not define, or points with no value
                            // properties, are skipped silently.
                            var property = dp.ValueProperties?[stored.Name];
                            if (property != null)
                            {
                                ValuePropertyAttributes attributes;
                                var value = stored.GetValue(out attributes);
                                // Later files are applied on top of earlier ones. A property
                                // present in both the full file and a later differential file ends
                                // with the differential's value.
                                property.SetValue(value, attributes, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Current values of project '{0}' from '{1}' not restored: {2}", projectId, file.Key.Name, ex.GetMessages(true));
                }
            }
        }

        /// <summary>
        /// Stores the project's data (when given) and its data parts; deleteDataP first deletes the
        /// data parts stored before.
        /// </summary>
        internal async Task SaveDataPointsToPersistentStoreAsync(IRalrovoIdentity identity, Guid projectId, string projectName,
            DataPointsCollection dataPoints, IList<ProjectDataP> dataPList, bool deleteDataP)
        {
            // Author is null when no identity is given.
            var options = new SaveFileOptions { Author = identity?.Fullname };
            if (deleteDataP)
            {
                // Old parts are deleted one at a time by setting the filter's Name to each found
                // name. This happens before the new parts are written, so parts whose index is no
                // longer used disappear.
                var partsFilter = ScadaDataId.ForProjectFile(projectId, Project.DataPointsItemId);
                var mainName = partsFilter.Name;
                partsFilter.Name = null;
                var found = await m_Kernel.Storage.FindFilesAsync(partsFilter);
                foreach (var file in (found.FoundFiles ?? new List<RALROVO.SCADA.ProjectStorage.Shared.FileKeyAndVariation>()).Where(f => f.Key.Name != mainName))
                {
                    partsFilter.Name = file.Key.Name;
                    await m_Kernel.Storage.DeleteFilesAsync(partsFilter, new DeleteFilesOptions { Author = options.Author });
                }
            }
            // A null collection leaves the main file as stored and rewrites only the given parts.
            if (dataPoints != null)
                await m_Kernel.Storage.SaveFileAsync(ScadaDataId.ForProjectFile(projectId, Project.DataPointsItemId), SerializeDataPoints(dataPoints), options);
            foreach (var part in dataPList ?? new List<ProjectDataP>())
            {
                // Parts without data are skipped, not deleted.
                if (part.ProjectData != null)
                    await m_Kernel.Storage.SaveFileAsync(CreateDataPartId(projectId, part.PIndex), SerializeDataPoints(part.ProjectData), options);
            }
            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Data of project '{0}' stored.", projectName);
        }

        private static ScadaContentSave SerializeDataPoints(DataPointsCollection dataPoints)
        {
            var ms = new MemoryStream();
            // The root element is "data" in the data-points namespace, the same shape the loader
            // reads back.
            new RalrovoXmlSerializer(ms).WriteRoot(DataPointsNamespace, "data", dataPoints);
            return new ScadaContentSave(ms);
        }

        #endregion

        #region Current values

        /// <summary>
        /// Saves the current values of a project in its two datax files: properties, blocks and
        /// pending actions in one, alarms in the other; each keeps its own full/differential state.
        /// </summary>
        internal async Task SaveDataPointCurrentValuesAsync(Guid projectId, string dataVersion, DataPoint[] dps)
        {
            ProjecDataxInfo info;
            // The dictionary is locked only for the lookup and the store-back, not across the two
            // awaited saves.
            lock (m_ProjectsDataxInfo_ReqLock)
                m_ProjectsDataxInfo_ReqLock.TryGetValue(projectId, out info);
            // Each call gets the previous state of its file kind and returns the new state, which
            // is then stored for the next save of this project.
            info.Props = await SaveDataPointCurrentValuesPartsAsync(projectId, dataVersion, dps, DataxPropsFileExtension, info.Props, true, false, true, true);
            info.Alarms = await SaveDataPointCurrentValuesPartsAsync(projectId, dataVersion, dps, DataxAlarmsFileExtension, info.Alarms, false, true, false, false);
            lock (m_ProjectsDataxInfo_ReqLock)
                m_ProjectsDataxInfo_ReqLock[projectId] = info;
        }

        /// <summary>
        /// Forgets the datax state of a project, so its next save writes full files.
        /// </summary>
        internal void RemoveProjectDataxInfo(Guid projectId)
        {
            lock (m_ProjectsDataxInfo_ReqLock)
                m_ProjectsDataxInfo_ReqLock.Remove(projectId);
        }

        /// <summary>
        /// The data points of every running project with their data version, to be saved.
        /// </summary>
        internal List<CurrentDataSaveItem> GetCurrentValuesSaveItems()
        {
            var result = new List<CurrentDataSaveItem>();
            // Only the point arrays are copied under the read lock, and the saving itself happens
            // later without it. ToArray takes a snapshot, so points added afterwards wait for the
            // next round.
            m_KernelProjectDataLock.EnterReadLock();
            try
            {
                foreach (var project in m_Projects_ReqKernelProjectDataLock.Projects)
                {
                    var info = m_ActiveProjects_ReqKernelProjectDataLock.Get(project.Id, true);
                    // Projects with no active-project entry, not allowed to save, or with no
                    // data-point collection are left out.
                    if (info != null && info.CanSaveCurrentValues_ThreadSafe() && project.DataPointsCollection != null)
                        result.Add(new CurrentDataSaveItem { ProjectId = project.Id, DataVersion = project.DataPointsCollection.DataVersion, DataPoints = project.DataPointsCollection.DataPoints.ToArray() });
                }
            }
            finally
            {
                m_KernelProjectDataLock.ExitReadLock();
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Rolls back what a failed start left running: stops the runtimes as a partial rollback.
        /// </summary>
        private void StopFailedProjectsOrParts(IRalrovoIdentity identity, List<ProjectRuntime> projectRuntimes, DateTime timeLimitUtc)
        {
            try
            {
                // Blocks until the stop task ends. A failure is only traced, so the error of the
                // failed start remains the one the caller sees.
                DataPointCollectionRuntime.ExecuteStopProjectBackgroundTask(projectRuntimes, m_Kernel, timeLimitUtc, true, identity).Wait();
            }
            catch (Exception ex)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Rollback of a failed start failed: {0}", ex);
            }
        }

        /// <summary>
        /// One part of a project's definition (data points, data trees or module introductions),
        /// for a caller with the data point rights of the principal, paged by offset and count.
        /// </summary>
        internal ProjectByPartsResult GetProjectDataByParts(ScadaConnectedPrincipalState principalState, Guid projectId, GetProjectByPartsRequest.DataVersionItem[] versionItems,
            GetProjectByPartsRequest.PartType partType, int offset, int count, string treeId, Guid[] dpIds)
        {
            ProjectByPartsResult result = null;
            // The result is assigned inside the delegate and read after the project call returns.
            var callParams = new ProjectCallParams(principalState, Shared.Kernel.Rights.ProjectPermissionItem.ViewProjectRightsCheck, projectId, false, DelegateCallOrigin.OutsideOfLock,
                context => result = CreateProjectByPartsResult((ProjectCallContext)context, principalState, versionItems, partType, offset, count, treeId, dpIds));
            // A null principal takes the unchecked call that sees all data points, and the
            // _NO_CHECK_ wrapper below reaches it by passing null.
            if (principalState == null)
                SetUpProjectCall_NO_CHECK_CREDENTIALS_ALL_DPS(callParams);
            else
                SetUpProjectCall(callParams);
            return result;
        }

        internal ProjectByPartsResult GetProjectDataByParts_NO_CHECK_CREDENTIALS_ALL_DPS(Guid projectId, GetProjectByPartsRequest.DataVersionItem[] versionItems,
            GetProjectByPartsRequest.PartType partType, int offset, int count, string treeId, Guid[] dpIds)
        {
            return GetProjectDataByParts(null, projectId, versionItems, partType, offset, count, treeId, dpIds);
        }

        private ProjectByPartsResult CreateProjectByPartsResult(ProjectCallContext context, ScadaConnectedPrincipalState principalState, GetProjectByPartsRequest.DataVersionItem[] versionItems,
            GetProjectByPartsRequest.PartType partType, int offset, int count, string treeId, Guid[] dpIds)
        {
            // Module introductions ignore offset, count and dpIds. Only treeId, the version items
            // and the context go to the system modules.
            if (partType == GetProjectByPartsRequest.PartType.ModuleIntros)
            {
                var intros = new List<IRalrovoSerializable>();
                m_Kernel.SystemModules.CreateModuleDataIntroductions(treeId, intros, versionItems, m_Kernel, context, principalState);
                return new ProjectByPartsResult(context.ProjectId, intros.ToArray());
            }
            // Without a data cache the point list is empty and an empty page is returned.
            var available = context.DataCache?.GetReferenceToAvailableDataPointDescriptions() ?? new DataPointDescriptor[0];
            // The filter keeps the cache's order, not the order of dpIds, and drops unknown ids
            // silently.
            var selected = dpIds == null ? available : available.Where(d => dpIds.Contains(d.Dp.Id)).ToArray();
            // With 25 selected points, offset 20 and count 10, count becomes min(10, 5) = 5 and
            // the page holds points 20 to 24. An offset of 30 gives min(10, -5), which is clamped
            // to 0, so the page is empty.
            count = Math.Max(0, Math.Min(count, selected.Length - offset));
            var page = selected.Skip(offset).Take(count).ToArray();
            // A next offset of -1 marks the last page: in the example 20 + 5 = 25 is not below 25,
            // while offset 0 with count 10 would give 10.
            int nextOffset = offset + count < selected.Length ? offset + count : -1;
            var dataVersion = context.ProjectData?.DataVersion;
            if (partType == GetProjectByPartsRequest.PartType.DataTrees)
            {
                // Each tree entry carries its absolute position offset + i and its path within
                // treeId.
                var tree = page.Select((d, i) => new TreeAndDataPointDescriptor(d.Dp, context.ProjectData.GetPathWithDataPointName(d.Dp, treeId), 0, offset + i)).ToArray();
                return new ProjectByPartsResult(context.ProjectId, dataVersion, tree, selected.Length, offset, nextOffset);
            }
            return new ProjectByPartsResult(context.ProjectId, dataVersion, page, selected.Length, offset, nextOffset);
        }

        #region Project lists

        /// <summary>
        /// Writes the loaded projects (and project groups) the principal may view, under the root
        /// name in the projects namespace.
        /// </summary>
        internal void WriteProjects(ScadaConnectedPrincipalState principalState, IWriter writer, string rootName)
        {
            m_KernelProjectDataLock.EnterReadLock();
            try
            {
                var parameters = new SerializationParameters();
                // The rights table is built under the read lock and passed to the serializer
                // through its parameters, which is how the written list is limited to what the
                // principal may view.
                parameters.SetData(ProjectCollection.ProjRights_SerializationParameters, m_ProjectRights_ReqKernelProjectDataLock.GetRightsTable_ReqKernelProjectDataLock(
                    principalState, m_Projects_ReqKernelProjectDataLock, GetActiveProject,
                    projId => m_Kernel.GetProjectsDataCache.GetProjectChartsAsync(Kernel, projId).Result, m_Kernel.SystemModules, m_Kernel));
                writer.SerializationParameters = parameters;
                // Serialization runs while the read lock is still held, so the project list cannot
                // change during the write.
                writer.WriteRoot(ProjectCollection.ProjectsFileXmlNamespace, rootName, m_Projects_ReqKernelProjectDataLock);
            }
            finally
            {
                m_KernelProjectDataLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Writes the project's data points (those named, or all) the principal may see, under the
        /// root name in the data points namespace.
        /// </summary>
        internal void WriteProjectData(ScadaConnectedPrincipalState principalState, Guid projectId, Guid[] dpIds, IWriter writer, string rootName)
        {
            SetUpProjectCall(new ProjectCallParams(principalState, Shared.Kernel.Rights.ProjectPermissionItem.ViewProjectRightsCheck, projectId, false, DelegateCallOrigin.OutsideOfLock, context =>
            {
                var parameters = new SerializationParameters();
                // The point rights table and an optional id filter reach the serializer through
                // its parameters. A null dpIds writes every point the principal may see.
                parameters.SetData(DataPointsCollection.DpRights_SerializationParameters, context.DpRightsTable);
                if (dpIds != null)
                    parameters.SetData(DataPointsCollection.DpFilter_SerializationParameters, new HashSet<Guid>(dpIds));
                writer.SerializationParameters = parameters;
                writer.WriteRoot(DataPointsNamespace, rootName, context.ProjectData);
            }));
        }

        #endregion
    }
}
