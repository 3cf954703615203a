/*
 * Declares the WCF contract clients use to submit alarm changes, read changed states, commands and
 * history, and set or remove metadata on tree paths. Sessions are not allowed, so each operation
 * that needs identity takes ServerCredentials on every call. FaultContract attributes list the
 * exception types each operation declares as typed faults. Reads are paged either by a ref token
 * plus a completion flag, or by offset and count with an out next offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;

using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.AlarmServer.RemoteAccess
{
	/// <summary>
	/// SessionMode.NotAllowed means no transport session ties calls together, so nothing is carried
	/// from one call to the next on the session.
	/// </summary>
	[ServiceContract(
		SessionMode = SessionMode.NotAllowed,
		Namespace = "http://dev.alarmserver.example/server/alarms-events1.0")]
	public interface IAlarmServerAccess
	{
		#region Základní
		/// <summary>
		/// Metoda pro sejmutí informací o serveru.
		/// </summary>
		/// <returns>Informace o serveru.</returns>
		[OperationContract]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		ServerInfo GetServerInfo(ServerCredentials credentials);

		/// <summary>
		/// Metoda pro sejmutí informací o serveru s prodloužením.
		/// </summary>
		/// <returns>Informace o serveru.</returns>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		ServerInfo GetServerInfoAndReportActivity(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod);

		/// <summary>
		/// Vrací informace o aktuální verzi serveru
		/// </summary>
		/// <returns>Verze serveru</returns>
		[OperationContract]
		int GetServerVersion();

		#endregion

		#region Zaznamy

		/// <summary>
		/// Single-record write with no return value; unlike the batch writes it also declares
		/// UnauthorizedAccessException.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		[FaultContract(typeof(UnauthorizedAccessException))]
		void SetAlarmChange(ServerCredentials credentials, Shared.AlarmRecord alarmChangeRecord);

		/// <summary>
		/// Batch write whose outcome comes back as an OperationOnMultipleRecordsResult; it does not
		/// declare UnauthorizedAccessException.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		OperationOnMultipleRecordsResult SetAlarmChanges(ServerCredentials credentials, IList<Shared.AlarmRecord> alarmChangeRecords);


		/// <summary>
		/// Takes the same arguments and returns the same result type as SetAlarmChanges.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		OperationOnMultipleRecordsResult SaveHistory(ServerCredentials credentials, IList<Shared.AlarmRecord> alarmChangeRecords);


		/// <summary>
		/// Same as SetAlarmChange with an extra UserInfo passed next to the caller's credentials.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		[FaultContract(typeof(UnauthorizedAccessException))]
		void SetAlarmChangeAs(ServerCredentials credentials, UserInfo impersonateUser, Shared.AlarmRecord alarmChangeRecord);

		/// <summary>
		/// Token paging: dataIdToken is sent in and a new value comes back through ref, and
		/// notFinishedYet is returned for the caller to decide whether to call again with that
		/// token.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		IList<Shared.AlarmRecord> GetChangedStates(
			ServerCredentials credentials,
			AdditionalParameter[] additionalParams,
			ref string dataIdToken, out bool notFinishedYet);


		/// <summary>
		/// The timestamp is passed by ref, so the service can hand back a different value for the
		/// next call; offset and count select the page and nextOffset is returned for continuing.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		IList<Shared.AlarmRecord> GetChangedStatesSince(
			ServerCredentials credentials,
			AdditionalParameter[] additionalParams,
			ref DateTime serverTimeStamp,
			int offset,
			int count,
			out int nextOffset);


		/// <summary>
		/// Same paging shape as GetChangedStatesSince, returning command records.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(UnauthorizedAccessException))]
		IList<Shared.AlarmRecord> GetCommandsSince(
			ServerCredentials credentials,
			AdditionalParameter[] additionalParams,
			ref DateTime serverTimeStamp,
			int offset,
			int count,
			out int nextOffset);

		/// <summary>
		/// The tree path to read is described by definition; paging is by offset, count and out
		/// nextOffset.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		[FaultContract(typeof(UnauthorizedAccessException))]
		IList<Shared.AlarmRecord> GetHistoryOnPath(
			ServerCredentials credentials,
			TreeHistoryDefinition definition,
			int offset,
			int count,
			out int nextOffset);

		/// <summary>
		/// The only operation here returning a Task; it takes several ids and an explicit from/to
		/// range instead of a definition object, and has no out nextOffset.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		[FaultContract(typeof(UnauthorizedAccessException))]
		Task<Shared.RemoteAccess.GetHistoryOfAlarmPointsResult> GetHistoryOfAlarmPoints(
			ServerCredentials credentials,
			string[] ids,
			DateTime from,
			DateTime to,
			int offset,
			int count);

		/// <summary>
		/// Single-point counterpart of GetHistoryOnPath, described by an
		/// AlarmPointHistoryDefinition.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		[FaultContract(typeof(UnauthorizedAccessException))]
		IList<Shared.AlarmRecord> GetHistoryOfAlarmPoint(
			ServerCredentials credentials,
			AlarmPointHistoryDefinition definition,
			int offset,
			int count,
			out int nextOffset);

		#endregion

		#region Metadata


		/// <summary>
		/// Items are attached at the tree location given by where.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		[FaultContract(typeof(UnauthorizedAccessException))]
		void SetMetadata(
			Core.Access.Client.ServerCredentials credentials,
			Core.Collections.Tree.PathDefinition where,
			IList<MetadataItem> metadata);

		/// <summary>
		/// Removes metadata by key at the location given by where.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		[FaultContract(typeof(UnauthorizedAccessException))]
		void RemoveMetadata(
			Core.Access.Client.ServerCredentials credentials,
			Core.Collections.Tree.PathDefinition where,
			IList<string> keys);


		/// <summary>
		/// Same ref token and completion flag scheme as GetChangedStates, but without additional
		/// parameters.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		IList<MetadataChangeItem> GetChangedMetadata(ServerCredentials credentials, ref string dataIdToken, out bool notFinishedYet);

		#endregion

		/// <summary>
		/// Returns storage metadata for a single DataId.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ArgumentException))]
		[FaultContract(typeof(ArgumentNullException))]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		[FaultContract(typeof(UnauthorizedAccessException))]
		Core.Persistence.Storage.Metadata GetMetadataOfPersistentData(Core.Access.Client.ServerCredentials credentials, Core.Persistence.Storage.DataId dataId);

	}
}
