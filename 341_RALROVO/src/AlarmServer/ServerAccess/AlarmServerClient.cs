/*
 * Wraps a System.ServiceModel client (m_BaseClient) for an alarm server and adds a second channel
 * for bulk data through AlarmServerDataTransferManager. Synchronous calls go straight to the
 * service and rethrow the Detail of typed FaultException<T> faults. Paged reads (changed states,
 * changed metadata, history) loop until the server reports the last chunk and return one array.
 * Asynchronous variants wrap the caller's user state in AlarmServerAsyncAutomation, and their
 * completion handlers reissue the request chunk by chunk, raising the public event once with all
 * records. The change tokens m_GetStatesDataId and m_GetMetadataDataId are per-instance state
 * shared by the sync and async paths.
 */
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Authentication;
using System.ServiceModel;
using System.Threading;
using RALROVO.Core;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using System.ComponentModel;

namespace RALROVO.AlarmServer.ServerAccess
{
   /// <summary>
   /// Credentials, m_Endpoint and m_BaseUri are used here but not declared here, so they come from
   /// GenericServerClient; this class fills m_Endpoint and m_BaseUri in its constructor.
   /// </summary>
   [Obsolete("Use the one from V2 namespace")]
	public class AlarmServerClient : GenericServerClient
	{
		/// <summary>
		/// Page size sent with every history request, sync or async; for example, 1,200 matching
		/// records take at least three requests of up to 500 each.
		/// </summary>
		private const int MaxHistoryChunkSize = 500;

		/// <summary>
		/// Change-tracking token for GetChangedStates. It starts as a fresh GUID in XML string form
		/// and is overwritten with the server's token after each successful chunk, so the next call
		/// picks up where the previous one ended.
		/// </summary>
		private string m_GetStatesDataId;
		/// <summary>
		/// Same role as m_GetStatesDataId, but for GetChangedMetadata; the two tokens advance
		/// independently.
		/// </summary>
		private string m_GetMetadataDataId;
		/// <summary>
		/// Carries every remote call in this class; Dispose closes it.
		/// </summary>
		private AlarmServerAccessClient m_BaseClient;

		/// <summary>
		/// Both relative paths begin with '/', so resolving them against m_BaseUri replaces any
		/// path the base might carry.
		/// </summary>
		private const string ConfigurationRelativeUri = "/sys/cfg";
		private const string ClientDataRelativeUri = "/clients";
		/// <summary>
		/// Runs the asynchronous configuration and client-data transfers; its four completion
		/// callbacks are translated into the four transfer events declared last.
		/// </summary>
		private AlarmServerDataTransferManager m_DataTransfers;
		// Context the transfer completion events are raised on; null raises them on the worker thread.
		private SynchronizationContext m_SynchronizationContext;


		/// <summary>
		/// Events fed by m_BaseClient completions are forwarded as they arrive, with the base
		/// client as sender, and are not posted to m_SynchronizationContext. Only the four transfer
		/// events go through RaiseEvent, and they carry this client as sender.
		/// </summary>
		public event EventHandler<CompleteGetChangedItemsCompletedEventArgs<AlarmRecord>> GetChangedStatesCompleted;
   	public event EventHandler<AsyncCompletedEventArgs> SetAlarmChangeCompleted;
   	public event EventHandler<SetAlarmChangesCompletedEventArgs> SetAlarmChangesCompleted;
   	public event EventHandler<SaveHistoryCompletedEventArgs> SaveHistoryCompleted;
   	public event EventHandler<AsyncCompletedEventArgs> SetAlarmChangeAsCompleted;
   	public event EventHandler<CompleteGetChangedItemsCompletedEventArgs<AlarmRecord>> GetHistoryOfAlarmPointCompleted;
   	public event EventHandler<CompleteGetChangedItemsCompletedEventArgs<AlarmRecord>> GetHistoryOnPathCompleted;
   	public event EventHandler<CompleteGetChangedItemsCompletedEventArgs<MetadataChangeItem>> GetChangedMetadataCompleted;
   	public event EventHandler<AsyncCompletedEventArgs> SetMetadataCompleted;
   	public event EventHandler<AsyncCompletedEventArgs> RemoveMetadataCompleted;
		public event EventHandler<GetMetadataOfPersistentDataCompletedEventArgs> GetMetadataOfPersistentDataCompleted;
      public event EventHandler<GetServerInfoCompletedEventArgs> GetServerInfoCompleted;
      public event EventHandler<GetServerInfoAndReportActivityCompletedEventArgs> GetServerInfoAndReportActivityCompleted;
      public event EventHandler<GetServerVersionCompletedEventArgs> GetServerVersionCompleted;
		public event EventHandler<ConfigurationDownloadCompletedEventArgs> ConfigurationDownloadCompleted;
		public event EventHandler<ClientDataDownloadCompletedEventArgs> ClientDataDownloadCompleted;
		public event EventHandler<DataTransferCompletedEventArgs> ClientDataUploadCompleted;
		public event EventHandler<DataTransferCompletedEventArgs> ConfigurationUploadCompleted;

		/// <summary>
		/// Equivalent to passing true: completion events of transfers are posted to the
		/// SynchronizationContext current at construction.
		/// </summary>
		public AlarmServerClient(string endPointConfigurationName)
			: this(endPointConfigurationName, true)
		{
		}

		/// <summary>
		/// A null server URI keeps the address from the named endpoint configuration.
		/// </summary>
		public AlarmServerClient(string endPointConfigurationName, bool useSynchronizationContext)
			: this(endPointConfigurationName, null, useSynchronizationContext)
		{
		}

