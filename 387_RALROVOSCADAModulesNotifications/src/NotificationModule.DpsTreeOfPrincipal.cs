using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Modules.Notifications
{
    public partial class NotificationModule
    {
        private partial class DpsTree
        {
            /// <summary>
            /// The alarm points a principal may see, with the data call contexts of their projects.
            /// </summary>
            public class DpsTreeCacheItem
            {
                public List<DataOperationContext> DataCtx;
                public List<DataPoint> DpsFromDataOperationCtx;
            }

            /// <summary>
            /// The principal's alarm points: the data points with an enabled alarm that it may view,
            /// in the projects whose alarm settings it may see (their data call contexts, as the
            /// project base info lists them). Null without a principal.
            /// </summary>
            public static Task<DpsTreeCacheItem> GetDps1TreeAsync(IServerEnvironment serverEnvironment, ScadaConnectedPrincipalState principalState)
            {
                if (principalState == null)
                    return Task.FromResult<DpsTreeCacheItem>(null);

                List<DataOperationContext> contexts = serverEnvironment.GetDataCallContexts(principalState, ProjectPermissionItem.AlarmSettingsRightsCheck, null);
                return Task.FromResult(new DpsTreeCacheItem
                {
                    DataCtx = contexts,
                    DpsFromDataOperationCtx = contexts.Where(c => c.ProjectData != null)
                        .SelectMany(c => c.ProjectData.DataPoints.Where(dp => dp.Alarm != null && dp.Alarm.AlarmDefinition.Enabled
                            && c.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem)))
                        .ToList(),
                });
            }

            /// <summary>
            /// Each alarm point with its project, its group path on the project's default tree and
            /// its current alarm status; the data version is the project's when there is one project.
            /// </summary>
            public static void GetDpsResolvedPathOfAlarmPoints(ResolveProjectPathsToAlarmDpsResponse response, List<DataPoint> dps, List<DataOperationContext> dataCtx)
            {
                foreach (DataPoint dp in dps)
                {
                    string path = dp.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(dp);
                    response.Items.Add(new ResolveProjectPathsToAlarmDpsResponseItem()
                    {
                        DpId = dp.Id,
                        DpName = dp.Name,
                        ProjectName = dp.ParentProject.Name,
                        DpGroupName = path.Substring(0, path.Length - dp.Name.Length - 1),
                        CurrentAlarmStatus = CreateNotificationsAlarmStatus(dp),
                    });
                }

                response.ProjectDataVersion = dataCtx.Count == 1 ? dataCtx[0].ProjectData?.DataVersion : null;
            }
        }
    }
}
