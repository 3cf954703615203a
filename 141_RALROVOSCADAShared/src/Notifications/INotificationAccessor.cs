using RALROVO.Core.Access.Client;
using RALROVO.Core.Messaging;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Notifications
{
	/// <summary>
	/// An interface of SCADA notifications.
	/// </summary>
	public interface INotificationAccessor
	{
		/// <summary>
		/// Gets the current alarm status of all data points with an alarm in the project. This method is called when a data point modified in the project.
		/// </summary>
		/// <param name="request">Query parameters.</param>
		CurrentAlarms GetChangedAlarms(GetAlarmsRequest request);

		/// <summary>
		/// Uploads requested changes in the alarm state of data point(s) (acknowledge / reset).
		/// </summary>
		/// <param name="alarmOperations">A list of operations anyone of the requested data points.</param>
		/// <returns>A set of results (successful or not) for the requested operations.</returns>
		Task<Dictionary<Guid, Tuple<bool, Exception>>> UploadAlarmOperations(ServerCredentials credentials, AlarmOperations alarmOperations);

		/// <summary>
		/// Gets the requested project data. This method is called when a project is modified.
		/// </summary>
		/// <param name="projId">The ID of the project.</param>
		/// <param name="versionItems">Data versions that the client already has.</param>
		/// <param name="partType">Type of the requested data parts.</param>
		/// <param name="offset">Requested number of datapoints to skip. Relative to the partType specified</param>
		/// <param name="count">Number of datapoints to load. Relative to the partType specified</param>
		/// <param name="treeId">The requested tree ID if it is meaningfull for the requested PartType</param>
		/// <param name="dpIds">The IDs of the requested data points</param>
		ProjectByPartsResult GetProjectDataByParts(Guid projId, RALROVO.SCADA.Shared.RemoteAccess.GetProjectByPartsRequest.DataVersionItem[] versionItems, RALROVO.SCADA.Shared.RemoteAccess.GetProjectByPartsRequest.PartType partType, int offset, int count, string treeId, Guid[] dpIds);
	}
}