		/// <summary>
		/// The base constructor gets a fixed URI, but m_BaseUri is replaced at the end of this
		/// constructor with one derived from the real endpoint, so transfers use the service's
		/// host.
		/// </summary>
		public AlarmServerClient(string endPointConfigurationName, Uri serverUri, bool useSynchronizationContext)
			: base(new Uri("http://localhost:8511/"))
		{
			// GUIDs make the initial tokens unique per client instance.
			m_GetStatesDataId = System.Xml.XmlConvert.ToString(Guid.NewGuid());
			m_GetMetadataDataId = System.Xml.XmlConvert.ToString(Guid.NewGuid());

			// SynchronizationContext.Current is read once, here; constructing on a thread without
			// a context leaves the field null and transfer events then run on the thread that
			// completes the transfer.
			if (useSynchronizationContext)
			{
				m_SynchronizationContext = SynchronizationContext.Current;
			}

			m_BaseClient = new AlarmServerAccessClient(endPointConfigurationName);
			// Overrides only the address; binding and behaviours still come from the named
			// configuration.
			if (serverUri != null)
			{
				m_BaseClient.Endpoint.Address = new EndpointAddress(serverUri);
			}
			// Shares the WCF endpoint with the base class.
			m_Endpoint = m_BaseClient.Endpoint;
			m_DataTransfers = new AlarmServerDataTransferManager();
			// Subscriptions are made before any call can be issued, so no completion can be
			// missed.
			SubscribeEvents();

			// Keeps scheme, host and port only: the endpoint path is cut off the end of the
			// absolute URI by length. For example, an AbsolutePath of "/a/svc" (6 characters) is
			// trimmed, and the transfer URIs become the host root plus "/sys/cfg" or "/clients".
			string addressString = m_BaseClient.Endpoint.Address.Uri.AbsoluteUri;
			addressString = addressString.Substring(0, addressString.Length - m_BaseClient.Endpoint.Address.Uri.AbsolutePath.Length);
			m_BaseUri = new Uri(addressString);
		}

		/// <summary>
		/// Called only from the constructor; since each handler is attached with +=, a second call
		/// would raise every event twice.
		/// </summary>
		private void SubscribeEvents()
		{
			m_BaseClient.GetChangedStatesCompleted += m_BaseClient_GetChangedStatesCompleted;
			m_BaseClient.SetAlarmChangeCompleted += m_BaseClient_SetAlarmChangeCompleted;
			m_BaseClient.SetAlarmChangesCompleted += m_BaseClient_SetAlarmChangesCompleted;
			m_BaseClient.SaveHistoryCompleted += m_BaseClient_SaveHistoryCompleted;
			m_BaseClient.SetAlarmChangeAsCompleted += m_BaseClient_SetAlarmChangeAsCompleted;
			m_BaseClient.GetHistoryOfAlarmPointCompleted += m_BaseClient_GetHistoryOfAlarmPointCompleted;
			m_BaseClient.GetHistoryOnPathCompleted += m_BaseClient_GetHistoryOnPathCompleted;
			m_BaseClient.GetChangedMetadataCompleted += m_BaseClient_GetChangedMetadataCompleted;
			m_BaseClient.SetMetadataCompleted += m_BaseClient_SetMetadataCompleted;
			m_BaseClient.RemoveMetadataCompleted += m_BaseClient_RemoveMetadataCompleted;
			m_BaseClient.GetMetadataOfPersistentDataCompleted += m_BaseClient_GetMetadataOfPersistentDataCompleted;
			m_BaseClient.GetServerInfoCompleted += m_BaseClient_GetServerInfoCompleted;
			m_BaseClient.GetServerInfoAndReportActivityCompleted += m_BaseClient_GetServerInfoAndReportActivityCompleted;
			m_BaseClient.GetServerVersionCompleted += m_BaseClient_GetServerVersionCompleted;
			
			m_DataTransfers.OnConfigurationDownloadCompleted += m_DataTransfers_OnConfigurationDownloadCompleted;
			m_DataTransfers.OnClientDataDownloadCompleted += m_DataTransfers_OnClientDataDownloadCompleted;
			m_DataTransfers.OnClientDataUploadCompleted += m_DataTransfers_OnClientDataUploadCompleted;
			m_DataTransfers.OnConfigurationUploadCompleted += m_DataTransfers_OnConfigurationUploadCompleted;
		}

		/// <summary>
		/// Post is asynchronous, so with a context the handler runs later on the context's thread
		/// and this method returns at once; without one the handler runs inline.
		/// </summary>
		private void RaiseEvent(Action raise)
		{
			if (m_SynchronizationContext != null)
				m_SynchronizationContext.Post(state => raise(), null);
			else
				raise();
		}

		/// <summary>
		/// Builds the event arguments from the transfer result, unwrapping the caller's original
		/// user state from the wrapper created in TransferAsync. The handler is copied to a local
		/// before posting, so the posted lambda never reads the event field again, even if it has
		/// become null by then.
		/// </summary>
		private void m_DataTransfers_OnConfigurationUploadCompleted(String transferId, DataTransferResult result)
		{
			if (this.ConfigurationUploadCompleted != null)
			{
				DataTransferCompletedEventArgs eventArgs = new DataTransferCompletedEventArgs(result.Error, result.Cancelled,
					TransferUserStateWrapper.GetRawUserData(result.DataIdentification.UserStateWrapper), transferId);
				EventHandler<DataTransferCompletedEventArgs> handler = this.ConfigurationUploadCompleted;
				RaiseEvent(() => handler(this, eventArgs));
			}
		}

		private void m_DataTransfers_OnClientDataUploadCompleted(String transferId, DataTransferResult result)
		{
			if (this.ClientDataUploadCompleted != null)
			{
				DataTransferCompletedEventArgs eventArgs = new DataTransferCompletedEventArgs(result.Error, result.Cancelled,
					TransferUserStateWrapper.GetRawUserData(result.DataIdentification.UserStateWrapper), transferId);
				EventHandler<DataTransferCompletedEventArgs> handler = this.ClientDataUploadCompleted;
				RaiseEvent(() => handler(this, eventArgs));
			}
		}

		/// <summary>
		/// result.Data is passed on as whatever the caller's asyncReader produced; no cast is
		/// applied here.
		/// </summary>
		public void m_DataTransfers_OnClientDataDownloadCompleted(String transferId, DataTransferResult result)
		{
			if (this.ClientDataDownloadCompleted != null)
			{
				ClientDataDownloadCompletedEventArgs eventArgs = new ClientDataDownloadCompletedEventArgs(result.Error, result.Cancelled,
					TransferUserStateWrapper.GetRawUserData(result.DataIdentification.UserStateWrapper), transferId, result.Data);
				EventHandler<ClientDataDownloadCompletedEventArgs> handler = this.ClientDataDownloadCompleted;
				RaiseEvent(() => handler(this, eventArgs));
			}
		}

