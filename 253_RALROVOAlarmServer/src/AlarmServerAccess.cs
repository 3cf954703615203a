/*
 * Exposes the alarm server over WCF as one shared instance with concurrent calls. Each contract
 * method forwards to ServerImplementation and rethrows selected exception types as FaultException
 * of that same type, so clients receive typed faults. The data-transfer methods instead read their
 * credentials and data id from message headers, move raw streams, and turn any failure into a
 * serialized exception stream. A private path check limits client-data transfers to the "clients"
 * branch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Authentication;
using System.ServiceModel;
using System.Threading.Tasks;
using RALROVO.AlarmServer.RemoteAccess;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.RemoteAccess;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.RemoteAccess;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.AlarmServer
{
	/// <summary>
	/// Serverová implementace služby AlarmServeru.
	/// </summary>
	/// <remarks>
	/// Instance je jen jedna a existuje pro všechny objednané relace.
	/// </remarks>
	[ServiceBehavior(
		Namespace = "http://dev.vendor.example/alarmserver",
		InstanceContextMode = InstanceContextMode.Single,
		ConcurrencyMode = ConcurrencyMode.Multiple,
		UseSynchronizationContext = false,
		IncludeExceptionDetailInFaults = true)]
	[SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Wcf contracts")]
	public class AlarmServerAccess : IAlarmServerAccess, IAlarmServerDataTransferAccess
	{
		/// <summary>
		/// The instance mode is Single and concurrency is Multiple, so all sessions call into this
		/// one ServerImplementation at the same time, and it must cope with parallel calls.
		/// </summary>
		private ServerImplementation m_Server;

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="serverImplementation">Implementace.</param>
		public AlarmServerAccess(ServerImplementation serverImplementation)
		{
			m_Server = serverImplementation;
		}


		/// <summary>
		/// Potvrdi zmenu stavu alarmu.
		/// </summary>
		public void SetAlarmChange(ServerCredentials credentials, AlarmRecord alarmChangeRecord)
		{
			// Only the exception types caught below become typed faults; any other exception
			// leaves unchanged. ArgumentNullException has to be caught before ArgumentException,
			// because it derives from it and C# rejects a catch placed after the catch for its
			// base type.
			try
			{
				// A single record is wrapped in a one-element array and sent through the batch
				// path with true, while SetAlarmChanges passes false. Any result is discarded
				// because this contract returns void.
				m_Server.SetAlarmChanges(credentials, new[] { alarmChangeRecord }, true);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Potvrdi zmeny stavu alarmu.
		/// </summary>
		public OperationOnMultipleRecordsResult SetAlarmChanges(ServerCredentials credentials, IList<AlarmRecord> alarmChangeRecords)
		{
			try
			{
				// The list goes to the server as it is and the server's per-record result is
				// returned. Unlike the single-record call, UnauthorizedAccessException is not
				// turned into a typed fault here.
				return m_Server.SetAlarmChanges(credentials, alarmChangeRecords, false);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Ulozi zmeny alarmů do historie.
		/// </summary>
		public OperationOnMultipleRecordsResult SaveHistory(ServerCredentials credentials, IList<AlarmRecord> alarmChangeRecords)
		{
			try
			{
				// History saving maps only argument and credential errors to typed faults.
				return m_Server.SaveHistory(credentials, alarmChangeRecords);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Potvrdi zmenu stavu alarmu, ale s impersoniaci.
		/// </summary>
		public void SetAlarmChangeAs(ServerCredentials credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord)
		{
			try
			{
				// Both the caller's credentials and the user to act as go to the server, which
				// decides whether impersonation is allowed. A refusal comes back to the client as
				// an UnauthorizedAccessException fault.
				m_Server.SetAlarmChangeAs(credentials, impersonateUser, alarmChangeRecord);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Zjisti zmeny stavu alarmu pro aktualni spojeni.
		/// </summary>
		public IList<AlarmRecord> GetChangedStates(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref string dataIdToken, out bool notFinishedYet)
		{
			try
			{
				// dataIdToken is passed by reference, so whatever value the server writes back
				// reaches the client, and the client sends it on its next call.
				return m_Server.GetChangedStates(credentials, ref dataIdToken, out notFinishedYet);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Zjisti stavy alarmu, ktere byly zmeneny po danem case.
		/// </summary>
		/// <remarks>
		/// Tato metoda je daleko levnejsi, nez pouziti sady metod "GetChangedStates"+"AcquireStates"
		/// Timestamp si klient zjistuje v metode GetServerInfo.
		/// </remarks>
		public IList<AlarmRecord> GetChangedStatesSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref DateTime serverTimeStamp, int offset, int count, out int nextOffset)
		{
			try
			{
				// serverTimeStamp is passed by reference, so the server can update the client's
				// timestamp. offset, count and nextOffset are forwarded unchanged for paging.
				return m_Server.GetChangedStatesSince(credentials, additionalParams, ref serverTimeStamp, offset, count, out nextOffset);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Zjisti příkazy na alarmech od určitého časového okamžiku.
		/// </summary>
		/// <remarks>
		/// Analogie metody GetChangedStatesSince.
		/// </remarks>
		public IList<AlarmRecord> GetCommandsSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref DateTime serverTimeStamp, int offset, int count, out int nextOffset)
		{
			try
			{
				// Same forwarding as GetChangedStatesSince, but the result is the commands on
				// alarms rather than their states.
				return m_Server.GetCommandsSince(credentials, additionalParams, ref serverTimeStamp, offset, count, out nextOffset);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Zjisťuje záznamy historie na dané cestě
		/// </summary>
		public IList<AlarmRecord> GetHistoryOnPath(ServerCredentials credentials, TreeHistoryDefinition definition, int offset, int count, out int nextOffset)
		{
			try
			{
				// History is selected by a tree path definition. Missing rights on that path come
				// back as an UnauthorizedAccessException fault.
				return m_Server.GetHistoryOnPath(credentials, definition, offset, count, out nextOffset);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Zjisťuje záznamy historie alarmpointu.
		/// </summary>
		public IList<AlarmRecord> GetHistoryOfAlarmPoint(ServerCredentials credentials, AlarmPointHistoryDefinition definition, int offset, int count, out int nextOffset)
		{
			try
			{
				// Same paging and fault mapping as GetHistoryOnPath, but the history is selected
				// for one alarm point.
				return m_Server.GetHistoryOfAlarmPoint(credentials, definition, offset, count, out nextOffset);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Zjisti historii alarmu seřazenou dle ServerReceptionTime (toto se muze změnit).
		/// </summary>
		public Task<GetHistoryOfAlarmPointsResult> GetHistoryOfAlarmPoints(ServerCredentials credentials, string[] ids, DateTime @from, DateTime to, int offset, int count)
		{
			try
			{
				// These catch blocks only see exceptions thrown before the Task is returned. If
				// the task faults later, it carries its exception without this mapping.
				return m_Server.GetHistoryOfAlarmPoints(credentials, ids, from, to, offset, count);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Nastaveni metadat.
		/// </summary>
		public void SetMetadata(ServerCredentials credentials, PathDefinition where, IList<MetadataItem> metadata)
		{
			try
			{
				// Metadata is set at the given path. Rights failures are mapped to faults like the
				// other write operations.
				m_Server.SetMetadata(credentials, where, metadata);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// MOdifikace (odstraneni) metadat. 
		/// </summary>
		public void RemoveMetadata(ServerCredentials credentials, PathDefinition where, IList<string> keys)
		{
			try
			{
				// Removal is by key at the given path, with the same fault mapping as SetMetadata.
				m_Server.RemoveMetadata(credentials, where, keys);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Zjisti metadata, jaka casem doznala zmenu.
		/// </summary>
		public IList<MetadataChangeItem> GetChangedMetadata(ServerCredentials credentials, ref string dataIdToken, out bool notFinishedYet)
		{
			try
			{
				// Uses the same by-reference token scheme as GetChangedStates, but for metadata
				// changes.
				return m_Server.GetChangedMetadata(credentials, ref dataIdToken, out notFinishedYet);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Vrati verzi serveru.
		/// </summary>
		public int GetServerVersion()
		{
			// Returns a constant; no server state is consulted.
			return 0;
		}

		/// <summary>
		/// Example: a path of ["clients", "x"] passes. A null path throws ArgumentNullException,
		/// and an empty path or ["config"] throws ArgumentException.
		/// </summary>
		private void CheckPathForClientOperation(DataId dataId)
		{
			if (dataId.Path == null)
			{
				throw new ArgumentNullException("dataId.Path");
			}
			if (dataId.Path.Length == 0 || dataId.Path[0] != "clients")
			{
				throw new ArgumentException("dataId.Path");
			}
		}


		#region DataTransferManager support methods

		/// <summary>
		/// Metoda pro stahovani dat.
		/// </summary>
		public Stream DownloadClientData()
		{
			try
			{
				// Credentials come from request headers rather than from a parameter, because the
				// stream contract has no other arguments. The data id arrives base64-encoded in
				// the RALROVO.dataId header.
				var credentials = DataTransferManager.CreateServerCredentialsFromSafeHeaders(OperationContext.Current);
				var dataId = DataId.DecodeFromBase64(WebServerUtilities.GetHeader(OperationContext.Current, "RALROVO.dataId"));

				// The path is checked before any server access, so ids outside the clients branch
				// are rejected without reading data.
				CheckPathForClientOperation(dataId);

				// The response type is set before the result stream is created and written.
				WebServerUtilities.SetWebResponseMime("application/octet-stream");
				var outputStream = WebServerUtilities.CreateWebRequestResultStream();
				var data = m_Server.GetDataForDataTransfer(credentials, dataId);
				if (data != null)
				{
					outputStream.Write(data, 0, data.Length);
				}
				else
				{
					// A null result becomes an ArgumentException, and the catch below serializes
					// it like any other failure.
					throw new ArgumentException("Cannot retrieve client data.");
				}
				return WebServerUtilities.FinishWebRequestResultStream(outputStream);
			}
			catch (Exception ex)
			{
				// The streaming methods report every exception this way, as a returned stream plus
				// a header, not as a typed fault.
				return WebServerUtilities.SerializeExceptionAndSetHeader(OperationContext.Current, ex);
			}
		}

		/// <summary>
		/// Metoda pro stahovani dat.
		/// </summary>
		public Stream DownloadConfiguration()
		{
			try
			{
				var credentials = DataTransferManager.CreateServerCredentialsFromSafeHeaders(OperationContext.Current);
				WebServerUtilities.SetWebResponseMime("text/xml");
				var outputStream = WebServerUtilities.CreateWebRequestResultStream();
				// The configuration uses a fixed data id, so no header is read and no path check
				// is applied.
				var data = m_Server.GetDataForDataTransfer(credentials, ServerConfiguration.AlarmServerConfigurationDataId);
				if (data != null)
				{
					outputStream.Write(data, 0, data.Length);
				}
				else
				{
					throw new ArgumentException("Cannot retrieve the configuration.");
				}
				return WebServerUtilities.FinishWebRequestResultStream(outputStream);
			}
			catch (Exception ex)
			{
				return WebServerUtilities.SerializeExceptionAndSetHeader(OperationContext.Current, ex);
			}
		}

		/// <summary>
		/// Metoda pro upload dat.
		/// </summary>
		public Stream UploadClientData(Stream data)
		{
			try
			{
				var credentials = DataTransferManager.CreateServerCredentialsFromSafeHeaders(OperationContext.Current);
				var encodedDataId = WebServerUtilities.GetHeader(OperationContext.Current, "RALROVO.dataId");
				var description = WebServerUtilities.GetHeaderFromBase64(OperationContext.Current, "RALROVO.dataDescription");
				// The data id is decoded and checked inside the using block, so the decompressed
				// stream is disposed even when decoding or the path check throws.
				using (var dataStream = WebServerUtilities.DecompressStream(OperationContext.Current, data))
				{
					var dataId = DataId.DecodeFromBase64(encodedDataId);
					CheckPathForClientOperation(dataId);
					m_Server.SetPersistentData(credentials, dataId, description, dataStream);
					// Success returns no stream. Only failures produce a body.
					return null;
				}
			}
			catch (Exception ex)
			{
				return WebServerUtilities.SerializeExceptionAndSetHeader(OperationContext.Current, ex);
			}
		}

		/// <summary>
		/// Metoda pro upload dat.
		/// </summary>
		public Stream UploadConfiguration(Stream data)
		{
			try
			{
				var credentials = DataTransferManager.CreateServerCredentialsFromSafeHeaders(OperationContext.Current);
				using (var dataStream = WebServerUtilities.DecompressStream(OperationContext.Current, data))
				{
					// The configuration is stored under its fixed id with an empty description.
					m_Server.SetPersistentData(credentials, ServerConfiguration.AlarmServerConfigurationDataId, String.Empty, dataStream);
				}
				return null;
			}
			catch (Exception ex)
			{
				return WebServerUtilities.SerializeExceptionAndSetHeader(OperationContext.Current, ex);
			}
		}

		#endregion

		/// <summary>
		/// Ziskani Metadata.
		/// </summary>
		public Metadata GetMetadataOfPersistentData(ServerCredentials credentials, DataId dataId)
		{
			try
			{
				// Metadata of stored data is read with the full fault mapping, including
				// UnauthorizedAccessException.
				return m_Server.GetMetadataOfPersistentData(credentials, dataId);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new FaultException<UnauthorizedAccessException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Vrati informace o serveru..
		/// </summary>
		public ServerInfo GetServerInfo(ServerCredentials credentials)
		{
			try
			{
				// Only credential failures become typed faults here.
				return m_Server.GetServerInfo(credentials);
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
		}

		/// <summary>
		/// Vrati informace o serveru a zaroven informuje o aktivite daneho klienta.
		/// </summary>
		public ServerInfo GetServerInfoAndReportActivity(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod)
		{
			try
			{
				// The period arrives as whole seconds and is converted to a TimeSpan, so 30 means
				// 30 seconds.
				return m_Server.GetServerInfoAndReportActivity(credentials, submitterInstanceId, TimeSpan.FromSeconds(prolongationPeriod));
			}
			catch (InvalidCredentialException ex)
			{
				throw new FaultException<InvalidCredentialException>(ex, ex.Message);
			}
			catch (ArgumentNullException ex)
			{
				throw new FaultException<ArgumentNullException>(ex, ex.Message);
			}
			catch (ArgumentException ex)
			{
				throw new FaultException<ArgumentException>(ex, ex.Message);
			}
		}
	}
}
