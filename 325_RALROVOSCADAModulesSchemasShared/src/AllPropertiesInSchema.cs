/*
 * Collects which properties of which data points, per project, a schema uses, then flattens that
 * map into an indexed array and reads current values from it page by page. Callers first add pairs
 * through AddUsedDpProperty, then call Optimize to build the flat array, and only then use either
 * retrieval method, since both read m_FlatData and nothing else sets it. Retrieval starts at a
 * caller-supplied offset in the flat array and opens one data operation per run of entries that
 * share a project. It reports through NextOffset where the next page starts, or -1 once every
 * entry has been examined. The V3 variant also lists entries of projects rejected with
 * InvalidProjectIdException instead of failing.
 */
using RALROVO.Core.Access.Client;
using RALROVO.NetCore.SCADA.Modules.Schemas.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Exceptions;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    public class AllPropertiesInSchema
    {
        /// <summary>
        /// Maps project id to data point id to the distinct property names requested for that data
        /// point; it becomes null after Optimize(true).
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, List<String>>> m_ProjectDpProperty;
        private String m_DataVersion;
        /// <summary>
        /// One entry per project and data point pair, with all entries of a project adjacent; the
        /// offsets used by the retrieval methods index into this array.
        /// </summary>
        private FlatDataItem[] m_FlatData;
        public String DataVersion { get { return m_DataVersion; } }

        public AllPropertiesInSchema(String dataVersion)
        {
            m_DataVersion = dataVersion;
            m_ProjectDpProperty = new Dictionary<Guid, Dictionary<Guid, List<String>>>();
        }
        /// <summary>
        /// Creates the project and data point levels on first use, so pairs can be added in any
        /// order; it cannot be used after Optimize(true) has dropped the map.
        /// </summary>
        public void AddUsedDpProperty(Guid projectId, Guid dpId, String propertyName)
        {
            Dictionary<Guid, List<String>> dpProps;
            if (!m_ProjectDpProperty.TryGetValue(projectId, out dpProps))
            {
                dpProps = new Dictionary<Guid, List<String>>();
                m_ProjectDpProperty.Add(projectId, dpProps);
            }
            List<String> props;
            if (!dpProps.TryGetValue(dpId, out props))
            {
                props = new List<String>();
                dpProps.Add(dpId, props);
            }
            // A name already recorded for this data point is ignored, so repeated calls for the
            // same property leave a single entry.
            if (!props.Contains(propertyName))
            {
                props.Add(propertyName);
            }
        }

        /// <summary>
        /// Rebuilds m_FlatData from the current map on each call; entries added later are not seen
        /// by retrieval until Optimize runs again.
        /// </summary>
        public void Optimize(Boolean removeSourceData)
        {
            // Reached when an earlier call passed removeSourceData as true, so the flat data can
            // no longer be rebuilt.
            if (m_ProjectDpProperty == null)
            {
                throw new ArgumentNullException("project dp property");
            }
            List<FlatDataItem> flat = new List<FlatDataItem>();
            // Walking project by project places all data points of one project next to each other,
            // which the retrieval loops rely on to handle a project inside a single data
            // operation.
            foreach (var project in m_ProjectDpProperty)
            {
                foreach (var dp in project.Value)
                {
                    // ToArray copies the property list, so later additions to the map do not
                    // change this flat entry.
                    flat.Add(new FlatDataItem
                    {
                        ProjectId = project.Key,
                        DataPointId = dp.Key,
                        Properties = dp.Value.ToArray()
                    });
                }
            }
            m_FlatData = flat.ToArray();
            if (removeSourceData)
            {
                // Frees the map once only the flat array is needed; Optimize and AddUsedDpProperty
                // cannot be used afterwards.
                m_ProjectDpProperty = null;
            }
        }

        /// <summary>
        /// offset is an index into m_FlatData and count limits the number of values returned;
        /// skipped entries do not consume count. For example, take five entries, offset 0 and count
        /// 2, where entries 0 and 1 changed before changeTimeLimit and entries 2 and 3 after it.
        /// The page then holds entries 2 and 3, and NextOffset is 4.
        /// </summary>
        public async Task<GetSchemaValuesResult> RetrieveValuesFromProjectsAsync(IServerEnvironment serverEnvironment, ServerCredentials credentials,
            String dataVersion, DateTime serverTime, DateTime changeTimeLimit, Int32 offset, Int32 count)
        {
            GetSchemaValuesResult result
                = new GetSchemaValuesResult(dataVersion, serverTime);
            Int32 globalFlatIndex = offset;
            while (globalFlatIndex < m_FlatData.Length && count > 0)
            {
                Guid projectId = m_FlatData[globalFlatIndex].ProjectId;
                DataPointValues vals = null;
                // The callback advances the captured globalFlatIndex and count, so when it returns
                // the outer loop resumes at the next project's first entry or stops once count
                // reaches zero.
                await serverEnvironment.DoOperationWithDataAsync(credentials, projectId, operationContext =>
                {
                    DataPointsCollection data = operationContext.ProjectData;
                    vals = new DataPointValues(projectId, data.DataVersion, serverTime);
                    while (count > 0 && globalFlatIndex < m_FlatData.Length
                        && projectId == m_FlatData[globalFlatIndex].ProjectId)
                    {
                        // A data point missing from the project data yields null and is skipped,
                        // like one the caller may not view.
                        var dp = data[m_FlatData[globalFlatIndex].DataPointId];

                        if (dp != null &&
                            operationContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                        {
                            // Only data points changed at or after changeTimeLimit are returned.
                            if (dp.LastChange_WillLockSyncLockForAlarmAndBlockAccess >= changeTimeLimit)
                            {
                                vals.Values.Add(new DataPointValueItem(dp, true, m_FlatData[globalFlatIndex].Properties));
                                --count;
                            }
                        }
                        // The index advances for every entry examined, whether returned or not, so
                        // skipped entries are not revisited on the next page.
                        ++globalFlatIndex;
                    }
                });
                // A project adds nothing to the result when none of its examined data points
                // qualified.
                if (vals != null && vals.Values.Count > 0)
                {
                    result.ProjectDpValues.Add(new ProjectDataPointValues
                    {
                        ProjectId = projectId,
                        DPValues = vals
                    });
                }
            }
            // An index still inside the array tells the caller where to continue; -1 marks that
            // every entry has been examined.
            if (globalFlatIndex < m_FlatData.Length)
            {
                result.NextOffset = globalFlatIndex;
            }
            else
            {
                result.NextOffset = -1;
            }
            return result;
        }

        /// <summary>
        /// Pages like RetrieveValuesFromProjectsAsync. A project rejected with
        /// InvalidProjectIdException has its entries listed in NotFoundDps instead, and those
        /// entries consume count just like returned values.
        /// </summary>
        public async Task<GetSchemaValuesResponseV3> RetrieveValuesFromProjectsAsyncV3(IServerEnvironment serverEnvironment, ServerCredentials credentials,
            String dataVersion, DateTime serverTime, DateTime changeTimeLimit, Int32 offset, Int32 count)
        {
            GetSchemaValuesResponseV3 result
                = new GetSchemaValuesResponseV3(dataVersion, serverTime);
            Int32 globalFlatIndex = offset;
            // Projects already handled in this call, whether read or found invalid, so they are
            // not opened again.
            List<Guid> unavailableProjects = new List<Guid>();
            while (globalFlatIndex < m_FlatData.Length && count > 0)
            {
                Guid projectId = m_FlatData[globalFlatIndex].ProjectId;
                DataPointValues vals = null;

                try
                {
                    if (!unavailableProjects.Contains(projectId))
                    {
                        await serverEnvironment.DoOperationWithDataAsync(credentials, projectId, operationContext =>
                        {
                            DataPointsCollection data = operationContext.ProjectData;
                            vals = new DataPointValues(projectId, data.DataVersion, serverTime);
                            while (count > 0 && globalFlatIndex < m_FlatData.Length
                                && m_FlatData[globalFlatIndex].ProjectId == projectId)
                            {
                                var dp = data[m_FlatData[globalFlatIndex].DataPointId];

                                if (dp != null &&
                                    operationContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                                {
                                    if (dp.LastChange_WillLockSyncLockForAlarmAndBlockAccess >= changeTimeLimit)
                                    {
                                        vals.Values.Add(new DataPointValueItem(dp, true, m_FlatData[globalFlatIndex].Properties));
                                        --count;
                                    }
                                }
                                ++globalFlatIndex;
                            }
                        });
                        // A successful pass marks the project too; the inner loop has already
                        // consumed its entries unless count ran out, and in that case the outer
                        // loop ends.
                        unavailableProjects.Add(projectId);
                    }
                }
                catch (Exception ex)
                {
                    // Only an invalid project id is absorbed; any other failure propagates to the
                    // caller.
                    if (ex is InvalidProjectIdException)
                    {
                        // vals is still null only when the failure came before the callback
                        // started, so none of this project's entries have been consumed yet.
                        if (vals == null)
                        {
                            if (!unavailableProjects.Contains(projectId))
                            {
                                unavailableProjects.Add(projectId);
                            }
                            List<SchemaDataPointIdItemV3> v200DpIds = new List<SchemaDataPointIdItemV3>();
                            while (count > 0 && globalFlatIndex < m_FlatData.Length
                                    && m_FlatData[globalFlatIndex].ProjectId == projectId)
                            {
                                // The property array is copied into a new list for the response
                                // item.
                                v200DpIds.Add(new SchemaDataPointIdItemV3 { DataPointId = m_FlatData[globalFlatIndex].DataPointId, Properties = new List<String>(m_FlatData[globalFlatIndex].Properties) });

                                --count;
                                ++globalFlatIndex;
                            }

                            // A project already listed gets the new ids appended instead of a
                            // second entry.
                            if (!result.NotFoundDps.Exists(v => v.ProjectId == projectId))
                            {
                                result.NotFoundDps.Add(new ProjectDataPointIdsV3 { ProjectId = projectId, DpIds = v200DpIds });
                            }
                            else
                            {
                                try
                                {
                                    result.NotFoundDps.Find(v => v.ProjectId == projectId).DpIds.AddRange(v200DpIds);
                                }
                                catch
                                {

                                }
                            }

                        }
                    }
                    else
                    {
                        throw ex;
                    }

                }

                if (vals != null && vals.Values.Count > 0)
                {
                    // Values are converted into the V3 response shape before being added.
                    result.ProjectDpValues.Add(GetSchemaDataPointsValuesV3(vals));
                }
            }
            if (globalFlatIndex < m_FlatData.Length)
            {
                result.NextOffset = globalFlatIndex;
            }
            else
            {
                result.NextOffset = -1;
            }
            return result;
        }

        /// <summary>
        /// Copies the project id, the data point ids and, for each property, its name, unit,
        /// timestamp, quality and value into the V3 types. DPValues and Properties stay unset when
        /// the source has no items.
        /// </summary>
        private ProjectDataPointValuesV3 GetSchemaDataPointsValuesV3(DataPointValues vals)
        {
            ProjectDataPointValuesV3 val300 = new ProjectDataPointValuesV3();
            if (vals != null)
            {
                val300.ProjectId = vals.ProjectId;
                if (vals.Values != null && vals.Values.Count > 0)
                {
                    val300.DPValues = new List<SchemaDataPointValuesItemV3>(vals.Values.Count);
                    foreach (var item in vals.Values)
                    {
                        SchemaDataPointValuesItemV3 valItem300 = new SchemaDataPointValuesItemV3();
                        valItem300.DataPointId = item.DataPointId;
                        if (item.Properties != null && item.Properties.Count > 0)
                        {
                            valItem300.Properties = new List<SchemaDPValuePropertyItemV3>(item.Properties.Count);
                            foreach (DPValueProperty prop in item.Properties)
                            {
                                // Assumes every property carries ValueAttributes, since timestamp
                                // and quality are read from it.
                                valItem300.Properties.Add(new SchemaDPValuePropertyItemV3 { Name = prop.Name, Unit = prop.Unit, Timestamp = prop.ValueAttributes.TimeStamp, ValueQuality = prop.ValueAttributes.Quality, Value = prop.GetValue() });
                            }
                        }
                        val300.DPValues.Add(valItem300);
                    }
                }
            }
            return val300;
        }

        /// <summary>
        /// One flat entry: the project, the data point and the property names to return for it.
        /// ToString uses the invariant culture and shows &lt;null&gt; when no property array is
        /// set.
        /// </summary>
        private struct FlatDataItem
        {
            internal Guid ProjectId;
            internal Guid DataPointId;
            internal String[] Properties;

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Proj:{0} dp:{1}, props count:{2}",
                    ProjectId, DataPointId, Properties != null ? Properties.Length.ToString() : "<null>");
            }
        }
    }
}
