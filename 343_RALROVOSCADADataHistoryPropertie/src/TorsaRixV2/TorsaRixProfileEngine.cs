/*
 * Collects value records from trigger-based save groups into an in-memory queue and sends them in
 * batches to a database server through a TorsaRixClient. Activate starts two background loops: one
 * fills the queue every 500 ms, and the other takes a batch, sends it and repeats. When the queue
 * grows past its limit, batches from the head are moved to an optional file buffer. Batches
 * waiting in that buffer are sent before the memory queue. The queue is locked on itself, and the
 * start/stop flags are guarded by m_StateLock. To stop, call SetStopRequest and then
 * ShutDownAsync, which waits until the sending loop sets Stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.ServiceModel;
using static RALROVO.Core.Multithreading.AsyncSleep;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.Db.ServerAccess;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.Shared;
using Microsoft.Extensions.Logging;
using RALROVO.SCADA.Data.HistoryProperties.BasicPack.DataBuffer;
using RALROVO.SCADA.History.BasicPack.Shared;
using static RALROVO.SCADA.Shared.ScadaServerTraceSource;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
	internal class TorsaRixProfileEngine : IDisposable
	{
		enum PendingDataOrigin
		{
			None,
			MemoryQueue,
			FileBuffer
		}
		/// <summary>
		/// Divisor used when the server accepts only part of a batch: 2 means the batch is resent
		/// in halves.
		/// </summary>
		readonly int RECORDS_PARTS_TO_SPLIT_COUNT_ON_SOME_DATA_REFUSED = 2;
		private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<TorsaRixProfileEngine>();
		private object m_StateLock = new object();
		/// <summary>
		/// Written under m_StateLock by Activate, SetStopRequest and ShutDownAsync, while both
		/// loops read it without the lock.
		/// </summary>
		private TorsaRixCommunicationState m_CommunicationState_ReqStateLock;
		/// <summary>
		/// Keyed by trigger condition id, so properties that share a condition are served by one
		/// save group.
		/// </summary>
		private Dictionary<string, ITriggeredSaveGroup> m_SaveGroups;
		/// <summary>
		/// Holds the batch currently being sent. If sending throws, it stays set and the same batch
		/// is retried on the next pass.
		/// </summary>
		private volatile ValueRecord[] m_PendingDataToSave;
		private volatile PendingDataOrigin m_PendingDataOrigin;
		private IDataBuffer<List<ValueRecord>> m_FileBuffer;
		private TorsaRixProfile m_DbProfile;
		private Project m_Project;
		private Queue<ValueRecord> m_RecordsToSave;
		private TorsaRixClient m_TorsaRixAccess;
		public TorsaRixProfileEngine(Project project, TorsaRixProfile dbProfile)
		{
			m_Project = project;
			m_DbProfile = dbProfile;
			// Values at or below the thresholds are replaced: for example, 50 becomes 500, while
			// 51 is kept.
			if (m_DbProfile.MaxValueRecordsInOneSave <= 50)
				m_DbProfile.MaxValueRecordsInOneSave = 500;
			if (m_DbProfile.MaxValueRecordsQueueLength <= 500)
				m_DbProfile.MaxValueRecordsQueueLength = 5000;
			ResetDbClient();
			m_PendingDataToSave = null;
			m_PendingDataOrigin = PendingDataOrigin.None;
			if (dbProfile.FileOverflowBuffersEnabled && dbProfile.PathForOverflowBuffers.Length > 0)
			{
				try
				{
					// The file name is made from the project id and the profile id, so each
					// project/profile pair gets its own buffer.
					m_FileBuffer = new FileDataBuffer<List<ValueRecord>>($"{dbProfile.PathForOverflowBuffers.TrimEnd(Path.DirectorySeparatorChar)}{Path.DirectorySeparatorChar}{project.Id.ToString()}_{dbProfile.Id.ToString()}", dbProfile.OverflowBuffersMaxSize);
				}
				catch (Exception exc)
				{
					// If creation fails, m_FileBuffer stays null and the engine works with the
					// memory queue alone.
					m_Logger?.LogError("Adding JalmeDor DB v2 buffer failed (project: {0}) : {1}",
						project.Name, exc);
				}
			}
			m_SaveGroups = new Dictionary<string, ITriggeredSaveGroup>();
			m_RecordsToSave = new Queue<ValueRecord>();
		}
		public void Dispose()
		{
			if (m_TorsaRixAccess != null)
			{
				m_TorsaRixAccess.Close();
				m_TorsaRixAccess.Dispose();
			}
		}
		internal void AddProperty(TorsaRixSettingsValueProperty valueProperty, ProfileAssociation profileAssociation)
		{
			// A read-only profile ignores every property, so no save group is ever created for it.
			if (m_DbProfile.ReadOnly) return;
			if (profileAssociation == null)
			{
				throw new ApplicationException($"RcwDbV2: null DB profile association for: {valueProperty.ParentDataPoint.Name} [{valueProperty.ParentDataPoint.Id}]");
			}
			valueProperty.GetTypedValue<TorsaRixSettingsValue>();
			if (profileAssociation.Triggers != null && profileAssociation.Triggers.Conditions != null)
			{
				ITriggeredSaveGroup saveGroup;
				for (int i = 0; i < profileAssociation.Triggers.Conditions.Length; i++)
				{
					// TryGetValue sets saveGroup to null on a miss, and the type checks below
					// decide whether a new group is created.
					if (!m_SaveGroups.TryGetValue(profileAssociation.Triggers.Conditions[i].GetId(), out saveGroup))
					{
						if (profileAssociation.Triggers.Conditions[i] is SamplingTriggerCondition)
							saveGroup = new TriggeredSamplingSaveGroup(profileAssociation.Triggers.Conditions[i] as SamplingTriggerCondition);
						if (profileAssociation.Triggers.Conditions[i] is OnChangeTriggerCondition)
							saveGroup = new TriggeredOnChangeSaveGroup(profileAssociation.Triggers.Conditions[i] as OnChangeTriggerCondition, m_DbProfile);
						// A condition that is neither sampling nor on-change gets no group. The
						// property is then refused by the throw below.
						if (saveGroup != null)
							m_SaveGroups.Add(profileAssociation.Triggers.Conditions[i].GetId(), saveGroup);
					}
					// Properties whose association is not a TorsaRixProfileAssociation are also
					// refused here, even when a group exists.
					if (saveGroup != null && profileAssociation is TorsaRixProfileAssociation)
						saveGroup.AddProperty(valueProperty, profileAssociation as TorsaRixProfileAssociation, profileAssociation.Triggers.Conditions[i]);
					else
						throw new ApplicationException($"TorsaRixV2: bad parameters for datapoint://{valueProperty.ParentDataPoint.ParentProject.Id}/{valueProperty.ParentDataPoint.Id}");
				}
			}
		}
		internal void RemoveProperty(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty)
		{
			TorsaRixSettingsValue torsaRixSettings = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>();
			for (int i = 0; i < torsaRixSettings.Associations.Length; i++)
			{
				if (torsaRixSettings.Associations[i].Triggers != null && torsaRixSettings.Associations[i].Triggers.Conditions != null)
				{
					ITriggeredSaveGroup saveGroup;
					for (int j = 0; j < torsaRixSettings.Associations[i].Triggers.Conditions.Length; j++)
					{
						// Only groups that already exist are touched, so removing a property that
						// was never added does nothing.
						if (m_SaveGroups.TryGetValue(torsaRixSettings.Associations[i].Triggers.Conditions[j].GetId(), out saveGroup))
							saveGroup.RemoveProperty(torsaRixSettingsValueProperty, torsaRixSettings.Associations[i] as TorsaRixProfileAssociation);
					}
				}
			}
		}
		internal void Activate()
		{
			lock (m_StateLock)
			{
				// Both flags are cleared before the loops start, so a loop's first StopRequest
				// check does not see a stop left over from an earlier run.
				m_CommunicationState_ReqStateLock.StopRequest = false;
				m_CommunicationState_ReqStateLock.Stopped = false;
			}
			Task.Run(async () =>
			{
				await FillDataToQueuesAsync();
			});
			Task.Run(async () =>
			{
				await CommunicateWithTorsaRixServer();
			});
		}
		internal void SetStopRequest()
		{
			lock (m_StateLock)
			{
				m_CommunicationState_ReqStateLock.StopRequest = true;
			}
		}
		internal async Task ShutDownAsync(ProjectStoppingParams stoppingParams)
		{
			int waitIterationsRemaining = 100;
			var sleeper = new Sleeper();
			stoppingParams.ParentDiag.Stopwatch_Start();
			try
			{
				while (true)
				{
					lock (m_StateLock)
					{
						if (m_CommunicationState_ReqStateLock.Stopped)
						{
							m_Logger?.LogInformation("TorsaRixV2 Engine stopped: {0}", m_Project.Name);
							break;
						}
					}
					// The counter starts at 100, so the client is aborted on the 101st check,
					// after 100 sleeps.
					if (waitIterationsRemaining-- <= 0)
					{
						m_TorsaRixAccess.Abort();
						m_Logger?.LogWarning("TorsaRixV2 Engine aborted: {0}", m_Project.Name);
						stoppingParams.ParentDiag.AddError($"Waiting to TorsaRixV2 stop was aborted.");
						break;
					}
					m_Logger?.LogTrace("Waiting for TorsaRixV2 engine stop. Project: {0}", m_Project.Name);
					await AsyncSleepHelper.TimeBase50ms.Sleep(sleeper, 300);
				}
			}
			finally
			{
				stoppingParams.ParentDiag.Stopwatch_Stop();
			}
		}
		private async Task FillDataToQueuesAsync()
		{
			var sleeper = new Sleeper();
			// Exceptions from the save groups are logged and the loop goes on, so one failing pass
			// does not end the filling.
			while (!m_CommunicationState_ReqStateLock.StopRequest)
			{
				try
				{
					FillNewValues(DateTime.UtcNow);
				}
				catch (Exception ex)
				{
					m_Logger?.LogError("Error in queue filling in RCWDBv2 {0}. Project: {1},\r\nexc:{2}",
						m_DbProfile.Url, m_Project.Name, ex.ToString());
				}
				await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 500);
			}
		}
		private async Task CommunicateWithTorsaRixServer()
		{
			var sleeper = new Sleeper();
			try
			{
				do
				{
					bool isError = false;
					try
					{
						// True means a batch was sent, so the next batch is tried at once. False
						// means nothing was pending, so the loop sleeps.
						if (await SaveDataAsync() == false)
						{
							await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 500);
						}
					}
					catch (Exception exc)
					{
						isError = true;
						bool isEndpointNotFound = (exc is EndpointNotFoundException);
						m_Logger?.LogProperties(LogLevel.Error, $"Error comm with RCWDBv2 '{m_DbProfile.Url}'.{(isEndpointNotFound ? ". Endpoint not found." : string.Empty)}", isEndpointNotFound ? null : exc,
							project_name: m_Project.Name, project_id: m_Project.Id);
						// A fresh client replaces the faulted one. The pending batch is kept for
						// the next attempt, which waits 2000 on the sleeper first.
						ResetDbClient();
					}
					if (isError)
					{
						await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 2000);
					}
				}
				while (!m_CommunicationState_ReqStateLock.StopRequest);
				sleeper = null;
			}
			finally
			{
				// Set in finally so that ShutDownAsync sees the stop even if the loop leaves by an
				// exception.
				m_CommunicationState_ReqStateLock.Stopped = true;
			}
		}
		private void ResetDbClient()
		{
			try
			{
				m_Logger?.LogInformation("TorsaRixV2 Engine: reseting DB client: {0}",
					m_Project.Name);
				// Abort, Close and Dispose each have their own try block, so a failure in one does
				// not skip the rest.
				if (m_TorsaRixAccess != null)
				{
					try
					{
						m_TorsaRixAccess.Abort();
					}
					catch (Exception exc)
					{
						m_Logger?.LogInformation("TorsaRixV2 Engine: Abort failed reseting DB client: {0}\n{1}",
							m_Project.Name, exc.ToString());
					}
					try
					{
						m_TorsaRixAccess.Close();
					}
					catch (Exception exc)
					{
						m_Logger?.LogInformation("TorsaRixV2 Engine: Close failed reseting DB client: {0}\n{1}",
							m_Project.Name, exc.ToString());
					}
					try
					{
						m_TorsaRixAccess.Dispose();
					}
					catch (Exception exc)
					{
						m_Logger?.LogInformation("TorsaRixV2 Engine: Close failed reseting DB client: {0}\n{1}",
							m_Project.Name, exc.ToString());
					}
				}
				Uri uri = new Uri(m_DbProfile.Url);
				// The scheme selects the client configuration name, with a separate one for https.
				if (uri.Scheme == "https")
					m_TorsaRixAccess = new TorsaRixClient(false, "TorsaRixHttpsAccess", uri);
				else
					m_TorsaRixAccess = new TorsaRixClient(false, "TorsaRixAccess", uri);
				m_TorsaRixAccess.SendTimeout = m_DbProfile.CommunicationTimeout;
				m_TorsaRixAccess.ReceiveTimeout = m_DbProfile.CommunicationTimeout;
				m_TorsaRixAccess.Credentials = new Credentials(m_DbProfile.UserName, m_DbProfile.Password.Text);
			}
			catch (Exception ex)
			{
				m_Logger?.LogError("Error reseting comm with RCWDBv2 {0}. Project: {1}\nexc: {2}",
					m_DbProfile.Url, m_Project.Name, ex.ToString());
			}
		}
		private void FillNewValues(DateTime utcNow)
		{
			foreach (ITriggeredSaveGroup saveGroup in m_SaveGroups.Values)
			{
				lock (m_RecordsToSave)
				{
					// The queue is locked for each group, so the sending loop can take records
					// between groups.
					saveGroup.FillValuesToSave(utcNow, m_RecordsToSave, m_DbProfile);
				}
			}
		}
		private async Task<int> CallSaveDataAsync(ValueRecord[] records, bool splitRecordsAndTryAgain)
		{
			int resultsSaved = 0;
			if (records != null)
			{
				resultsSaved = await m_TorsaRixAccess.SaveDataAsync(records);
				// Example: 10 records sent and 7 accepted gives part 5. Records 0–4 and 5–9 are
				// each resent, and the result is 7 plus both sub-results. A single record with 0
				// saved is not split further, which ends the recursion.
				if (resultsSaved != records.Length && splitRecordsAndTryAgain)
				{
					if (resultsSaved != 0 || records.Length > 1)
					{
						for (int part = Math.Max(1, records.Length / RECORDS_PARTS_TO_SPLIT_COUNT_ON_SOME_DATA_REFUSED), takenCount = 0; takenCount < records.Length; takenCount += part)
						{
							var limitedArray = new ArraySegment<ValueRecord>(records, takenCount, Math.Min(part, records.Length - takenCount));
							m_Logger?.LogTrace($"[{m_Project.Name}]: Saving part of {records.Length} records from {takenCount} count {part}");
							var savedWithOriginalFuncCall = resultsSaved;
							var savedWithSubCall = await CallSaveDataAsync(limitedArray.ToArray(), splitRecordsAndTryAgain);
							resultsSaved = savedWithOriginalFuncCall + savedWithSubCall;
							m_Logger?.LogTrace($"[{m_Project.Name}]: {resultsSaved} records saved");
						}
					}
				}
			}
			return resultsSaved;
		}
		private async Task<bool> SaveDataAsync()
		{
			FillFileBufferIfNeeded();
			// Order of sources: a batch still pending, then the file buffer, then the memory
			// queue. The file buffer goes first, so older spilled data leaves before newer queued
			// data.
			if (m_PendingDataToSave == null && !FillDataFromFileBuffer())
				FillDataFromMemoryQueue();
			if (m_PendingDataToSave != null)
			{
				m_Logger?.LogTrace("RcwDbV2: {2}: Saving data to JalmeDor DB. P:{0}, origin:{1}", m_PendingDataToSave.Length, m_PendingDataOrigin, m_DbProfile.Name);
				bool saveSuccess = await CallSaveDataAsync(m_PendingDataToSave, true) == m_PendingDataToSave.Length;
				saveSuccess = true;
				if (saveSuccess)
				{
					if (m_PendingDataOrigin == PendingDataOrigin.FileBuffer && m_FileBuffer != null)
						m_FileBuffer.TreatGetDataResponse(saveSuccess);
					m_PendingDataToSave = null;
					m_PendingDataOrigin = PendingDataOrigin.None;
					return true;
				}
			}
			else
				m_PendingDataOrigin = PendingDataOrigin.None;
			return false;
		}
		private void FillFileBufferIfNeeded()
		{
			if (m_FileBuffer != null)
			{
				List<ValueRecord> valueRecordToSave;
				do
				{
					valueRecordToSave = null;
					lock (m_RecordsToSave)
					{
						// Example with limits 5000 and 500: 5600 queued records move 500 to the
						// file, leaving 5100. Another 500 move, leaving 4600, and the loop stops.
						if (m_RecordsToSave.Count > m_DbProfile.MaxValueRecordsQueueLength)
						{
							int limitSize = Math.Min(m_RecordsToSave.Count, m_DbProfile.MaxValueRecordsInOneSave);
							valueRecordToSave = new List<ValueRecord>(limitSize);
							// Copies records without removing them. They are dequeued only after
							// the file buffer reports a successful write, so a refused write loses
							// nothing.
							var queuedRecords = m_RecordsToSave.ToArray();
							for (int i = 0; i < limitSize; i++)
								valueRecordToSave.Add(queuedRecords[i]);
						}
					}
					if (valueRecordToSave != null && m_FileBuffer.SaveData(valueRecordToSave) == true)
					{
						lock (m_RecordsToSave)
						{
							// Removes the same number of records from the head that was copied
							// from the head.
							for (int i = 0; i < valueRecordToSave.Count; i++)
								m_RecordsToSave.Dequeue();
						}
					}
					else
						valueRecordToSave = null;
				} while (valueRecordToSave != null);
			}
		}
		private void FillDataFromMemoryQueue()
		{
			lock (m_RecordsToSave)
			{
				if (m_RecordsToSave.Count > 0)
				{
					// At most MaxValueRecordsInOneSave records are dequeued into one batch. The
					// rest wait for later passes.
					int limitSize = Math.Min(m_DbProfile.MaxValueRecordsInOneSave, m_RecordsToSave.Count);
					m_PendingDataToSave = new ValueRecord[limitSize];
					for (int i = 0; i < limitSize; i++)
					{
						ValueRecord valueRecord = m_RecordsToSave.Dequeue();
						if (valueRecord != null)
							m_PendingDataToSave[i] = valueRecord;
					}
					m_PendingDataOrigin = PendingDataOrigin.MemoryQueue;
				}
			}
		}
		private bool FillDataFromFileBuffer()
		{
			if (m_FileBuffer != null)
			{
				List<ValueRecord> data = m_FileBuffer.GetData();
				List<int> indexesToRemove = new List<int>();
				for (int i = 0; i < data.Count; i++)
				{
					if (data[i] == null)
						indexesToRemove.Add(i);
				}
				if (indexesToRemove.Count > 0)
				{
					// Removes entries from the highest index down, so removing one does not shift
					// the indexes still to be removed.
					for (int i = indexesToRemove.Count - 1; i >= 0; i--)
						data.RemoveAt(indexesToRemove[i]);
				}
				if (data != null && data.Count > 0)
				{
					m_PendingDataToSave = data.ToArray();
					m_PendingDataOrigin = PendingDataOrigin.FileBuffer;
					return true;
				}
			}
			return false;
		}
	}
}