		private void m_DataTransfers_OnConfigurationDownloadCompleted(String transferId, DataTransferResult result)
		{
			if (this.ConfigurationDownloadCompleted != null)
			{
				// The 'as' cast yields null when Data is not a ServerConfiguration, for example
				// when the transfer failed before the reader ran.
				ConfigurationDownloadCompletedEventArgs eventArgs = new ConfigurationDownloadCompletedEventArgs(result.Error, result.Cancelled,
					TransferUserStateWrapper.GetRawUserData(result.DataIdentification.UserStateWrapper), transferId, result.Data as ServerConfiguration);
				EventHandler<ConfigurationDownloadCompletedEventArgs> handler = this.ConfigurationDownloadCompleted;
				RaiseEvent(() => handler(this, eventArgs));
			}
		}

      /// <summary>
      /// This handler and the other plain forwarders below pass sender and arguments through
      /// unchanged; no paging or state is involved.
      /// </summary>
      void m_BaseClient_SetAlarmChangeCompleted(object sender, AsyncCompletedEventArgs e)
      {
         if (this.SetAlarmChangeCompleted != null)
            this.SetAlarmChangeCompleted(sender, e);
      }

		private void m_BaseClient_SetAlarmChangesCompleted(object sender, SetAlarmChangesCompletedEventArgs e)
		{
			if (this.SetAlarmChangesCompleted != null)
				this.SetAlarmChangesCompleted(sender, e);
		}

		private void m_BaseClient_SaveHistoryCompleted(object sender, SaveHistoryCompletedEventArgs e)
		{
			if (this.SaveHistoryCompleted != null)
				this.SaveHistoryCompleted(sender, e);
		}

		private void m_BaseClient_SetAlarmChangeAsCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (this.SetAlarmChangeAsCompleted != null)
				this.SetAlarmChangeAsCompleted(sender, e);
		}

		/// <summary>
		/// History chunks carry no token, so null is passed and newDataIdToken only absorbs the
		/// worker's write. The server signals more data with nextOffset &gt; -1; after an error the
		/// chunk is treated as final with no records.
		/// </summary>
		private void m_BaseClient_GetHistoryOfAlarmPointCompleted(object sender, GetHistoryOfAlarmPointCompletedEventArgs e)
		{
			String newDataIdToken = null;
			GetChangesWorkerParams<AlarmRecord> parms;
			if (e.Error == null)
				parms = new GetChangesWorkerParams<AlarmRecord>(e, null, e.nextOffset > -1, e.Result);
			else
				parms = new GetChangesWorkerParams<AlarmRecord>(e, null, false, null);

			CompleteGetChangedItemsCompletedEventArgs<AlarmRecord> eventArgs = CompleteGetChangesWorker(parms, ref newDataIdToken,
				() =>
				{
					// The automation object was created in GetHistoryOfAlarmPointAsync and holds
					// the definition needed to ask for the next page.
					AlarmServerAsyncAutomation<AlarmRecord> myUserData = e.UserState as AlarmServerAsyncAutomation<AlarmRecord>;
					// Reissues with the same automation object as user state, so its RecordStorage
					// keeps accumulating across chunks; the new offset comes from the server's
					// reply.
					m_BaseClient.GetHistoryOfAlarmPointAsync(this.Credentials, myUserData.AlarmPointHistoryDefinition.Value, e.nextOffset, MaxHistoryChunkSize, e.UserState);
				});

			if (eventArgs != null && this.GetHistoryOfAlarmPointCompleted != null)
				this.GetHistoryOfAlarmPointCompleted(sender, eventArgs);
		}

		private void m_BaseClient_GetHistoryOnPathCompleted(object sender, GetHistoryOnPathCompletedEventArgs e)
		{
			String newDataIdToken = null;
			GetChangesWorkerParams<AlarmRecord> parms;
			if (e.Error == null)
				parms = new GetChangesWorkerParams<AlarmRecord>(e, null, e.nextOffset > -1, e.Result);
			else
				parms = new GetChangesWorkerParams<AlarmRecord>(e, null, false, null);

			CompleteGetChangedItemsCompletedEventArgs<AlarmRecord> eventArgs = CompleteGetChangesWorker(parms, ref newDataIdToken,
				() =>
				{
					AlarmServerAsyncAutomation<AlarmRecord> myUserData = e.UserState as AlarmServerAsyncAutomation<AlarmRecord>;
					m_BaseClient.GetHistoryOnPathAsync(this.Credentials, myUserData.TreeHistoryDefinition.Value, e.nextOffset, MaxHistoryChunkSize, e.UserState);
				});

			if (eventArgs != null && this.GetHistoryOnPathCompleted != null)
				this.GetHistoryOnPathCompleted(sender, eventArgs);
		}

