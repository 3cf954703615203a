/*
 * Turns external permission names into typed project, data point and chart permissions, and finds
 * which objects a permission condition covers. Each mapping is built once, on first read, under a
 * single shared lock. The Get...ByAplicationPermissionCondition methods take a condition name and
 * value, such as "Project.Guid" and a GUID string. They return a dictionary from each matched
 * object to a numeric level, where a higher level marks a narrower scope.
 * GetProjectsWithNewAppRights uses ExistSomeProjectAppPermission as the per-project test inside
 * AppPermissionCalculation.GetObjectByCondition. GetStatsFuncToRateRightCalcDuration builds a
 * callback that reports how long a rights calculation took.
 */
using RALROVO.Core.Nt.Access.Authentication;
using RALROVO.Core.Nt.Access.Control;
using RALROVO.SCADA.Backend;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.History.Chart.Rights;
using RALROVO.SCADA.Shared.Kernel.Rights.AppPermissions;
using RALROVO.SCADA.Shared.Data;
using RALROVO.StatServer.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.Kernel.Rights.AppPermissions
{
    /// <summary>
    /// Templated class for the mapping between string in db to Api or app permissions mapping (old enum)
    /// </summary>
    public static class ScadaAppPermission
    {
        /// <summary>
        /// Static object for locking
        /// </summary>
        private static object m_Lock = new object();

        /// <summary>
        /// Constant string for the charts permission mapping
        /// </summary>
        public const string ChartPermissionsCalculation = "ChartPermissionsCalculation";

        /// <summary>
        /// Constant string for the schema permission mapping
        /// </summary>
        public const string SchemaPermissionsCalculation = "SchemaPermissionsCalculation";

        /// <summary>
        /// Constant string for the project permission mapping
        /// </summary>
        public const string ProjectPermissionsCalculation = "ProjectPermissionsCalculation";

        /// <summary>
        /// Constant string for the dp permission mapping
        /// </summary>
        public const string DatapointPermissionsCalculation = "DatapointPermissionsCalculation";

        /// <summary>
        /// Encapsulated static member for storing ChartPermission mapping
        /// </summary>
        private static ApplicationPermissionsMapping<ChartPermission, ChartPermissionItem> m_ChartMapping;

        /// <summary>
        /// Encapsulated static member for storing ProjectPermission mapping
        /// </summary>
        private static ApplicationPermissionsMapping<ProjectPermission, ProjectPermissionItem> m_ProjectMapping;

        /// <summary>
        /// Encapsulated static member for storing DataPointPermission mapping
        /// </summary>
        private static ApplicationPermissionsMapping<DataPointPermission, DataPointPermissionItem> m_DataPointMapping;

        /// <summary>
        /// Gets the application mapping for project
        /// </summary>
        public static ApplicationPermissionsMapping<ProjectPermission, ProjectPermissionItem> ProjectMapping
        {
            // The getter builds the mapping on first access and returns the same instance on every
            // later call.
            get
            {
                // All three mapping getters share m_Lock, so a first read of one mapping waits
                // while another mapping is being filled. No caller of a getter can see a
                // half-filled mapping.
                lock (m_Lock)
                {
                    if (m_ProjectMapping == null)
                    {
                        // The lambda tells the mapping how to build a ProjectPermissionItem from a
                        // permission and its allow flag.
                        m_ProjectMapping = new ApplicationPermissionsMapping<ProjectPermission, ProjectPermissionItem>((perm, allow) => new ProjectPermissionItem(perm, allow));
                        // Keys are enum member names, for example "Project_View" maps to
                        // ProjectPermission.View.
                        m_ProjectMapping.Add(Authorization.ScadaExternalPermissionsUni.Project_View.ToString(), ProjectPermission.View);
                        m_ProjectMapping.Add(Authorization.ScadaExternalPermissionsUni.Project_ViewInChartView.ToString(), ProjectPermission.ViewInChartView);
                        m_ProjectMapping.Add(Authorization.ScadaExternalPermissionsUni.Project_ViewInGenericTextView.ToString(), ProjectPermission.ViewInGenericTextView);
                        m_ProjectMapping.Add(Authorization.ScadaExternalPermissionsUni.Project_Create.ToString(), ProjectPermission.Create);
                        m_ProjectMapping.Add(Authorization.ScadaExternalPermissionsUni.Project_Control.ToString(), ProjectPermission.Control);
                        m_ProjectMapping.Add(Authorization.ScadaExternalPermissionsUni.Project_Edit.ToString(), ProjectPermission.Edit);
                        m_ProjectMapping.Add(Authorization.ScadaExternalPermissionsUni.Project_Delete.ToString(), ProjectPermission.Delete);
                        m_ProjectMapping.Add(Authorization.ScadaExternalPermissionsUni.Project_AlarmSettings.ToString(), ProjectPermission.AlarmSettings);
                        // The project-events audit right is keyed into the project mapping, so it
                        // resolves as a per-project permission.
                        m_ProjectMapping.Add(Authorization.ScadaExternalPermissionsUni.Audit_ViewProjectEvents.ToString(), ProjectPermission.AuditEventsView);
                    }
                    return m_ProjectMapping;
                }
            }
        }

        /// <summary>
        /// Maps the data point permission names to DataPointPermission values, built lazily under
        /// the shared lock like ProjectMapping.
        /// </summary>
        public static ApplicationPermissionsMapping<DataPointPermission, DataPointPermissionItem> DataPointMapping
        {
            get
            {
                lock (m_Lock)
                {
                    if (m_DataPointMapping == null)
                    {
                        // The lambda builds a DataPointPermissionItem from a permission and its
                        // allow flag.
                        m_DataPointMapping = new ApplicationPermissionsMapping<DataPointPermission, DataPointPermissionItem>((perm, allow) => new DataPointPermissionItem(perm, allow));
                        m_DataPointMapping.Add(Authorization.ScadaExternalPermissionsUni.Datapoint_View.ToString(), DataPointPermission.View);
                        m_DataPointMapping.Add(Authorization.ScadaExternalPermissionsUni.Datapoint_UseActionProperties.ToString(), DataPointPermission.UseActionProperties);
                        m_DataPointMapping.Add(Authorization.ScadaExternalPermissionsUni.Datapoint_ExecuteAlarmActions.ToString(), DataPointPermission.ExecuteAlarmActions);
                        m_DataPointMapping.Add(Authorization.ScadaExternalPermissionsUni.Datapoint_SetDataPointHistory.ToString(), DataPointPermission.SetDataPointHistory);
                        m_DataPointMapping.Add(Authorization.ScadaExternalPermissionsUni.Datapoint_DeleteHistory.ToString(), DataPointPermission.DeleteHistory);
                    }
                    // Returns the cached instance once it has been built.
                    return m_DataPointMapping;
                }
            }
        }

        /// <summary>
        /// Gets the application mapping for chart
        /// </summary>
        public static ApplicationPermissionsMapping<ChartPermission, ChartPermissionItem> ChartMapping
        {
            // Built once under m_Lock, like the other two mappings.
            get
            {
                lock (m_Lock)
                {
                    if (m_ChartMapping == null)
                    {
                        // The lambda builds a ChartPermissionItem from a permission and its allow
                        // flag.
                        m_ChartMapping = new ApplicationPermissionsMapping<ChartPermission, ChartPermissionItem>((ChartPermission perm, Boolean allow) => new ChartPermissionItem(perm, allow));
                        m_ChartMapping.Add(Authorization.ScadaExternalPermissionsUni.Chart_View.ToString(), ChartPermission.View);
                        m_ChartMapping.Add(Authorization.ScadaExternalPermissionsUni.Chart_Edit.ToString(), ChartPermission.Edit);
                        m_ChartMapping.Add(Authorization.ScadaExternalPermissionsUni.Chart_Delete.ToString(), ChartPermission.Delete);
                    }
                    // Returns the cached chart mapping.
                    return m_ChartMapping;
                }
            }
        }


        //list with available rights
        public static readonly string[] m_AvailableRightNames = new string[] { "Datapoint_DeleteHistory", "Datapoint_ExecuteAlarmActions", "Datapoint_SetDataPointHistory", "Datapoint_UseActionProperties", "Datapoint_View", "Project_AlarmSettings", "Project_Create", "Project_Control", "Project_Delete", "Project_Edit", "Project_View", "Project_ViewInChartView", "Project_ViewInGenericTextView", "Schema_Delete", "Schema_Edit", "Schema_View", "Audit_ViewProjectEvents" };

        /// <summary>
        /// Maps projects to levels: 0 when allItems is set, 1 for a Domain.Name match and 2 for a
        /// Project.Guid match. It returns null for an unknown condition, an unparsable GUID or no
        /// match. "Domain.Guid" returns an empty, non-null dictionary.
        /// </summary>
        public static Dictionary<object, int> GetProjectByAplicationPermissionCondition(IEnumerable<IProjectIdentification> projects, string conditionName, string conditionValue, Boolean allItems)
        {
            Dictionary<object, int> result = new Dictionary<object, int>();
            // allItems ignores the condition entirely. Dictionary.Add throws ArgumentException if
            // the same project occurs twice in the input.
            if (allItems)
            {
                foreach (IProjectIdentification prj in projects)
                {
                    result.Add(prj, 0);
                }
                return result;
            }

            switch (conditionName)
            {
                // Returns an empty dictionary here, not null, so callers can tell it apart from
                // the null results.
                case "Domain.Guid":
                    return result;
                case "Domain.Name":
                    // Domain is compared with ==, which is ordinal and case-sensitive.
                    foreach (IProjectIdentification project in projects.Where(p => p.Domain == conditionValue))
                    {
                        result.Add(project, 1);
                    }
                    break;
                case "Project.Guid":
                    {
                        // A malformed GUID returns null at once.
                        if (!Guid.TryParse(conditionValue, out Guid projectId))
                            return null;
                        // Only the first project with the matching id is taken.
                        IProjectIdentification project = projects.FirstOrDefault(p => p.Id == projectId);
                        if (project != null)
                        {
                            result.Add(project, 2);
                        }
                    }
                    break;
                default:
                    return null;
            }

            // An empty result becomes null, so "no match" and "bad input" both look the same to
            // the caller.
            return (result.Count > 0) ? result : null;
        }

        /// <summary>
        /// Tests one condition against one project. "Project.Guid" matches an equal parsed id.
        /// "Project.Path" matches when the value begins with the project name plus "/". Any other
        /// condition name gives false.
        /// </summary>
        public static bool ExistSomeProjectAppPermission(string conditionName, string conditionValue, IProjectIdentification project)
        {
            bool result = false;

            switch (conditionName)
            {
                case "Project.Guid":
                    if (Guid.TryParse(conditionValue, out var projectId)) //compare condition value
                    {
                        if (projectId == project.Id)
                            result = true;
                    }
                    break;
                case "Project.Path":
                    // For project name "Plant", "Plant/Line1" matches but "Plant" alone and
                    // "Plant2/Line1" do not. StartsWith(string) is culture-sensitive and
                    // case-sensitive.
                    if (conditionValue.StartsWith(project.Name + "/"))
                    {
                        return true;
                    }
                    break;
                default: break;
            }

            return result;
        }

        /// <summary>
        /// Single-project overload, which wraps the project in a one-item list.
        /// </summary>
        public static (List<Guid>, bool) GetProjectsWithNewAppRights(IReadOnlyList<AmAppPermissionsCopy> appPermissions, IProjectIdentification projectIdentification)
        {
            return GetProjectsWithNewAppRights(appPermissions, new List<IProjectIdentification>() { projectIdentification });
        }

        /// <summary>
        /// Returns the ids of projects granted under new application rights. The flag is true only
        /// when the number of returned ids equals the number of projects and that number is above
        /// zero.
        /// </summary>
        public static (List<Guid>, bool) GetProjectsWithNewAppRights(IReadOnlyList<AmAppPermissionsCopy> appPermissions, IEnumerable<IProjectIdentification> projectIdentifications)
        {
            (List<Guid>, bool) result = (new List<Guid>(), false);
            // A null permission list gives an empty list and false.
            if (appPermissions == null)
                return result;

            // When new application rights are off, the result stays an empty list and false.
            if (AppPermissionCalculation.UseNewApplicationRights)
            {
                // The lambda turns a condition key and value into the ids of every project that
                // ExistSomeProjectAppPermission accepts. "SCADA" and m_AvailableRightNames are
                // passed on with it.
                result = AppPermissionCalculation.GetObjectByCondition(appPermissions,
                (key, value) =>
                {
                    List<Guid> projects = new List<Guid>();

                    foreach (IProjectIdentification project in projectIdentifications)
                    {
                        if (ExistSomeProjectAppPermission(key, value, project))
                        {
                            projects.Add(project.Id);
                        }
                    }

                    return projects;
                }, "SCADA", m_AvailableRightNames);

                // Count() enumerates projectIdentifications again, separately from the lambda's
                // loop.
                int projectCount = projectIdentifications.Count();

                if (projectCount > 0)
                {
                    // For example, with 3 projects and 3 returned ids the flag is true; with 2 ids
                    // it stays false.
                    if (result.Item1.Count == projectCount)
                    {
                        result.Item2 = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get datapoint by aplication permission condition.   
        /// 1 - Domain         
        /// 2 - Project                  
        /// 3 and above - Project path
        /// 3001 - DP                     
        /// </summary>
        public static Dictionary<object, int> GetDatapointByAplicationPermissionCondition(IEnumerable<DataPoint> dataPoints, Dictionary<String, List<DataPoint>> allDatapointPaths, IEnumerable<Project> projects, string conditionName, string conditionValue, Boolean allItems, Func<Guid, string> domainGetter)
        {
            // Levels run from 0 for all items up to 3001 for a single data point, as listed above.
            Dictionary<object, int> result = new Dictionary<object, int>();
            // allItems gives every data point level 0 and skips the condition.
            if (allItems)
            {
                foreach (DataPoint dp in dataPoints)
                {
                    result.Add(dp, 0);
                }
                return result;
            }

            switch (conditionName)
            {
                case "Domain.Guid":
                    // A fresh empty dictionary, not null.
                    return new Dictionary<object, int>();
                case "Domain.Name":
                    // Each data point resolves its domain through domainGetter, and the result is
                    // compared case-sensitively.
                    foreach (DataPoint dp in dataPoints.Where(dp => dp.GetDomain(domainGetter) == conditionValue))
                    {
                        result.Add(dp, 1);
                    }
                    break;
                case "Project.Guid":
                    {
                        // Without a project list nothing is matched, and the empty result turns
                        // into null at the end.
                        if (projects == null)
                            break;
                        if (!Guid.TryParse(conditionValue, out var projectId))
                            return null;

                        Project project = projects.FirstOrDefault(p => p.Id == projectId);
                        if (project != null)
                        {
                            // Adds the project's own collection first, then adds data points from
                            // dataPoints whose parent project has that id.
                            foreach (DataPoint dp in project.DataPointsCollection.DataPoints)
                            {
                                result.Add(dp, 2);
                            }
                            foreach (DataPoint dp in dataPoints)
                            {
                                // The ContainsKey check keeps Add from throwing for data points
                                // already taken from the project collection.
                                if (!result.ContainsKey(dp))
                                {
                                    if (dp.ParentProject.Id == projectId)
                                        result.Add(dp, 2);
                                }
                            }
                        }
                    }
                    break;
                case "DP.Guid":
                    {
                        // A malformed GUID returns null.
                        if (!Guid.TryParse(conditionValue, out var dpId))
                            return null;

                        // Only the first data point with the id is taken, at level 3001.
                        DataPoint dp = dataPoints.FirstOrDefault(p => p.Id == dpId);
                        if (dp != null)
                        {
                            result.Add(dp, 3001);
                        }
                    }
                    break;
                case "Project.Path":
                    {
                        // Every path key that begins with the condition value, ignoring case,
                        // contributes all of its data points.
                        foreach (KeyValuePair<string, List<DataPoint>> it in allDatapointPaths)
                        {
                            if (it.Key.StartsWith(conditionValue, StringComparison.OrdinalIgnoreCase))
                            {
                                foreach (var dp in it.Value)
                                {
                                    // The level is 3 plus the slash count, plus 1 if the value has
                                    // no trailing slash. "Plant" gives 4, while "Plant/Line1" and
                                    // "Plant/Line1/" both give 5. An empty value matches every
                                    // key, and Last() then throws InvalidOperationException.
                                    var counts = 3 + conditionValue.Count(c => c == '/') + (conditionValue.Last() != '/' ? 1 : 0);
                                    result.Add(dp, counts);
                                }
                            }
                        }
                    }
                    break;
                default:
                    return null;
            }

            // An empty result becomes null.
            return (result.Count > 0) ? result : null;
        }

        /// <summary>
        /// Get chart by aplication permission condition. 
        /// </summary>
        public static Dictionary<object, int> GetChartByAplicationPermissionCondition(IEnumerable<Chart> charts, Guid projectId, string conditionName, string conditionValue, Boolean allItems, Func<Guid, string> domainGetter)
        {
            Dictionary<object, int> result = new Dictionary<object, int>();
            // allItems gives every chart level 0.
            if (allItems)
            {
                foreach (Chart chart in charts)
                {
                    result.Add(chart, 0);
                }
                return result;
            }

            switch (conditionName)
            {
                case "Domain.Guid":
                    // Returns an empty dictionary, not null.
                    return new Dictionary<object, int>();
                case "Domain.Name":
                    {
                        foreach (Chart chart in charts.Where(dp => dp.GetDomain(domainGetter) == conditionValue))
                        {
                            result.Add(chart, 1);
                        }
                    }
                    break;
                case "Project.Guid":
                    {
                        if (!Guid.TryParse(conditionValue, out var prjId))
                            return null;

                        // The parsed id is compared with the projectId parameter, not with each
                        // chart. A match takes every chart passed in.
                        if (prjId == projectId)
                        {
                            foreach (Chart chart in charts)
                            {
                                result.Add(chart, 2);
                            }
                        }
                    }
                    break;
                case "Chart.Guid":
                    {
                        if (!Guid.TryParse(conditionValue, out var chartId))
                            return null;

                        // Only the first chart with the id is taken.
                        Chart chart = charts.FirstOrDefault(p => p.Id == chartId);
                        if (chart != null)
                        {
                            result.Add(chart, 3);
                        }
                    }
                    break;
                default:
                    return null;
            }

            // An empty result becomes null.
            return (result.Count > 0) ? result : null;
        }

        /// <summary>
        /// Returns a callback that sends four metrics per call: a request count, a per-minute rate,
        /// the maximum duration in ms and the average duration in ms. Keys are
        /// "/core/&lt;metric&gt;" with baseStatisticsKey appended directly. For example, base
        /// "Rights" and extra "Prj" give "/core/TotalCountRights/Prj".
        /// </summary>
        public static Action<TimeSpan, string> GetStatsFuncToRateRightCalcDuration(IStatisticsService statisticsService, string baseStatisticsKey)
        {
            return (TimeSpan duration, string additionalStatisticsKey) =>
            {
                // A null or disabled service makes the callback do nothing.
                if (statisticsService?.Enabled == true)
                {
                    Message newStatMessage = statisticsService.CreateNewMessage(true);

                    // An empty or null extra key falls back to keys without the trailing segment.
                    if (!string.IsNullOrEmpty(additionalStatisticsKey))
                    {
                        newStatMessage.MessageData.Add(statisticsService.CreateNewMessageData(true, $"/core/TotalCount{baseStatisticsKey}/{additionalStatisticsKey}", 1, 0, MessageOperation.INCREMENT, "req"));
                        newStatMessage.MessageData.Add(statisticsService.CreateNewMessageData(true, $"/core/RequestPerMinute{baseStatisticsKey}/{additionalStatisticsKey}", 1, 0, MessageOperation.RATE, null));
                        newStatMessage.MessageData.Add(statisticsService.CreateNewMessageData(true, $"/core/MaxDuration{baseStatisticsKey}/{additionalStatisticsKey}", duration.TotalMilliseconds, 0, MessageOperation.MAX, "ms"));
                        newStatMessage.MessageData.Add(statisticsService.CreateNewMessageData(true, $"/core/AverageDuration{baseStatisticsKey}/{additionalStatisticsKey}", duration.TotalMilliseconds, 0, MessageOperation.RATE_AVERAGE, "ms"));
                    }
                    else
                    {
                        newStatMessage.MessageData.Add(statisticsService.CreateNewMessageData(true, $"/core/TotalCount{baseStatisticsKey}", 1, 0, MessageOperation.INCREMENT, "req"));
                        newStatMessage.MessageData.Add(statisticsService.CreateNewMessageData(true, $"/core/RequestPerMinute{baseStatisticsKey}", 1, 0, MessageOperation.RATE, null));
                        newStatMessage.MessageData.Add(statisticsService.CreateNewMessageData(true, $"/core/MaxDuration{baseStatisticsKey}", duration.TotalMilliseconds, 0, MessageOperation.MAX, "ms"));
                        newStatMessage.MessageData.Add(statisticsService.CreateNewMessageData(true, $"/core/AverageDuration{baseStatisticsKey}", duration.TotalMilliseconds, 0, MessageOperation.RATE_AVERAGE, "ms"));
                    }

                    // All four values go out together in one message.
                    statisticsService.SendMessage(newStatMessage, true);
                }
            };
        }
    }
}
