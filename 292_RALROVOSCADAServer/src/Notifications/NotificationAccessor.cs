/*
 * Answers notification requests by handing each one straight to the kernel given at construction.
 * It keeps no state of its own beyond that kernel.
 */
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Notifications;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Server.Notifications
{
  internal class NotificationAccessor : INotificationAccessor
  {
    private KernelImplementation m_Kernel;

    public NotificationAccessor(KernelImplementation kernel)
    {
      m_Kernel = kernel;
    }

    /// <summary>
    /// A missing From date becomes DateTime.MinValue, the earliest possible date. The current UTC
    /// time is passed along with the request's state, project ids and paging values.
    /// customActionOnAdd is passed on unchanged for the kernel to call.
    /// </summary>
    public CurrentAlarms GetChangedAlarms(GetAlarmsRequest request, Action<CurrentAlarmItem, string> customActionOnAdd)
    {
      return m_Kernel.Data.GetAlarms_NO_CHECK_CREDENTIALS_ALL_DPS(request.ServerState, DateTime.UtcNow, request.ProjectIds, request.Offset, request.Count, request.From ?? DateTime.MinValue, request.PendingOnly, customActionOnAdd);
    }

    /// <summary>
    /// Awaits the kernel's upload and returns its map, keyed by Guid, of a success flag and an
    /// exception.
    /// </summary>
    public async Task<Dictionary<Guid, Tuple<bool, Exception>>> UploadAlarmOperations(ServerCredentials credentials, AlarmOperations alarmOperations)
    {
      return await m_Kernel.UploadAlarmOperations(credentials, alarmOperations);
    }

    /// <summary>
    /// Every argument is passed through as given. The part type, offset/count and treeId choose
    /// what the kernel returns.
    /// </summary>
    public ProjectByPartsResult GetProjectDataByParts(Guid projId, GetProjectByPartsRequest.DataVersionItem[] versionItems, GetProjectByPartsRequest.PartType partType, int offset, int count, string treeId, Guid[] dpIds)
    {
      return m_Kernel.Data.GetProjectDataByParts_NO_CHECK_CREDENTIALS_ALL_DPS(projId, versionItems, partType, offset, count, treeId, dpIds);
    }
  }
}
