/*
 * Stores time-stamped values in two alternating append-only logs and a set of permanent files, and
 * answers reads by combining both. Writes and deletions go to the current log. When that log
 * fills, a long-running background task turns it into a permanent file while writes move to the
 * other log. Deletions that arrive meanwhile are also recorded in the busy log's modification
 * tracker, so the new file can apply them when it is marked ready. Periodic maintenance publishes
 * monitoring values, starts merges of permanent files and removes data files on disk that the set
 * no longer names. Shutdown cancels pending merges and waits for log morphing before shutting the
 * logs down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using RALROVO.Db.Server.Infrastructure;
using System.IO;
using RALROVO.Core.IO;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using RALROVO.Core.Extensions;
using RALROVO.Core.ServerMonitor.Core;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.Server.DataStorage.FileBackend.TestHelpers;
using System.Threading.Tasks;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
	/// <summary>
	/// Implements IDataStorage. ProcessData_ThreadSafe runs one batch at a time under
	/// m_ProcessDataLock, and every operation inside it runs under m_LogOperationLock. Background
	/// tasks reach the same logs and permanent file set from other threads, under
	/// m_LogOperationLock or m_StartOfBackroundTaskLock.
	/// </summary>
	public class FileDataStorage : IDataStorage
	{
		internal const string PfsBaseFileName = "pfs";
		public const string ServerMonitoringPath = "/torsaRix/";
		internal const string ServerMonitoringFileDataStoragePath = "/torsaRix/fileDataStorage/";
		/// <summary>
		/// Key under which FillServerMonitoring publishes the number of background tasks currently
		/// registered.
		/// </summary>
		private const string ServerMonitoringBackgroundTaskCountPath = "/torsaRix/fileDataStorage/backgroundTaskCount";

		private IInfrastructureCallback m_InfrastructureCallback;
		private GetDataCache m_GetDataCache;
		/// <summary>
		/// Shared by all instances. LongRunning asks the scheduler for a dedicated thread, because
		/// log morphing and merges run for a long time and would otherwise tie up pool threads.
		/// </summary>
		private static readonly TaskFactory m_LongRunningTaskFactory = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.None);

		/// <summary>
		/// There are two logs, so one can keep receiving writes while the other is being turned
		/// into a permanent file.
		/// </summary>
		const int LogCount = 2;
		private readonly AppendOnlyLog[] m_Logs;
		/// <summary>
		/// One tracker per log, at the same index. Deletions that reach a log while it is creating
		/// a permanent file are added to its tracker, and those modifications are handed to the
		/// permanent file set when the file is marked ready.
		/// </summary>
		private readonly PermanentFileModificationTracker[] m_LogTrackers;

		/// <summary>
		/// Index of the log that receives writes. Inside ProcessData_ThreadSafe it is read and
		/// advanced only while m_LogOperationLock is held; it is advanced by reference in
		/// StartPermanentFileCreationInTheBackground_ReqLogOperationLock.
		/// </summary>
		private int m_CurrentLog_ReqLogOperationLock;

		/// <summary>
		/// Volatile so that a Shutdown call on one thread is seen by ProcessData_ThreadSafe on
		/// another without a lock.
		/// </summary>
		private volatile bool m_Shutdown;
		private volatile bool m_Initialized;

		private readonly string m_InfrastructureBasePath;

		private PermanentFileSet m_PermanentFileSet_ReqLogOperationLock;
		private CancellationTokenSource m_ShutdownPermFileMergeCancellationTokenSource;
		/// <summary>
		/// Serializes starting a merge task with the commit or rollback of a finished merge.
		/// </summary>
		private object m_StartOfBackroundTaskLock = new object();
		private object m_LogOperationLock = new object();
		private object m_ProcessDataLock = new object();
		private BackgroundTaskTracker m_BackgroundTaskTracker;
		/// <summary>
		/// MinValue makes the first MaintenanceKick run the file cleanup and the monitoring update
		/// at once; after that each is scheduled from the utcNow it last ran.
		/// </summary>
		private DateTime m_NextFileDeletion = DateTime.MinValue;
		private DateTime m_NextServerMonitoringValuesUpdate = DateTime.MinValue;

		/// <summary>
		/// The order matters here. The logs and trackers must exist and the permanent file set must
		/// be loaded before SetCurrentLogAndMorphWhenNeeded, which can start background tasks
		/// against both and blocks until those tasks finish.
		/// </summary>
		public FileDataStorage(string infrastructureDataBasePath, string logsBasePath, string permanentFilesBasePath, string indexFilesBasePath, IInfrastructureCallback infrastructureCallback)
		{
			m_Initialized = false;
			m_Shutdown = false;
			m_GetDataCache = new GetDataCache();
			m_Logs = new AppendOnlyLog[LogCount];
			m_LogTrackers = new PermanentFileModificationTracker[LogCount];
			m_InfrastructureBasePath = infrastructureDataBasePath;
			m_InfrastructureCallback = infrastructureCallback;

			LoadFileDataStorageInformation();

			for (int i = 0; i < LogCount; i++)
			{
				// Log i uses the base name plog_i and its tracker uses plog_i_mods. Keeping these
				// names stable lets a restart reopen the same files.
				m_Logs[i] = new AppendOnlyLog(logsBasePath, permanentFilesBasePath, string.Format(CultureInfo.InvariantCulture, "plog_{0}", i));
				m_LogTrackers[i] = new PermanentFileModificationTracker(logsBasePath, string.Format(CultureInfo.InvariantCulture, "plog_{0}_mods", i), PermanentFile.IndexFileSize, PermanentFile.IndexFileGrowth);
			}

			m_PermanentFileSet_ReqLogOperationLock = new PermanentFileSet(infrastructureDataBasePath, PfsBaseFileName, permanentFilesBasePath, indexFilesBasePath);
			m_PermanentFileSet_ReqLogOperationLock.Load();
			m_ShutdownPermFileMergeCancellationTokenSource = new CancellationTokenSource();
			m_BackgroundTaskTracker = new BackgroundTaskTracker();
			SetCurrentLogAndMorphWhenNeeded();
		}

		/// <summary>
		/// Picks the current log and flushes leftover log data on startup. Among logs holding
		/// records, the one with the fewest becomes current, and because the comparison is &lt;= a
		/// tie goes to the higher index. For example, counts 3 and 7 select log 0, and counts 5 and
		/// 5 select log 1. With no records anywhere the current log stays 0 and nothing is started.
		/// Errors are logged, not thrown, so construction still completes.
		/// </summary>
		private void SetCurrentLogAndMorphWhenNeeded()
		{
			long minCount = Int64.MaxValue;
			int minLogIndex = -1;
			int logCountWithData = 0;
			m_CurrentLog_ReqLogOperationLock = 0;

			for(int i=0; i<LogCount; i++)
			{
				long count = m_Logs[i].GetTotalRecordsInMemoryLog();
				if(count > 0)
				{
					logCountWithData++;
					if(count <= minCount)
					{
						minCount = count;
						minLogIndex = i;
					}
				}
			}

			if(logCountWithData>0)
			{
				try
				{
					int logIndex;
					// A local copy is passed by ref below, so the start call advances logIndex and
					// leaves m_CurrentLog_ReqLogOperationLock pointing at the chosen log.
					m_CurrentLog_ReqLogOperationLock = logIndex = minLogIndex;

					if(m_Logs[logIndex].LogNeedsMorphingOnStartup)
					{
						StartPermanentFileCreationInTheBackground_ReqLogOperationLock(ref logIndex);
					}
					if (logCountWithData > 1)
					{
						// Starts from the other log. Each start call advances logIndex by one, so
						// with two logs the loop runs once and stops when the index comes back to
						// the current log.
						logIndex = (m_CurrentLog_ReqLogOperationLock + 1) % 2;
						while (logIndex != m_CurrentLog_ReqLogOperationLock)
						{
							RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Saving a log because there were more than one logs with data on startup.");
							StartPermanentFileCreationInTheBackground_ReqLogOperationLock(ref logIndex);
						}
					}

					// Blocks construction for up to one hour until every background task (null
					// means any type) finishes, so writes do not start while startup morphing is
					// in progress.
					m_BackgroundTaskTracker.WaitForTasksToFinish(null, TimeSpan.FromHours(1));
				}
				catch (Exception ex)
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Cannot create PF form a log on startup: {0}", ex.ToString());
				}
			}
		
		}

		/// <summary>
		/// Callers see no exception per item: failures are logged, and read operations report them
		/// through the callback. After Shutdown a new call throws, but a batch already inside the
		/// lock keeps running.
		/// </summary>
		public void ProcessData_ThreadSafe(IEnumerable<WorkItem> workItems, IDataStorageCallback callback)
		{
			if(m_Shutdown)
			{
				throw new InvalidOperationException("Data storage is shutting down...");
			}

			WaitForInitialization();

			lock(m_ProcessDataLock)
			{
				// Each item is retried in the while loop until one pass through the switch ends
				// with the break after it. A write whose log is busy re-enters the loop through
				// continue.
				foreach (WorkItem item in workItems)
				{
					Exception workItemException = null;
					bool informLogAboutCreatingPermFile = false;
					try
					{
						while(true)
						{
							// Set by an earlier pass of this item. The one-second sleep runs
							// before m_LogOperationLock is taken, so the background task can take
							// that lock and finish the log.
							if (informLogAboutCreatingPermFile)
							{
								RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Waiting for PF creation. This is a performance problem. Logs cannot be morphed into PF at a sufficient rate.");
								Thread.Sleep(1000);
							}

							WorkOperation operation = item.Operation;

							lock(m_LogOperationLock)
							{
								switch (operation)
								{
									case WorkOperation.InsertData:
									case WorkOperation.DeleteVariable:
									case WorkOperation.DeleteDataSelection:

										// A log that has just been emptied by morphing is
										// reactivated here by the first write that reaches it.
										if (m_Logs[m_CurrentLog_ReqLogOperationLock].LogState_ReqLogOperationLock == AppendOnlyLogState.Empty)
										{
											m_Logs[m_CurrentLog_ReqLogOperationLock].SwitchFromEmptyToNormalOperation();
										}

										// If the current log is still creating a permanent file
										// (for example, both logs are busy), the item waits and
										// retries.
										if (m_Logs[m_CurrentLog_ReqLogOperationLock].LogState_ReqLogOperationLock != AppendOnlyLogState.NormalOperation)
										{
											informLogAboutCreatingPermFile = true;
											continue; //retry - forever(hopefully for a little time ;) )
										}

										bool logIsFull;
										m_Logs[m_CurrentLog_ReqLogOperationLock].InsertData_MustBeInNormalOperation(item, true, out logIsFull);

										// Deletions must also reach a log that is being turned
										// into a permanent file; otherwise data already copied
										// from it would reappear. The item is appended with false
										// as the second argument, and a deletion record is added
										// to that log's tracker. A variable deletion uses the full
										// MinValue to MaxValue range.
										if (operation != WorkOperation.InsertData)
										{
											for(int i=1; i<LogCount; i++)
											{
												int j = (m_CurrentLog_ReqLogOperationLock + i) % LogCount;
												if(m_Logs[j].LogState_ReqLogOperationLock == AppendOnlyLogState.CreatingPermanentFile)
												{
													bool notUsed;
													m_Logs[j].InsertData_MustBeInNormalOperation(item, false, out notUsed);
													if(operation == WorkOperation.DeleteVariable)
													{
														m_LogTrackers[j].AddModification(ModificationRecord.CreateDeletionRecord(DateTime.UtcNow, item.Ids, DateTime.MinValue, DateTime.MaxValue));
													}
													if(operation == WorkOperation.DeleteDataSelection)
													{
														m_LogTrackers[j].AddModification(ModificationRecord.CreateDeletionRecord(DateTime.UtcNow, item.Ids, item.FromToParameters.Value.From, item.FromToParameters.Value.To));
													}
												}
											}
										}

										switch (operation)
										{
											case WorkOperation.DeleteVariable:
												// Applies the deletion to data already in permanent
												// files; the logs were handled above.
												m_PermanentFileSet_ReqLogOperationLock.DeleteVariable(item.Ids);
												break;
											case WorkOperation.DeleteDataSelection:
												m_PermanentFileSet_ReqLogOperationLock.DeleteData(item.Ids, item.FromToParameters.Value.From, item.FromToParameters.Value.To);
												break;
										}

										// Passing the field by ref switches writes to the next log
										// at the moment the full log starts morphing. If that log
										// is not in normal operation, nothing starts and the index
										// is left unchanged.
										if(logIsFull)
										{
											StartPermanentFileCreationInTheBackground_ReqLogOperationLock(ref m_CurrentLog_ReqLogOperationLock);
										}
										break;
									case WorkOperation.GetData:
										{
											List<StoredValue> result = new List<StoredValue>();
											IEnumerable<StoredValue> finalData;
											bool cachedValueReturned;

											try
											{
												// On a cache hit, finalData and cachedValueReturned
												// come from the cache and no file is read.
												if (!m_GetDataCache.GetData(item, out finalData, out cachedValueReturned))
												{
													GetDataParameters gdp = item.GetDataParams.Value;
													// Permanent file data is gathered first, then the
													// logs: with current log 0 the loop reads log 1 and
													// then log 0. The order does not matter for the
													// output, because the sort below orders everything
													// by timestamp.
													this.m_PermanentFileSet_ReqLogOperationLock.GetData(item.Id, result, gdp.From, gdp.To);
													for (int i = 1; i <= LogCount; i++)
													{
														int j = (m_CurrentLog_ReqLogOperationLock + i) % LogCount;
														m_Logs[j].GetData_CanBeInAnyOperation(item, result);
													}
													result.Sort(StoredValue.TimestampComparer);
													// A ValueCount of -1 returns the sorted list
													// directly and skips the cache. Any other count goes
													// through SetAndGetData, which stores the array and
													// produces the data to return.
													if (gdp.ValueCount == -1)
													{
														finalData = result;
													}
													else
													{
														m_GetDataCache.SetAndGetData(item, result.ToArray(), out finalData, out cachedValueReturned);
													}
												}
											}
											catch (Exception ex)
											{
												workItemException = ex;
												finalData = null;
												cachedValueReturned = false;
												RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception during GetData(): {0}", ex.ToString());
											}

											// The callback never receives null data: on an
											// exception the callback gets an empty sequence
											// together with the exception.
											if(finalData == null)
											{
												finalData = Enumerable.Empty<StoredValue>();
											}

											if (callback != null)
											{
												callback.GetDataResponse(item.CallbackParams.Value.Id,
													finalData,
													cachedValueReturned,
													workItemException);
											}
										}
										break;
									case WorkOperation.GetParticularData:
										{
											Dictionary<string, IList<StoredValue>> result = new Dictionary<string, IList<StoredValue>>();
											GetParticularDataParameters gdp = item.GetParticularDataParams.Value;

											try
											{
												if (item.Ids != null)
												{
													for (int i = 0; i < item.Ids.Length; i++)
													{
														string id = item.Ids[i];

														// The deadline is checked before each id, so one
														// slow id can run past it and the timeout is raised
														// at the next id.
														if (DateTime.UtcNow > gdp.ExpirationUtc)
														{
															throw new TimeoutException("Timeout for GetParticularData elapsed. You can change GetFunctionsTimeout in app.config file.");
														}

														// Null or empty ids get no entry in the result. Each
														// remaining id is merged across both logs first, and
														// then the permanent file set merges all ids in one
														// batch call.
														if (!String.IsNullOrEmpty(id))
														{
															result[id] = new List<StoredValue>();

															for (int j = 1; j <= LogCount; j++)
															{
																IList<StoredValue> logData = m_Logs[(m_CurrentLog_ReqLogOperationLock + j) % LogCount].GetParticularData_CanBeInAnyOperation(id, item);
																MergeParticularData(result[id], new TimeLine("tmp", logData), gdp);
															}
														}
													}

													m_PermanentFileSet_ReqLogOperationLock.MergeParticularDataBatch(result, item.Ids, gdp);
												}
											}
											catch (Exception ex)
											{
												workItemException = ex;
												// The result is cleared on failure, so the callback
												// never gets partial data together with an
												// exception.
												result.Clear();
												RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception during GetParticularData(): {0}", ex.ToString());
											}

											if (callback != null)
											{
												callback.GetParticularDataResponse(item.CallbackParams.Value.Id, result, workItemException);
											}
										}
										break;
									case WorkOperation.GetVariableStats:
										{
											GetVariableStatsParameters gdp = item.GetVariableStatsParams.Value;
											try
											{
												// The statistics accumulate in gdp.DataToFill: the
												// permanent file set updates them first, then each
												// log. The callback reports the second element of
												// each entry.
												this.m_PermanentFileSet_ReqLogOperationLock.UpdateVariableStats(gdp);
												for (int i = 1; i <= LogCount; i++)
												{
													int j = (m_CurrentLog_ReqLogOperationLock + i) % LogCount;
													m_Logs[j].UpdateVariableStats_CanBeInAnyOperation(gdp);
												}
											}
											catch(Exception ex)
											{
												workItemException = ex;
												RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception during GetVariableStats(): {0}", ex.ToString());
											}

											if (callback != null)
											{
												callback.GetVariableStatsResponse(item.CallbackParams.Value.Id, gdp.DataToFill.Select(x => x.Item2), workItemException);
											}
										}
										break;
									case WorkOperation.ForceRealMerge:
										if (item.Id != null)
										{
											SourceMergeDescription source;
											DestinationMergeDescription destination;

											// The id is a ';'-separated token list. The token
											// memlog morphs the current log now. Any other tokens
											// are passed to ForceMerge, and
											// StartPermanentFileMerge does nothing if ForceMerge
											// returns a null source or destination.
											string[] specialTokens = item.Id.Split(';');
											if (specialTokens != null && specialTokens.Contains("memlog"))
											{
												StartPermanentFileCreationInTheBackground_ReqLogOperationLock(ref m_CurrentLog_ReqLogOperationLock);
											}
											else
											{
												m_PermanentFileSet_ReqLogOperationLock.ForceMerge(out source, out destination, specialTokens);
												StartPermanentFileMerge(destination, source);
											}
										}
										break;
								}
								// Leaves the retry loop once an operation has been handled. An
								// operation no case matches also ends here.
								break;                           
							}
						}
					}
					catch(Exception ex)
					{
						// A failed write is only logged. No callback reports it and the batch
						// moves on to the next item.
						RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception during ProcessData(): {0}", ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Folds one source's candidates into result for a single id, so result holds the best
		/// match seen so far across logs. A null result, null data or empty data leaves result
		/// unchanged. For a win, result is cleared and refilled. For a tie on the compared field,
		/// the new values are added without duplicates. Any other spec throws
		/// NotImplementedException.
		/// </summary>
		internal static void MergeParticularData(IList<StoredValue> result, TimeLine availableData, GetParticularDataParameters gdp)
		{
			if(result == null || availableData == null)
			{
				return;
			}

			if(availableData.Values.Count > 0)
			{
				ParticularDataSpecification spec = gdp.DataSpec;
				switch(spec)
				{
					// Keeps the earliest first timestamp. For example, if result starts at 10:00
					// and the new data at 09:00, the new data replaces it; new data at 11:00 is
					// ignored.
					case ParticularDataSpecification.FirstAfterQuery:
						if (result.Count == 0)
						{
							CopyUniqueValues(result, availableData.Values);
						}
						else if (availableData.Values[0].Timestamp < result[0].Timestamp)
						{
							result.Clear();
							CopyUniqueValues(result, availableData.Values);
						}
						else if (availableData.Values[0].Timestamp == result[0].Timestamp)
						{
							CopyUniqueValues(result, availableData.Values);
						}
						break;
					// Keeps the data whose first value has the later GoodThrough, and combines the
					// two on a tie.
					case ParticularDataSpecification.FirstAfterQueryForGoodThroughValue:
						if (result.Count == 0)
						{
							CopyUniqueValues(result, availableData.Values);
						}
						else if (result[0].GoodThrough < availableData.Values[0].GoodThrough)
						{
							result.Clear();
							CopyUniqueValues(result, availableData.Values);
						}
						else if (result[0].GoodThrough == availableData.Values[0].GoodThrough)
						{
							CopyUniqueValues(result, availableData.Values);
						}
						break;
					// A later GoodThrough replaces the result, but unlike the case above a tie
					// keeps only the existing values.
					case ParticularDataSpecification.LastBeforeQueryForGoodThroughValue:
						if (result.Count == 0)
						{
							CopyUniqueValues(result, availableData.Values);
						}
						else if (result[0].GoodThrough < availableData.Values[0].GoodThrough)
						{
							result.Clear();
							CopyUniqueValues(result, availableData.Values);
						}
						break;
					case ParticularDataSpecification.NextAfterTimestampExclusive:
					case ParticularDataSpecification.NextAfterTimestampInclusive:
						// The candidates are first narrowed by the timeline's own
						// GetParticularData for this request. Later data replaces the result only
						// if it is before the reference time, or at it for the inclusive variant.
						IList<StoredValue> data = availableData.GetParticularData(gdp);
						if (result.Count == 0)
						{
							CopyUniqueValues(result, data);
						}
						else
						{
							DateTime referenceTime = gdp.ReferenceTime.Value;
							if(data[0].Timestamp > result[0].Timestamp)
							{
								if((spec == ParticularDataSpecification.NextAfterTimestampExclusive && data[0].Timestamp < referenceTime) ||
									spec == ParticularDataSpecification.NextAfterTimestampInclusive && data[0].Timestamp <= referenceTime)
								{
									result.Clear();
									CopyUniqueValues(result, data);
								}
							}
							else if(data[0].Timestamp == result[0].Timestamp)
							{
								CopyUniqueValues(result, data);
							}
						}
						break;
					case ParticularDataSpecification.LastBeforeTimestampExclusive:
					case ParticularDataSpecification.LastBeforeTimestampInclusive:
						// Earlier data replaces the result only if its timestamp or its
						// GoodThrough is past the reference time, or at it for the inclusive
						// variant. Equal timestamps are combined.
						IList<StoredValue> data2 = availableData.GetParticularData(gdp);
						if (result.Count == 0)
						{
							CopyUniqueValues(result, data2);
						}
						else
						{
							DateTime referenceTime = gdp.ReferenceTime.Value;
							if(data2[0].Timestamp < result[0].Timestamp)
							{
								if((spec == ParticularDataSpecification.LastBeforeTimestampExclusive && (data2[0].Timestamp > referenceTime || data2[0].GoodThrough > referenceTime)) ||
									(spec == ParticularDataSpecification.LastBeforeTimestampInclusive && (data2[0].Timestamp >= referenceTime || data2[0].GoodThrough >= referenceTime)))
								{
									result.Clear();
									CopyUniqueValues(result, data2);
								}
							}
							else if(data2[0].Timestamp == result[0].Timestamp)
							{
								CopyUniqueValues(result, data2);
							}
						}
						break;
					default:
						throw new NotImplementedException(spec.ToString());
				}
			}
		}

		/// <summary>
		/// Appends each item of data not already in result, comparing with Contains and so with
		/// StoredValue equality. The cost grows with the product of both counts.
		/// </summary>
		private static void CopyUniqueValues(IList<StoredValue> result, IList<StoredValue> data)
		{
			for (int i = 0; i < data.Count; i++)
			{
				if (!result.Contains(data[i]))
				{
					result.Add(data[i]);
				}
			}
		}

		/// <summary>
		/// Needs m_LogOperationLock, or the single-threaded constructor. A log not in normal
		/// operation is left alone, and logIndex is then not advanced. Otherwise the log is
		/// switched to permanent file creation with its tracker, logIndex moves to the next log,
		/// and a long-running task copies the log out. The task id is passed as the task state and
		/// registered with the tracker.
		/// </summary>
		private void StartPermanentFileCreationInTheBackground_ReqLogOperationLock(ref int logIndex)
		{
			AppendOnlyLog logToWriteToPermFile = m_Logs[logIndex];

			if (logToWriteToPermFile.LogState_ReqLogOperationLock != AppendOnlyLogState.NormalOperation)
				return;

			logToWriteToPermFile.StartPermFileCreation(m_LogTrackers[logIndex]);
			logIndex = (logIndex + 1) % LogCount;

			BackgroundTaskItem newBackgroundTask = new BackgroundTaskItem(BackgroundTaskType.LogMorphing);
			Task task = m_LongRunningTaskFactory.StartNew((object taskId) => CreatePermanentFileFromLog_CalledAsAsynchronousTask(logToWriteToPermFile, (Guid)taskId), newBackgroundTask.Id);
			newBackgroundTask.Task = task;

			m_BackgroundTaskTracker.RegisterTask(newBackgroundTask);
		}

		/// <summary>
		/// Runs on a background thread. The permanent file is written without m_LogOperationLock,
		/// so writes can continue on the other log meanwhile. The lock is taken only to publish the
		/// file or roll it back.
		/// </summary>
		private void CreatePermanentFileFromLog_CalledAsAsynchronousTask(AppendOnlyLog logToWriteToPermFile, Guid taskId)
		{
			bool ok = false;
			PermanentFileItem permFile = null;
			try
			{
				// The file is marked as under construction, presumably so that reads and merges do
				// not treat it as complete before it is marked ready.
				permFile = m_PermanentFileSet_ReqLogOperationLock.GetEmptyOrCreateNewPermanentFileAndMarkItAsUnderConstruction();
				logToWriteToPermFile.CreatePermanentFile_MustBeInCreatingPermFileOperation_ThrowsException(permFile);
				ok = true;
			}
			catch(Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Cannot create PF from log: {0}", ex.ToString());
			}
			finally
			{
				lock(m_LogOperationLock)
				{
					try
					{
						if(ok)
						{
							try
							{
								PermanentFileModificationTracker logFileTracker = logToWriteToPermFile.m_LogFileTrackerReference;
								// The tracker's modifications are the deletions recorded while
								// this file was being built. They are handed over as the file
								// becomes usable, so the deleted values are not brought back.
								m_PermanentFileSet_ReqLogOperationLock.MarkAsReadyToBeUsedAndSave(permFile, logFileTracker.Modifications);
							}
							catch(Exception ex)
							{
								RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Cannot mark PF as ready: {0}", ex.ToString());
								ok = false;
							}
						}
						if(!ok)
						{
							// Runs on any failure, including a failure to mark the file as ready.
							// permFile may still be null if getting the file itself failed.
							m_PermanentFileSet_ReqLogOperationLock.RollbackCreation(permFile);
							RalrovoDbTraceSource.Engine.TraceInformation("Creation of PF from log is rollbacked");
						}
						// Runs whether creation succeeded or not, so the log leaves the creating
						// state. ProcessData_ThreadSafe then switches it back to normal operation
						// on its next write.
						logToWriteToPermFile.PrepareLogForEmptyOperation_MustBeInCreatingPermFileOperation();
					}
					finally
					{
						// In a finally block so that the task count and the waits in Shutdown and
						// the constructor are not held up by a failure above.
						m_BackgroundTaskTracker.UnregisterTask(taskId);
					}
				}
			}
		}

		/// <summary>
		/// Polls each log every 100 ms until it reports Initialized. The polling happens under
		/// m_LogOperationLock, which keeps other lock holders waiting until all logs are ready.
		/// m_Initialized then lets later calls skip the check.
		/// </summary>
		private void WaitForInitialization()
		{
			if(!m_Initialized)
			{
				//wait for initialization to avoid locks
				for (int i = 0; i < LogCount; i++)
				{
					lock (m_LogOperationLock)
					{
						while (!m_Logs[i].Initialized)
						{
							Thread.Sleep(100);
						}
					}
				}

				m_Initialized = true;
			}
		}

		public void MaintenanceKick(DateTime utcNow, ValuesStore serverMonitoringValues)
		{
			// Monitoring values are refreshed at most every 30 seconds. Between refreshes the
			// store is replaced by null, and the logs and FillServerMonitoring skip publishing
			// when they get null.
			if (utcNow >= m_NextServerMonitoringValuesUpdate)
				m_NextServerMonitoringValuesUpdate = utcNow + TimeSpan.FromSeconds(30);
			else
				serverMonitoringValues = null;

			for (int i = 0; i < LogCount; i++)
			{
				m_Logs[i].MaintenanceKick(utcNow, i, serverMonitoringValues);
			}

			FillServerMonitoring(utcNow, serverMonitoringValues);
			StartPermFileTransform();
			DeleteUnusedPermFiles(utcNow);
		}

		private void StartPermFileTransform()
		{
			try
			{
				SourceMergeDescription source;
				DestinationMergeDescription destination;
				// The permanent file set chooses which files to merge, using
				// PermanentFile.PreallocatedFileSize as the size argument. A null source or
				// destination means nothing is merged on this kick.
				m_PermanentFileSet_ReqLogOperationLock.GetPermanentFilesToMerge(out source, out destination, PermanentFile.PreallocatedFileSize);
				StartPermanentFileMerge(destination, source);
			}
			catch (Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Cannot merge permanent files: {0}", ex);
			}
		}

		/// <summary>
		/// Runs at most once per minute. A data file on disk is kept if its name without extension
		/// starts with any name the set reports; otherwise it is deleted. For example, a set name N
		/// keeps both N.dat and N_1.idx. Nothing is deleted when the set reports no names, so an
		/// empty list cannot remove every file.
		/// </summary>
		private void DeleteUnusedPermFiles(DateTime utcNow)
		{
			try
			{
				if (m_NextFileDeletion <= utcNow)
				{
					m_NextFileDeletion = utcNow.AddMinutes(1);
				}
				else
				{
					return;
				}

				// Only files matching this name pattern are candidates; other files in the folder
				// are never touched.
				string[] filesOnDisk = Directory.GetFiles(m_PermanentFileSet_ReqLogOperationLock.PermanentFilesBasePath, "data_????_??_??-??_??_??_???*.*");
				string[] permFilesInPFS = m_PermanentFileSet_ReqLogOperationLock.GetPermanentFileNames();
				if(permFilesInPFS != null && permFilesInPFS.Length > 0 && filesOnDisk != null)
				{
					for (int i = 0; i < filesOnDisk.Length; i++)
					{
						bool shouldBeDeleted = false;
						string filenameWithoutExtension = Path.GetFileNameWithoutExtension(filesOnDisk[i]);
						for (int j = 0; j < permFilesInPFS.Length; j++)
						{
							if (filenameWithoutExtension.StartsWith(permFilesInPFS[j]))
							{
								shouldBeDeleted = true;
								break;
							}
						}
						if (!shouldBeDeleted)
						{
							RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Deleting unused PF {0}", filesOnDisk[i]);
							try
							{
								// A file that cannot be deleted, for example one still open, is
								// logged and tried again on a later run.
								File.Delete(filesOnDisk[i]);
							}
							catch (Exception ex)
							{
								RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0}. Exc: {1}", filesOnDisk[i], ex.ToString());
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Problem with deletion of unused permanent files: {0}", ex);
			}
		}

		private void FillServerMonitoring(DateTime utcNow, ValuesStore serverMonitoringValues)
		{
			if (serverMonitoringValues != null)
			{
				serverMonitoringValues.SetValue(ServerMonitoringBackgroundTaskCountPath, m_BackgroundTaskTracker.Count);
				m_PermanentFileSet_ReqLogOperationLock.FillServerMonitoring(serverMonitoringValues);
			}
		}

		/// <summary>
		/// Nothing happens if either description is null. The shutdown token is passed to StartNew,
		/// and the merge itself receives a null token. Registering under m_StartOfBackroundTaskLock
		/// orders this start against commits and rollbacks of finished merges.
		/// </summary>
		private void StartPermanentFileMerge(DestinationMergeDescription destination, SourceMergeDescription source)
		{
			if (destination == null || source == null)
				return;

			BackgroundTaskItem newBackgroundTask = new BackgroundTaskItem(BackgroundTaskType.PermFileMerge);
			lock(m_StartOfBackroundTaskLock)
			{
				Task task = m_LongRunningTaskFactory.StartNew((object taskId) => MergePermanentFiles_CalledAsAsynchronousTask(destination, source,
					(Guid)taskId,
					TestHooks.PreserveTimeLineDuringTest_ThreadSafe,
					null),
					newBackgroundTask.Id, m_ShutdownPermFileMergeCancellationTokenSource.Token);
				newBackgroundTask.Task = task;

				m_BackgroundTaskTracker.RegisterTask(newBackgroundTask);
			}
		}

		private void MergePermanentFiles_CalledAsAsynchronousTask(DestinationMergeDescription destination, SourceMergeDescription source, Guid taskId, Func<string, bool> preserveTimeLine, CancellationToken? cancellationToken)
		{
			bool ok = false;
			try
			{
				// Cancellation arrives as OperationCanceledException, which is logged as
				// information and then rolled back like any other failure.
				PermanentFile.Merge(destination, source, 1000, 100000, preserveTimeLine, cancellationToken);
				ok = true;
			}
			catch (OperationCanceledException)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Perm files merge cancelled");
			}
			catch (Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Cannot merge perm files: {0}", ex.ToString());
			}

			lock(m_StartOfBackroundTaskLock)
			{
				try
				{
					// Only a merge that finished without throwing is committed; every other
					// outcome rolls the set back. Unregistering in the finally block keeps the
					// tracker count correct even if the commit or rollback throws.
					if (ok)
					{
						m_PermanentFileSet_ReqLogOperationLock.CommitMerging(destination, source);
					}
					else
					{
						m_PermanentFileSet_ReqLogOperationLock.RollbackMerging(destination, source);
					}
				}
				catch (Exception ex)
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Error on commit/rollback of permfile changes: {0}", ex.ToString());
				}
				finally
				{
					m_BackgroundTaskTracker.UnregisterTask(taskId);
				}
			}

		}

		/// <summary>
		/// The order matters here. Pending merges are cancelled and new batches are refused first.
		/// Log morphing tasks get up to an hour to finish before the logs shut down, because those
		/// tasks still write to the logs. Only then does the method wait for all remaining tasks
		/// and dispose the token source.
		/// </summary>
		public void Shutdown()
		{
			m_ShutdownPermFileMergeCancellationTokenSource.Cancel();
			m_Shutdown = true;

			try
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Waiting for PF creation from logs...");
				m_BackgroundTaskTracker.WaitForTasksToFinish(BackgroundTaskType.LogMorphing, TimeSpan.FromHours(1));
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "All PF creations finished");
			}
			catch(Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Problem while waiting for PF creation from logs: {0}", ex.ToString());
			}

			for (int i = 0; i < LogCount; i++)
			{
				m_Logs[i].Shutdown();
			}

			SaveFileDataStorageInformation();

			try
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Finishing all background operations...");
				m_BackgroundTaskTracker.WaitForTasksToFinish(null, TimeSpan.FromHours(1));
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "All background operations finished");
			}
			catch(Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Problem while finishing background operations: {0}", ex.ToString());
			}

			m_ShutdownPermFileMergeCancellationTokenSource.Dispose();
		}

		private void SaveFileDataStorageInformation()
		{
		}

		private void LoadFileDataStorageInformation()
		{
		}

	}
}
