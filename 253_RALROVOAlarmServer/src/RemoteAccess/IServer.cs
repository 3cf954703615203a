/*
 * Declares the older session-based WCF contract, which inherits its login and data transfer
 * operations from ILogin and IDataTransfer. Because a session is required, its record and metadata
 * operations take no credentials, unlike those in IAlarmServerAccess. The interface is marked
 * Obsolete, so any use of it is flagged.
 */
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Remote.Server;
using System;
using System.Collections.Generic;
using System.ServiceModel;

using RALROVO.AlarmServer.Shared.Data;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;



namespace RALROVO.AlarmServer.RemoteAccess
{
	/// <summary>
	/// SessionMode.Required only allows bindings that can carry a session.
	/// </summary>
	[ServiceContract(
		SessionMode = SessionMode.Required,
		Namespace = "http://alarms.example/server/alarms-events-service")]
	[Obsolete("Budeme pouzivat pouze spojovani bez automatickych session")]
	public interface IServer :
		ILogin,
		IDataTransfer
	{
		#region Záznamy

		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		void SetAlarmChange(Shared.AlarmRecord alarmChangeRecord);

		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		void SetAlarmChangeAs(UserInfo impersonateUser, Shared.AlarmRecord alarmChangeRecord);


		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		IList<Shared.AlarmRecord> GetChangedStates(out bool notFinishedYet);

		/// <summary>
		/// Returns a DateTime and an out intervalPruned flag rather than records; records come from
		/// GetHistory, which takes no definition.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		DateTime PrepareHistoryOnPath(TreeHistoryDefinition definition, out bool intervalPruned);

		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		DateTime PrepareHistoryOfAlarmPoint(AlarmPointHistoryDefinition definition, out bool intervalPruned);


		/// <summary>
		/// Has no query parameters; under a required session, what it returns can only be set up by
		/// earlier calls on that session.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		IList<Shared.AlarmRecord> GetHistory(out bool notFinishedYet);

		#endregion


		#region Metadata

		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		void SetMetadata(
			Core.Collections.Tree.PathDefinition where,
			IList<MetadataItem> metadata);

		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		void RemoveMetadata(
			Core.Collections.Tree.PathDefinition where,
			IList<string> keys);


		/// <summary>
		/// Session counterpart of GetChangedMetadata in IAlarmServerAccess, without the credentials
		/// and token parameters.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		IList<MetadataChangeItem> GetChangedMetadata(out bool notFinishedYet);

		#endregion
	}
}
