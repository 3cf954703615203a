using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Notifications
{
    /// <summary>
    /// Gives plugins access to alarm state, alarm operations and project data split into parts.
    /// </summary>
    public interface INotificationAccessor
    {
        /// <summary>
        /// customActionOnAdd is invoked with each alarm item and a string as the result is built.
        /// </summary>
        CurrentAlarms GetChangedAlarms(GetAlarmsRequest request, Action<CurrentAlarmItem, string> customActionOnAdd);


        /// <summary>
        /// The result is keyed by Guid; each entry holds a success flag and the exception, if any.
        /// </summary>
        Task<Dictionary<Guid, Tuple<bool, Exception>>> UploadAlarmOperations(ServerCredentials credentials, AlarmOperations alarmOperations);

        /// <param name="projId">If Guid.Empty, means all projects will be in the result - looking only at the versions of projIds specified in versionItems</param>
        /// <remarks> Target API: SCADA/api/get/projectByParts </remarks>
        ProjectByPartsResult GetProjectDataByParts(Guid projId, GetProjectByPartsRequest.DataVersionItem[] versionItems, GetProjectByPartsRequest.PartType partType, int offset, int count,
                                                   string treeId, Guid[] dpIds);

    }
}