		private void m_BaseClient_SetMetadataCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (this.SetMetadataCompleted != null)
				this.SetMetadataCompleted(sender, e);
		}

		private void m_BaseClient_RemoveMetadataCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (this.RemoveMetadataCompleted != null)
				this.RemoveMetadataCompleted(sender, e);
		}

		private void m_BaseClient_GetMetadataOfPersistentDataCompleted(object sender, GetMetadataOfPersistentDataCompletedEventArgs e)
		{
			if (this.GetMetadataOfPersistentDataCompleted != null)
				this.GetMetadataOfPersistentDataCompleted(sender, e);
		}

		private void m_BaseClient_GetServerInfoCompleted(object sender, GetServerInfoCompletedEventArgs e)
		{
			if (this.GetServerInfoCompleted != null)
				this.GetServerInfoCompleted(sender, e);
		}

		private void m_BaseClient_GetServerInfoAndReportActivityCompleted(object sender, GetServerInfoAndReportActivityCompletedEventArgs e)
		{
			if (this.GetServerInfoAndReportActivityCompleted != null)
				this.GetServerInfoAndReportActivityCompleted(sender, e);
		}

		private void m_BaseClient_GetServerVersionCompleted(object sender, GetServerVersionCompletedEventArgs e)
		{
			if (this.GetServerVersionCompleted != null)
				this.GetServerVersionCompleted(sender, e);
		}

		/// <summary>
		/// Shared completion logic for all paged async reads. It returns null when another chunk
		/// was requested, and otherwise returns the finished event arguments. Trace: a first reply
		/// with 500 records and NotFinishedYet stores 500 and calls nextChunkReader; a second reply
		/// with 120 records and NotFinishedYet false appends them and returns all 620. A single
		/// reply with NotFinishedYet false returns the server's array directly.
		/// </summary>
		private static CompleteGetChangedItemsCompletedEventArgs<T> CompleteGetChangesWorker<T>(GetChangesWorkerParams<T> parms,
			ref String tokenToChange, Action nextChunkReader)
		{
			CompleteGetChangedItemsCompletedEventArgs<T> eventArgs;

			// The user state of every paged request is the AlarmServerAsyncAutomation created by
			// the public Async method; the caller's own state is nested inside it.
			AlarmServerAsyncAutomation<T> myUserData = parms.EventArgs.UserState as AlarmServerAsyncAutomation<T>;
			try
			{
				if (parms.EventArgs.Error == null)
				{
					// The token is written before nextChunkReader runs, so a reader that reads the
					// token field sends the new token, not the old one.
					tokenToChange = parms.NewDataIdToken;
					if (parms.NotFinishedYet)
					{
						myUserData.AddRecordsToStorage(parms.Result);

						// The follow-up request completes later into the same handler, which calls
						// this worker again.
						nextChunkReader();

						// Null tells the calling handler not to raise its public event yet.
						eventArgs = null;
					}
					else
					{
						// RecordStorage is non-null only if earlier chunks were stored, so the
						// last chunk is appended and everything returned as one array.
						if (myUserData.RecordStorage != null)
						{
							myUserData.AddRecordsToStorage(parms.Result);

							eventArgs = new CompleteGetChangedItemsCompletedEventArgs<T>(myUserData.RecordStorage.ToArray(),
								parms.EventArgs.Error, parms.EventArgs.Cancelled, myUserData.UserState);
						}
						else
							eventArgs = new CompleteGetChangedItemsCompletedEventArgs<T>(parms.Result, parms.EventArgs.Error, parms.EventArgs.Cancelled, myUserData.UserState);
					}
				}
				else
				{
					// On a server error any records from earlier chunks are dropped, Cancelled is
					// reported as false and the token is left unchanged.
					eventArgs = new CompleteGetChangedItemsCompletedEventArgs<T>(null, parms.EventArgs.Error, false, myUserData.UserState);
				}
			}
			catch(Exception exc)
			{
				// An exception thrown while storing records or issuing the next request becomes
				// the Error of the completion event instead of escaping into the service client's
				// callback.
				eventArgs = new CompleteGetChangedItemsCompletedEventArgs<T>(null, exc, false, myUserData.UserState);
			}

			return eventArgs;
		}

		/// <summary>
		/// Passing m_GetStatesDataId by ref lets the worker store the server's new token in the
		/// field that both the next async chunk and later sync calls read.
		/// </summary>
		private void m_BaseClient_GetChangedStatesCompleted(object sender, GetChangedStatesCompletedEventArgs e)
		{
			GetChangesWorkerParams<AlarmRecord> parms;
			if (e.Error == null)
				parms = new GetChangesWorkerParams<AlarmRecord>(e, e.dataIdToken, e.notFinishedYet, e.Result);
			else
				parms = new GetChangesWorkerParams<AlarmRecord>(e, null, false, null);

			CompleteGetChangedItemsCompletedEventArgs<AlarmRecord> eventArgs = CompleteGetChangesWorker(parms, ref m_GetStatesDataId,
				() =>
				{
					AlarmServerAsyncAutomation<AlarmRecord> myUserData = e.UserState as AlarmServerAsyncAutomation<AlarmRecord>;
					// AdditionalParams were saved in the automation object by
					// GetChangedStatesAsync so every chunk repeats the same request.
					m_BaseClient.GetChangedStatesAsync(this.Credentials, myUserData.AdditionalParams, m_GetStatesDataId, e.UserState);
				});

			if (eventArgs != null && this.GetChangedStatesCompleted != null)
				this.GetChangedStatesCompleted(sender, eventArgs);
		}

		private void m_BaseClient_GetChangedMetadataCompleted(object sender, GetChangedMetadataCompletedEventArgs e)
		{
			GetChangesWorkerParams<MetadataChangeItem> parms;
			if (e.Error == null)
				parms = new GetChangesWorkerParams<MetadataChangeItem>(e, e.dataIdToken, e.notFinishedYet, e.Result);
			else
				parms = new GetChangesWorkerParams<MetadataChangeItem>(e, null, false, null);

			// Same flow as for states, but it advances the metadata token and needs no extra
			// request parameters.
			CompleteGetChangedItemsCompletedEventArgs<MetadataChangeItem> eventArgs = CompleteGetChangesWorker(parms, ref m_GetMetadataDataId,
				() =>
				{
					m_BaseClient.GetChangedMetadataAsync(this.Credentials, m_GetMetadataDataId, e.UserState);
				});

			if (eventArgs != null && this.GetChangedMetadataCompleted != null)
				this.GetChangedMetadataCompleted(sender, eventArgs);
		}

		/// <summary>
		/// One synchronous page: the filler performs a single remote call and reports whether more
		/// follow.
		/// </summary>
		private delegate ChangedItemsFillerResult<T> ChangedItemsFillerDelegate<T>();

		private struct ChangedItemsFillerResult<T>
		{
			public bool NotFinishedYet;
			public T[] Result;

			public ChangedItemsFillerResult(bool notFinishedYet, T[] result)
			{
				this.NotFinishedYet = notFinishedYet;
				this.Result = result;
			}
		}

		/// <summary>
		/// Calls filler until a page reports NotFinishedYet false and joins the pages. If the first
		/// page is also the last, its array is returned as is with no copy. Three typed faults are
		/// turned into their Detail exception, so callers see the server-side exception type; other
		/// faults propagate unchanged.
		/// </summary>
		private static T[] GetChangedItems<T>(ChangedItemsFillerDelegate<T> filler)
		{
			try
			{
				List<T> recordStorage = null;

				bool isFirstInvoke = true;

				ChangedItemsFillerResult<T> filledResult;
				do
				{
					filledResult = filler.Invoke();

					if (isFirstInvoke)
					{
						isFirstInvoke = false;
						// The list is created only when paging is needed; a one-page answer never
						// reaches AddRange.
						if (filledResult.NotFinishedYet)
						{
							if (recordStorage == null)
								recordStorage = new List<T>();
						}
						else
						{
							return filledResult.Result;
						}
					}

					// AddRange throws if a page's Result is null.
					recordStorage.AddRange(filledResult.Result);
				} while (filledResult.NotFinishedYet);

				return recordStorage.ToArray();
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
		}

		/// <summary>
		/// Each page call passes m_GetStatesDataId by ref, so the token advances page by page and
		/// stays advanced for the next call to this method or its async variant.
		/// </summary>
		public AlarmRecord[] GetChangedStates(AdditionalParameter[] additionalParams)
		{
			return GetChangedItems<AlarmRecord>(
				() =>
				{
					bool notFinishedYet;
					AlarmRecord[] result = m_BaseClient.GetChangedStates(this.Credentials, additionalParams, ref m_GetStatesDataId, out notFinishedYet);

					return new ChangedItemsFillerResult<AlarmRecord>(notFinishedYet, result);
				});
		}

		public void GetChangedStatesAsync(AdditionalParameter[] additionalParams)
		{
			this.GetChangedStatesAsync(additionalParams, null);
		}

		/// <summary>
		/// The automation object wraps the caller's state so completion handlers can find both the
		/// accumulated records and the parameters for the next chunk; the event reports the
		/// caller's original state.
		/// </summary>
		public void GetChangedStatesAsync(AdditionalParameter[] additionalParams, object userState)
		{
			AlarmServerAsyncAutomation<AlarmRecord> uState = new AlarmServerAsyncAutomation<AlarmRecord>(userState);
			uState.AdditionalParams = additionalParams;
			m_BaseClient.GetChangedStatesAsync(this.Credentials, additionalParams, m_GetStatesDataId, uState);
		}

		/// <summary>
		/// Unwraps four fault types, including UnauthorizedAccessException, into the exception
		/// carried in Detail.
		/// </summary>
		public void SetAlarmChange(AlarmRecord alarmRecord)
		{
			try
			{
				m_BaseClient.SetAlarmChange(this.Credentials, alarmRecord);
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<UnauthorizedAccessException> exc)
			{
				throw exc.Detail;
			}
		}

      public void SetAlarmChangeAsync(AlarmRecord alarmRecord)
      {
         this.SetAlarmChangeAsync(alarmRecord, null);
      }

		/// <summary>
		/// No paging here, so the caller's state goes to the service client as is and the
		/// completion is forwarded unchanged.
		/// </summary>
		public void SetAlarmChangeAsync(AlarmRecord alarmRecord, object userState)
		{
         m_BaseClient.SetAlarmChangeAsync(this.Credentials, alarmRecord, userState);
		}

		/// <summary>
		/// Returns the service's per-call result object; only three fault types are unwrapped, so
		/// an access fault stays a FaultException.
		/// </summary>
		public OperationOnMultipleRecordsResult SetAlarmChanges(AlarmRecord[] alarmRecords)
		{
			try
			{
				return m_BaseClient.SetAlarmChanges(this.Credentials, alarmRecords);
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
		}

		public void SetAlarmChangesAsync(AlarmRecord[] alarmRecords)
		{
         this.SetAlarmChangesAsync(alarmRecords, null);
		}

		public void SetAlarmChangesAsync(AlarmRecord[] alarmRecords, object userState)
		{
         m_BaseClient.SetAlarmChangesAsync(this.Credentials, alarmRecords, userState);
		}

		public OperationOnMultipleRecordsResult SaveHistory(AlarmRecord[] alarmRecords)
		{
			try
			{
				return m_BaseClient.SaveHistory(this.Credentials, alarmRecords);
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
		}

		public void SaveHistoryAsync(AlarmRecord[] alarmRecords)
		{
         this.SaveHistoryAsync(alarmRecords, null);
		}

		public void SaveHistoryAsync(AlarmRecord[] alarmRecords, object userState)
		{
         m_BaseClient.SaveHistoryAsync(this.Credentials, alarmRecords, userState);
		}

		/// <summary>
		/// The service call takes the impersonated user before the record, the reverse of this
		/// method's parameter order.
		/// </summary>
		public void SetAlarmChangeAs(AlarmRecord alarmRecord, JalmeDor.Domain.Shared.RemoteAccess.UserInfo impersonateUser)
		{
			try
			{
				m_BaseClient.SetAlarmChangeAs(this.Credentials, impersonateUser, alarmRecord);
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<UnauthorizedAccessException> exc)
			{
				throw exc.Detail;
			}
		}

		public void SetAlarmChangeAsAsync(AlarmRecord alarmRecord, JalmeDor.Domain.Shared.RemoteAccess.UserInfo impersonateUser)
		{
			this.SetAlarmChangeAsAsync(alarmRecord, impersonateUser, null);
		}

		public void SetAlarmChangeAsAsync(AlarmRecord alarmRecord, JalmeDor.Domain.Shared.RemoteAccess.UserInfo impersonateUser, object userState)
		{
			m_BaseClient.SetAlarmChangeAsAsync(this.Credentials, impersonateUser, alarmRecord, userState);
		}

		/// <summary>
		/// One history page plus the offset at which the next page starts.
		/// </summary>
		private struct HistoryChunkResult
		{
			public int NextOffset;
			public AlarmRecord[] Result;

			public HistoryChunkResult(int nextOffset, AlarmRecord[] result)
			{
				this.NextOffset = nextOffset;
				this.Result = result;
			}
		}

		/// <summary>
		/// Receives the offset to request and returns that page.
		/// </summary>
		private delegate HistoryChunkResult GetNextHistoryChunkDelegate(int offset);

		/// <summary>
		/// Pages through history while NextOffset &gt; 0. Trace with pages of 500: offset 0 returns
		/// 500 records and NextOffset 500, a list is created; offset 500 returns 80 records and
		/// NextOffset 0, so the loop ends with 580 records. A first page with NextOffset 0 or below
		/// is returned directly.
		/// </summary>
		private static AlarmRecord[] GetWholeHistory(GetNextHistoryChunkDelegate getNextChunk)
		{
			List<AlarmRecord> recordStorage = null;
			// NextOffset 0 makes the first request start at the beginning.
			HistoryChunkResult receivedData = new HistoryChunkResult(0, null);

			bool isFirstInvoke = true;

			do
			{
				receivedData = getNextChunk(receivedData.NextOffset);

				if (isFirstInvoke)
				{
					isFirstInvoke = false;
					if (receivedData.NextOffset > 0)
					{
						if (recordStorage == null)
							recordStorage = new List<AlarmRecord>(receivedData.Result.Length);
					}
					else
					{
						return receivedData.Result;
					}
				}

				recordStorage.AddRange(receivedData.Result);
			} while (receivedData.NextOffset > 0);

			return recordStorage.ToArray();
		}

		public AlarmRecord[] GetHistoryOfAlarmPoint(AlarmPointHistoryDefinition alarmPointHistoryDefinition)
		{
			try
			{
				// The anonymous method fills both struct fields, taking NextOffset from the out
				// parameter and Result from the return value.
				return GetWholeHistory(
					delegate(int offset) { HistoryChunkResult ret; ret.Result = m_BaseClient.GetHistoryOfAlarmPoint(out ret.NextOffset, this.Credentials, alarmPointHistoryDefinition, offset, MaxHistoryChunkSize); return ret; });
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<UnauthorizedAccessException> exc)
			{
				throw exc.Detail;
			}
		}

		public void GetHistoryOfAlarmPointAsync(AlarmPointHistoryDefinition alarmPointHistoryDefinition)
		{
			this.GetHistoryOfAlarmPointAsync(alarmPointHistoryDefinition, null);
		}

		/// <summary>
		/// Starts at offset 0; later pages are requested by
		/// m_BaseClient_GetHistoryOfAlarmPointCompleted using the definition stored here.
		/// </summary>
		public void GetHistoryOfAlarmPointAsync(AlarmPointHistoryDefinition alarmPointHistoryDefinition, object userState)
		{
			AlarmServerAsyncAutomation<AlarmRecord> uState = new AlarmServerAsyncAutomation<AlarmRecord>(userState);
			uState.AlarmPointHistoryDefinition = alarmPointHistoryDefinition;

			m_BaseClient.GetHistoryOfAlarmPointAsync(this.Credentials, alarmPointHistoryDefinition, 0, MaxHistoryChunkSize, uState);
		}

		public AlarmRecord[] GetHistoryOnPath(TreeHistoryDefinition treeHistoryDefinition)
		{
			try
			{
				return GetWholeHistory(
					delegate(int offset) { HistoryChunkResult ret; ret.Result = m_BaseClient.GetHistoryOnPath(out ret.NextOffset, this.Credentials, treeHistoryDefinition, offset, MaxHistoryChunkSize); return ret; });
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<UnauthorizedAccessException> exc)
			{
				throw exc.Detail;
			}
		}

		public void GetHistoryOnPathAsync(TreeHistoryDefinition treeHistoryDefinition)
		{
			this.GetHistoryOnPathAsync(treeHistoryDefinition, null);
		}

		/// <summary>
		/// Same paging flow as the alarm-point history, with the tree definition stored for
		/// follow-up requests.
		/// </summary>
		public void GetHistoryOnPathAsync(TreeHistoryDefinition treeHistoryDefinition, object userState)
		{
			AlarmServerAsyncAutomation<AlarmRecord> uState = new AlarmServerAsyncAutomation<AlarmRecord>(userState);
			uState.TreeHistoryDefinition = treeHistoryDefinition;

			m_BaseClient.GetHistoryOnPathAsync(this.Credentials, treeHistoryDefinition, 0, MaxHistoryChunkSize, uState);
		}

		/// <summary>
		/// Unwraps the same four fault types as SetAlarmChange.
		/// </summary>
		public void SetMetadata(PathDefinition where, MetadataItem[] metadata)
		{
			try
			{
				m_BaseClient.SetMetadata(this.Credentials, where, metadata);
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<UnauthorizedAccessException> exc)
			{
				throw exc.Detail;
			}
		}

		public void SetMetadataAsync(PathDefinition where, MetadataItem[] metadata)
		{
			this.SetMetadataAsync(where, metadata, null);
		}

		public void SetMetadataAsync(PathDefinition where, MetadataItem[] metadata, object userState)
		{
			m_BaseClient.SetMetadataAsync(this.Credentials, where, metadata, userState);
		}

		/// <summary>
		/// Pages through metadata changes, advancing m_GetMetadataDataId by ref on each page.
		/// </summary>
		public MetadataChangeItem[] GetChangedMetadata()
		{
			return GetChangedItems<MetadataChangeItem>(
				() =>
				{
					bool notFinishedYet;
					MetadataChangeItem[] result = m_BaseClient.GetChangedMetadata(this.Credentials, ref m_GetMetadataDataId, out notFinishedYet);

					return new ChangedItemsFillerResult<MetadataChangeItem>(notFinishedYet, result);
				});
		}

		public void GetChangedMetadataAsync()
		{
			this.GetChangedMetadataAsync(null);
		}

		/// <summary>
		/// The automation object holds only the caller's state here; the next-chunk request needs
		/// nothing but the shared token.
		/// </summary>
		public void GetChangedMetadataAsync(object userState)
		{
			AlarmServerAsyncAutomation<MetadataChangeItem> uState = new AlarmServerAsyncAutomation<MetadataChangeItem>(userState);
			m_BaseClient.GetChangedMetadataAsync(this.Credentials, m_GetMetadataDataId, uState);
		}

		/// <summary>
		/// Unwraps the same four fault types as SetMetadata.
		/// </summary>
		public void RemoveMetadata(PathDefinition where, String[] keys)
		{
			try
			{
				m_BaseClient.RemoveMetadata(this.Credentials, where, keys);
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<UnauthorizedAccessException> exc)
			{
				throw exc.Detail;
			}
		}

		public void RemoveMetadataAsync(PathDefinition where, String[] keys)
		{
			this.RemoveMetadataAsync(where, keys, null);
		}

		public void RemoveMetadataAsync(PathDefinition where, String[] keys, object userState)
		{
			m_BaseClient.RemoveMetadataAsync(this.Credentials, where, keys, userState);
		}

		/// <summary>
		/// Single call with no paging; four fault types are unwrapped.
		/// </summary>
		public Metadata GetMetadataOfPersistentData(DataId dataId)
		{
			try
			{
				return m_BaseClient.GetMetadataOfPersistentData(this.Credentials, dataId);
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<UnauthorizedAccessException> exc)
			{
				throw exc.Detail;
			}
		}

		public void GetMetadataOfPersistentDataAsync(DataId dataId)
		{
			this.GetMetadataOfPersistentDataAsync(dataId, null);
		}

		public void GetMetadataOfPersistentDataAsync(DataId dataId, object userState)
		{
			m_BaseClient.GetMetadataOfPersistentDataAsync(this.Credentials, dataId, userState);
		}

		/// <summary>
		/// Sends no credentials and unwraps no faults.
		/// </summary>
		public Int32 GetServerVersion()
		{
			return m_BaseClient.GetServerVersion();
		}

		public void GetServerVersionAsync()
		{
			this.GetServerVersionAsync(null);
		}

		public void GetServerVersionAsync(object userState)
		{
			m_BaseClient.GetServerVersionAsync(userState);
		}

		/// <summary>
		/// Only an InvalidCredentialException fault is unwrapped; any other fault reaches the
		/// caller as a FaultException.
		/// </summary>
		public ServerInfo GetServerInfo()
		{
			try
			{
				return m_BaseClient.GetServerInfo(this.Credentials);
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
		}

		public void GetServerInfoAsync()
		{
			this.GetServerInfoAsync(null);
		}

		public void GetServerInfoAsync(object userState)
		{
			m_BaseClient.GetServerInfoAsync(this.Credentials, userState);
		}

		/// <summary>
		/// Unwraps argument and credential faults; what prolongationPeriod means is decided by the
		/// service.
		/// </summary>
		public ServerInfo GetServerInfoAndReportActivity(String submitterInstanceId, Int32 prolongationPeriod)
		{
			try
			{
				return m_BaseClient.GetServerInfoAndReportActivity(this.Credentials, submitterInstanceId, prolongationPeriod);
			}
			catch (FaultException<ArgumentNullException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<ArgumentException> exc)
			{
				throw exc.Detail;
			}
			catch (FaultException<InvalidCredentialException> exc)
			{
				throw exc.Detail;
			}
		}

		public void GetServerInfoAndReportActivityAsync(String submitterInstanceId, Int32 prolongationPeriod)
		{
			this.GetServerInfoAndReportActivityAsync(submitterInstanceId, prolongationPeriod, null);
		}

		public void GetServerInfoAndReportActivityAsync(String submitterInstanceId, Int32 prolongationPeriod, object userState)
		{
			m_BaseClient.GetServerInfoAndReportActivityAsync(this.Credentials, submitterInstanceId, prolongationPeriod, userState);
		}

		/// <summary>
		/// Closes the transfer manager before the service client; nothing is closed when called
		/// with false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_DataTransfers.Close();
				m_BaseClient.Close();
			}
		}

		/// <summary>
		/// Returns the transfer id from the transfer manager; the outcome arrives through
		/// ClientDataDownloadCompleted, whose Data is the value produced by asyncReader.
		/// </summary>
		public String DownloadClientDataAsync(DataId dataId, AsyncReadFromStreamDelegate asyncReader,
			DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, TransferCompression compression, object userState)
		{
			// Every transfer sends credentials as extra headers, as the transfer channel does not
			// use the service client's credentials.
			Dictionary<String, String> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(this.Credentials);
			// The requested item is identified by its DataId in base64 in an extra header.
			extraHeaders.Add("RALROVO.dataId", dataId.EncodeToBase64());

			return TransferAsync(ClientDataRelativeUri, new SystemDataUserState(SystemDataType.DownloadClientData, null, userState),
				asyncReader, null, progressAndCancellationCallback, compression, extraHeaders);
		}

		/// <summary>
		/// Blocks until the transfer ends; reader is handed the response stream, and a failure
		/// returned by TransferSync is thrown here.
		/// </summary>
		public void DownloadClientData(DataId dataId, TransferCompression compression, SyncReadFromStreamDelegate reader)
		{
			Dictionary<String, String> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(this.Credentials);
			extraHeaders.Add("RALROVO.dataId", dataId.EncodeToBase64());

			Exception exc = TransferSync(ClientDataRelativeUri, reader, null, compression, extraHeaders);
			if (exc != null)
				throw exc;
		}

		/// <summary>
		/// Configuration always travels GZip-compressed; the reader parses the stream, and the
		/// parsed object becomes the Data cast in the completion handler.
		/// </summary>
		public String DownloadConfigurationAsync(DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, object userState)
		{
			Dictionary<String, String> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(this.Credentials);

			return TransferAsync(ConfigurationRelativeUri, new SystemDataUserState(SystemDataType.DownloadConfiguration, null, userState),
				delegate(Stream stream, object userData) { return ServerConfiguration.Load(stream); }, 
				null, progressAndCancellationCallback, TransferCompression.GZip, extraHeaders);
		}

		public ServerConfiguration DownloadConfiguration()
		{
			ServerConfiguration serverConfig = null;
			Dictionary<String, String> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(this.Credentials);
			// The reader assigns serverConfig through the closure, so it is still null if the
			// transfer failed before the reader ran.
			Exception exc = TransferSync(ConfigurationRelativeUri, delegate(Stream stream) { serverConfig = ServerConfiguration.Load(stream); }, null, TransferCompression.GZip, extraHeaders);
			if (exc != null)
				throw exc;

			return serverConfig;
		}

		/// <summary>
		/// Adds the DataId header and, only when a description is set, a description header encoded
		/// with WebServerUtilities.ConvertToSafeBase64.
		/// </summary>
		private static void AddDataTransferExtraHeaders(ref DataId dataId, ref MetadataClientPart metadata, Dictionary<String, String> extraHeaders)
		{
			extraHeaders.Add("RALROVO.dataId", dataId.EncodeToBase64());

			if (metadata.Description != null)
			{
				extraHeaders.Add("RALROVO.dataDescription", WebServerUtilities.ConvertToSafeBase64(metadata.Description));
			}
		}

		/// <summary>
		/// Convenience overload: the stream is copied inside the writer delegate, which runs when
		/// the transfer manager writes the request, not during this call, so content must stay
		/// readable until then.
		/// </summary>
		public String UploadClientDataAsync(DataId dataId, MetadataClientPart metadata, Stream content, 
			DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, TransferCompression compression, object userState)
		{
			return this.UploadClientDataAsync(dataId, metadata, delegate(Stream stream, object userData) { content.CopyStream(stream);}, 
				progressAndCancellationCallback, compression, userState);
		}

		/// <summary>
		/// Completion is reported through ClientDataUploadCompleted with the returned transfer id.
		/// </summary>
		public String UploadClientDataAsync(DataId dataId, MetadataClientPart metadata, AsyncWriteToStreamDelegate asyncWriter,
			DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, TransferCompression compression, object userState)
		{
			Dictionary<String, String> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(this.Credentials);
			AddDataTransferExtraHeaders(ref dataId, ref metadata, extraHeaders);

			return TransferAsync(ClientDataRelativeUri, new SystemDataUserState(SystemDataType.UploadClientData, null, userState),
				null, asyncWriter, progressAndCancellationCallback, compression, extraHeaders);
		}

		/// <summary>
		/// The content stream is copied within the synchronous transfer, before this method
		/// returns.
		/// </summary>
		public void UploadClientData(DataId dataId, MetadataClientPart metadata, Stream content, TransferCompression compression)
		{
			this.UploadClientData(dataId, metadata, delegate(Stream stream) { content.CopyStream(stream); }, compression);
		}

      /// <summary>
      /// Blocks until the upload ends and throws the exception TransferSync returns.
      /// </summary>
      public void UploadClientData(DataId dataId, MetadataClientPart metadata, SyncWriteToStreamDelegate syncWriter, TransferCompression compression)
		{
			Dictionary<String, String> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(this.Credentials);
			AddDataTransferExtraHeaders(ref dataId, ref metadata, extraHeaders);

			Exception exc = TransferSync(ClientDataRelativeUri, null, syncWriter, compression, extraHeaders);
			if (exc != null)
				throw exc;
		}

		/// <summary>
		/// The configuration is serialized into the request stream when the transfer writes, always
		/// with GZip.
		/// </summary>
		public String UploadConfigurationAsync(ServerConfiguration configuration, 
			DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, object userState)
		{
			Dictionary<String, String> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(this.Credentials);

			return TransferAsync(ConfigurationRelativeUri, new SystemDataUserState(SystemDataType.UploadConfiguration, null, userState), null,
				delegate(Stream stream, object userData) { configuration.Save(stream, null); }, 
				progressAndCancellationCallback, TransferCompression.GZip, extraHeaders);
		}

		/// <summary>
		/// Synchronous counterpart of UploadConfigurationAsync; configuration is saved straight
		/// into the request stream.
		/// </summary>
		public void UploadConfiguration(ServerConfiguration configuration)
		{
			Dictionary<String, String> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(this.Credentials);

			Exception exc = TransferSync(ConfigurationRelativeUri, null,
				delegate(Stream stream) { configuration.Save(stream, null); }, TransferCompression.GZip, extraHeaders);
			if (exc != null)
				throw exc;
		}

		/// <summary>
		/// Resolves the target against m_BaseUri and starts a transfer; the wrapper rides with the
		/// data identification so completion handlers can unwrap the caller's state.
		/// </summary>
		private String TransferAsync(String relativeUri, TransferUserStateWrapper userStateWrapper,
			AsyncReadFromStreamDelegate asyncReader, AsyncWriteToStreamDelegate asyncWriter,
			DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, TransferCompression compression, IDictionary<String, String> extraHeaders)
		{
			Uri dataUri = new Uri(m_BaseUri, relativeUri);
			return m_DataTransfers.StartTransfer(new DataIdentification(dataUri, userStateWrapper), asyncReader, asyncWriter,
				progressAndCancellationCallback, userStateWrapper, compression, extraHeaders);
		}

		/// <summary>
		/// Returns the failure instead of throwing, and callers throw it. A reader takes precedence
		/// over a writer, and with neither an ArgumentException is returned without contacting the
		/// server.
		/// </summary>
		private Exception TransferSync(String relativeUri, SyncReadFromStreamDelegate syncReader,
			SyncWriteToStreamDelegate syncWriter, TransferCompression compression, IDictionary<String, String> extraHeaders)
		{
			Uri dataUri = new Uri(m_BaseUri, relativeUri);
			if (syncReader != null)
				return DataTransferManager.TransferSynchronously(new DataIdentification(dataUri, null), syncReader, compression, extraHeaders);
			else if (syncWriter != null)
				return DataTransferManager.TransferSynchronously(new DataIdentification(dataUri, null), null, syncWriter, compression, extraHeaders);
			else
				return new ArgumentException("reader or writer must be defined");
		}

		#region Alarm server automation

		/// <summary>
		/// Per-request state for the async paged reads: the caller's user state, records gathered
		/// so far and the request parameters needed to ask for the next chunk. One instance lives
		/// for one logical request and is passed along as user state with every chunk.
		/// </summary>
		private class AlarmServerAsyncAutomation<T>
		{
			private object m_UserState;
			/// <summary>
			/// Stays null until a chunk is stored, which tells CompleteGetChangesWorker whether
			/// earlier chunks exist.
			/// </summary>
			private List<T> m_RecordStorage;
			/// <summary>
			/// Nullable so that only the history kind actually requested is set; the completion
			/// handlers read .Value of the one they need.
			/// </summary>
			private AlarmPointHistoryDefinition? m_AlarmPointHistoryDefinition;
			private TreeHistoryDefinition? m_TreeHistoryDefinition;
			private AdditionalParameter[] m_AdditionalParams;


			public object UserState { get { return m_UserState; } set { m_UserState = value; } }
			public List<T> RecordStorage { get { return m_RecordStorage; } set { m_RecordStorage = value; } }
			public AlarmPointHistoryDefinition? AlarmPointHistoryDefinition { get { return m_AlarmPointHistoryDefinition; } set { m_AlarmPointHistoryDefinition = value; } }
			public TreeHistoryDefinition? TreeHistoryDefinition { get { return m_TreeHistoryDefinition; } set { m_TreeHistoryDefinition = value; } }
			public AdditionalParameter[] AdditionalParams { get { return m_AdditionalParams; } set { m_AdditionalParams = value; } }
			
			public AlarmServerAsyncAutomation(object userState)
			{
				Reset(userState);
			}

			/// <summary>
			/// Clears stored records but keeps the history definitions and additional parameters.
			/// </summary>
			public void Reset(object userState)
			{
				m_UserState = userState;
				m_RecordStorage = null;
			}

			/// <summary>
			/// A null chunk is ignored rather than failing AddRange; the list is created on the
			/// first non-null chunk.
			/// </summary>
			public void AddRecordsToStorage(T[] records)
			{
				if (records == null)
					return;

				if (m_RecordStorage == null)
					m_RecordStorage = new List<T>();

				m_RecordStorage.AddRange(records);
			}
		}

		/// <summary>
		/// Brings the different generated completion-argument types into one shape; on error the
		/// handlers pass a null token, false and null records.
		/// </summary>
		private struct GetChangesWorkerParams<T>
		{
			public AsyncCompletedEventArgs EventArgs;
			public String NewDataIdToken;
			public bool NotFinishedYet;
			public T[] Result;

			public GetChangesWorkerParams(AsyncCompletedEventArgs eventArgs, String newDataIdToken, bool notFinishedYet, T[] result)
			{
				EventArgs = eventArgs;
				NewDataIdToken = newDataIdToken;
				NotFinishedYet = notFinishedYet;
				Result = result;
			}
		}

		#endregion
	}
}
