/*
 * Keeps an on-disk log of insert and delete operations so that the backed memory log can be
 * rebuilt at startup. EnqueueItem_ThreadSafe applies each item to the memory log at once and
 * queues it with its size under the queue lock. A background save then serializes batches into
 * compressed chunks and appends them to the preallocated file; it starts when the queued size
 * reaches the ideal chunk size or when MaintenanceKick finds the forced-save deadline has passed.
 * The in-progress flag, checked and set under the lock, lets at most one save run at a time.
 * DoInitialize replays the chunks into the memory log and zeroes the file from the first
 * unreadable chunk. Shutdown drains the queue before closing the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using RalrovoDbTraceSource=RALROVO.Db.Server.Shared.RalrovoDbTraceSource;
using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Infrastructure.FileBackend;
using RALROVO.Core.Configuration;
using RALROVO.Core.ServerMonitor.Core;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
	class PersistentLog
	{
		// allow for compressed chunks of data buffer between 30-50k 
		private static readonly int m_MaxTotalDataSizeInQueue = AppSettingsGetter
			.GetInt32("MaxTotalDataSizeInPersLogQueue", 1000000, 100000, 100000000);
		/// <summary>
		/// Queued size at which an enqueue starts a background save, and also the target size of
		/// each written chunk. The constructor rejects settings where it is not below the queue
		/// maximum, so a queue that is full enough to block callers has always passed the save
		/// threshold.
		/// </summary>
		private static readonly int m_IdealChunkDataSizeToStore = AppSettingsGetter
			.GetInt32("IdealChunkDataSizeToStoreInPersLog", 50000, 30000, 10000000);

		/// <summary>
		/// A non-empty queue is saved after this delay even if it never reaches the ideal chunk
		/// size; MaintenanceKick enforces the deadline.
		/// </summary>
		private static readonly TimeSpan m_PersistentLogForceSavePeriod = 
            TimeSpan.FromSeconds(AppSettingsGetter.
			                     GetInt32("PersistentLogForceSavePeriod", 30 /* sec */, 5, 600));

		/// <summary>
		/// Both sizes are powers of two built by shifting 1L. They are passed to
		/// PreallocatedFileSet as the initial size and the growth step.
		/// </summary>
		private static readonly long PreallocatedFileSize = 1L << AppSettingsGetter.GetInt32("PersLogFileSize", 24, 16, 29); // 2^16 .. 2^29, 2^24 = 16MB
		private static readonly long PreallocatedFileGrowth = 1L << AppSettingsGetter.GetInt32("PersLogFileGrowth", 21, 16, 29); // 2^16 .. 2^29, 2^21 = 2MB

        private const string ServerMonitoringPersLogFormatString = "/torsaRix/log_{0}/";
        private const string ServerMonitoringQueueSizeFormatString = "/torsaRix/log_{0}/queueSize";
        private const string ServerMonitoringMemLogRecordCountFormatString = "/torsaRix/log_{0}/memLogValueCount";
        private const string ServerMonitoringMemLogRecordCapacityFormatString = "/torsaRix/log_{0}/memLogValueCapacity";

		/// <summary>
		/// Holds items that are already applied to the memory log but not yet written. It is also
		/// the lock object for every _ReqQueueLock field, and saves take items from its head, so
		/// chunks keep enqueue order.
		/// </summary>
		private readonly Queue<WorkItemWithSize> m_Items_ReqOwnLock;
		/// <summary>
		/// Sum of the Size values of the queued items. It rises on enqueue and falls as items are
		/// moved into a chunk.
		/// </summary>
		private long m_QueueSize_ReqQueueLock;
		/// <summary>
		/// Set under the queue lock by StartSaving_ReqQueueLock or EnsureEverythingIsSaved, and
		/// cleared in ExecuteSave's finally block.
		/// </summary>
		private volatile bool m_SaveInProgress_ReqQueueLock;
		private volatile bool m_Shutdown;
		/// <summary>
		/// Set after each save pass when the file position passes 99% of FileSegmentLength. It
		/// reaches callers through EnqueueItem_ThreadSafe and is reset by PrepareFileForNewData.
		/// </summary>
		private volatile bool m_LogFull;
		private CompressionMethod m_CompressionMethod;
		private readonly ChecksumMethod m_ChecksumMethod;
		private readonly string m_BasePath;
		private readonly PreallocatedFileSet m_LogFile;
		private volatile bool m_Initialized;
		/// <summary>
		/// DateTime.MaxValue means no forced save is scheduled.
		/// </summary>
		private DateTime m_NextForcedDataSave_ReqQueueLock;
		private MemoryLog m_BackedMemoryLog;

		public bool Initialized { get { return m_Initialized; } }

		internal string BaseFileName { get { return m_LogFile.BaseFileName; } }

		/// <summary>
		/// Validates the arguments and settings, then opens the preallocated file set; nothing is
		/// read until DoInitialize runs. Empty strings are rejected with ArgumentNullException, the
		/// same as null.
		/// </summary>
		public PersistentLog(string basePath, string baseFileName, MemoryLog backedMemoryLog, CompressionMethod compressionMethod)
		{
			if (string.IsNullOrEmpty(basePath))
			{
				throw new ArgumentNullException("basePath");
			}

			if (string.IsNullOrEmpty(baseFileName))
			{
				throw new ArgumentNullException("baseFileName");
			}

			if (backedMemoryLog == null)
			{
				throw new ArgumentNullException("backedMemoryLog");
			}

			if (m_IdealChunkDataSizeToStore >= m_MaxTotalDataSizeInQueue)
			{
				throw new ArgumentException("IdealChunkDataSizeToStoreInPersLog is GTE than MaxTotalDataSizeInPersLogQueue");
			}

			m_Shutdown = false;
			m_Initialized = false;
			m_BasePath = basePath;
			m_NextForcedDataSave_ReqQueueLock = DateTime.MaxValue;
			
			m_BackedMemoryLog = backedMemoryLog;
			m_CompressionMethod = compressionMethod;
			m_ChecksumMethod = ChecksumMethod.None;
			m_QueueSize_ReqQueueLock = 0;
			m_Items_ReqOwnLock = new Queue<WorkItemWithSize>(200);

			m_LogFile = new PreallocatedFileSet(m_BasePath, baseFileName, true, PreallocatedFileSize, PreallocatedFileGrowth);
		}

		/// <summary>
		/// Applies the item to the memory log and queues it inside one lock, so the in-memory state
		/// and the queue order match. If its size would push the queue past the maximum, the size
		/// is rolled back and the loop retries every 100 ms until a save frees room. Operations
		/// other than the three handled ones are neither applied nor queued. logFull reports the
		/// flag as set by the most recent save pass.
		/// </summary>
		internal void EnqueueItem_ThreadSafe(WorkItem item, bool canModifyTimeline, out bool logFull)
		{
			if (m_Shutdown)
			{
				throw new InvalidOperationException("Persistent log is shutting down...");
			}

			int attempt = 0;

			while (true)
			{
				// The first pass runs without delay; only retries sleep.
				if (attempt++ > 0)
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, ("Waiting for save - queue is full."));
					Thread.Sleep(100);
				}

				switch (item.Operation)
				{
					case WorkOperation.InsertData:
					case WorkOperation.DeleteVariable:
					case WorkOperation.DeleteData:
						{
                            // A null OperationSize counts as zero, so such an item never blocks on
                            // the queue limit.
                            int size = item.OperationSize ?? 0; 
							
							lock (m_Items_ReqOwnLock)
							{
								m_QueueSize_ReqQueueLock += size;

								if (m_QueueSize_ReqQueueLock > m_MaxTotalDataSizeInQueue)
								{
									// log is full - try execute one more save round - which might free up space
									m_QueueSize_ReqQueueLock -= size;
									// continue leaves the lock block, releasing the lock, and goes
									// back to the sleep and retry at the top of the loop.
									continue; // skip break;
								}

								switch (item.Operation)
								{
									case WorkOperation.InsertData:
										m_BackedMemoryLog.InsertData(item.Id, item.InsertParams.Value);
										break;

									case WorkOperation.DeleteVariable:
										m_BackedMemoryLog.DeleteTimeLines(item.Ids);
										break;

									case WorkOperation.DeleteData:
										m_BackedMemoryLog.DeleteData(item.Ids, item.FromToParameters.Value, canModifyTimeline);
										break;
								}

								m_Items_ReqOwnLock.Enqueue(new WorkItemWithSize(size, item));

								// A non-forced save is started only if none is running; a save
								// already running keeps looping while the queue stays at or above
								// the threshold.
								if (m_QueueSize_ReqQueueLock >= m_IdealChunkDataSizeToStore)
								{
									StartSaving_ReqQueueLock(false);
								}

								// An existing deadline is kept, so a steady trickle of items does
								// not keep pushing the forced save back.
								SetupNextForceSave_ReqQueueLock();
							}

							logFull = m_LogFull;
							return; // NOTE: breaks the while Cycle!	
						}	

				default:
					logFull = m_LogFull;
					return;
				}
			}
		}

		/// <summary>
		/// Must be called with the queue lock held, so the check and set of the flag cannot race
		/// with another caller.
		/// </summary>
		private void StartSaving_ReqQueueLock(bool forceSave)
		{
			if (m_SaveInProgress_ReqQueueLock == false)
			{
				m_SaveInProgress_ReqQueueLock = true;
				ThreadPool.QueueUserWorkItem(ExecuteSave, forceSave);
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread, or synchronously from EnsureEverythingIsSaved, with the
		/// in-progress flag already set by the caller. Each pass takes items from the queue head
		/// until the next one would push the chunk past the ideal size, writes them as one
		/// compressed chunk, and repeats while the queue is still at or above the threshold.
		/// Example with ideal size 50000 and queued sizes 30000, 15000 and 10000: the first two
		/// (45000) form a chunk, and the third waits because 55000 is over the limit.
		/// </summary>
		private void ExecuteSave(Object state)
		{
			bool forceSave = (bool)state;

			try
			{
				// Writes the file header first when the file is still empty, so chunks always
				// follow a header.
				WriteHeaderAtBeginning(false);

				using (CompressedStreamBuffer buffer = new CompressedStreamBuffer(m_CompressionMethod, CompressionMode.Compress))
				{
					List<WorkItemWithSize> workItems = new List<WorkItemWithSize>();
					int totalItemCount = 0;
					int writtenItemCount = 0;

					lock (m_Items_ReqOwnLock)
					{
						// For a forced save the target is the item count at this moment. The loop
						// runs until at least that many items are written, and items enqueued
						// later may be taken into the same chunks.
						if (forceSave && m_Items_ReqOwnLock.Count > 0)
						{
							totalItemCount = m_Items_ReqOwnLock.Count;
						}
					}
					
					bool savingInProgress = true;
					while (savingInProgress)
					{
						RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Saving chunk");

						buffer.Init();
						workItems.Clear();

						lock (m_Items_ReqOwnLock)
						{
							// When the save is not forced and the queue is below the threshold,
							// nothing is taken and workItems stays empty.
							if (forceSave || m_QueueSize_ReqQueueLock >= m_IdealChunkDataSizeToStore)
							{
								long dataSize = 0;
								while (m_Items_ReqOwnLock.Count > 0)
								{
									WorkItemWithSize item = m_Items_ReqOwnLock.Peek();
									dataSize += item.Size;
									// The workItems.Count == 0 test lets a single item larger than
									// the ideal chunk size be written alone rather than stay stuck
									// at the head.
									if (dataSize <= m_IdealChunkDataSizeToStore || workItems.Count == 0)
									{
										workItems.Add(item);
										m_QueueSize_ReqQueueLock -= item.Size;
										m_Items_ReqOwnLock.Dequeue();
									}
									else
									{
										// The item stays at the queue head and starts the next
										// chunk.
										dataSize -= item.Size;
										break;
									}
								}
							}
						}

						if (workItems.Count > 0)
						{
							SerializeList(workItems, buffer);
							SaveInsertData(buffer);
							writtenItemCount += workItems.Count;
						}

						lock (m_Items_ReqOwnLock)
						{
							// Loop until queue is below IdealChunkDataSize. 
							// If a Force was requested - until everything is written.
							savingInProgress =
								m_QueueSize_ReqQueueLock >= m_IdealChunkDataSizeToStore ||
								(forceSave && writtenItemCount < totalItemCount);
						}

						// Evaluated after every pass, including passes that wrote nothing.
						m_LogFull = m_LogFile.Position > (0.99) * m_LogFile.FileSegmentLength;
					}			
				}
			}
			finally
			{
				// Runs even if writing throws. It reschedules the forced save when items remain
				// and releases the flag so that later saves can start.
				lock (m_Items_ReqOwnLock)
				{
					SetupNextForceSave_ReqQueueLock();
					m_SaveInProgress_ReqQueueLock = false;
				}
			}
		}

		/// <summary>
		/// Must run under the queue lock. It starts a deadline only when items are waiting and none
		/// is set, and it clears the deadline when the queue is empty.
		/// </summary>
		private void SetupNextForceSave_ReqQueueLock()
		{
			if (m_Items_ReqOwnLock.Count > 0) // if not empty schedule a forced save
			{
				if (m_NextForcedDataSave_ReqQueueLock == DateTime.MaxValue)
				{
					m_NextForcedDataSave_ReqQueueLock = DateTime.UtcNow + m_PersistentLogForceSavePeriod;
				}
			}
			else
			{
				m_NextForcedDataSave_ReqQueueLock = DateTime.MaxValue;
			}
		}

		/// <summary>
		/// Acts only at position 0, meaning an empty log. The header has version 0 and type "log",
		/// which InitializeMemoryLog checks, plus a new GUID instance id and the UTC creation time.
		/// </summary>
		private void WriteHeaderAtBeginning(bool flush)
		{
			if (m_LogFile.Position == 0)
			{
				PersistenceHelpers.WriteHeader(m_LogFile, (byte)0, "log", new HeaderFields(new []
				{
					new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.InstanceId, Guid.NewGuid()),
					new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.CreatedDateUtc, DateTime.UtcNow),
				}));

				if (flush)
				{
					m_LogFile.Flush(true); // flush everything (metadata + data)
				}
			}
		}

		/// <summary>
		/// FinishAndComputeHash is called before DataSize_CanBeUsedAfterFinishOnly is read, so the
		/// size is taken from the finished buffer.
		/// </summary>
		private void SaveInsertData(CompressedStreamBuffer buffer)
		{
			InsertDataChunk chunk;

			chunk.ChecksumMethod = m_ChecksumMethod;
			chunk.Compression = m_CompressionMethod;
			chunk.CheckSum = buffer.FinishAndComputeHash(m_ChecksumMethod);
			chunk.DataSize = (int)buffer.DataSize_CanBeUsedAfterFinishOnly;

			WriteData(chunk, buffer);
		}
		
		/// <summary>
		/// Single-byte tags written before each document; DeserializeList dispatches on them, so
		/// their numeric values are part of the file layout.
		/// </summary>
		private enum PersistentLogDocumentType
		{
			InsertDataDocument,
			DeleteVariableDocument,
			DeleteDataDocument,
		}

		#region serialization

		/// <summary>
		/// Keeps the size counted at enqueue time, so exactly that amount is subtracted from the
		/// queue total when the item is saved.
		/// </summary>
		private struct WorkItemWithSize
		{
			public int Size;
			public WorkItem Item;

			public WorkItemWithSize(int size, WorkItem item)
			{
				Size = size;
				Item = item;
			}

			public override string ToString()
			{
				return string.Format("size: {0} item: {1}", Size, Item);
			}
		}

		/// <summary>
		/// Chunk payload layout: a zero byte and an Int32 document count (5 bytes), then for each
		/// item a type tag followed by either the id and the value, or an Int32 id count, the ids
		/// and, for DeleteData, the From and To ticks. The 26-byte scratch buffer fits the longest
		/// header WriteValue builds, 8+1+8+8+1 = 26 bytes.
		/// </summary>
		private static void SerializeList(IList<WorkItemWithSize> list, CompressedStreamBuffer buffer)
		{
			byte[] tmp = new byte[26];
			
			// number of documents
			tmp[0] = 0;
			PersistenceHelpers.WriteInt32ToBuffer(tmp, 1, list.Count);
			buffer.Stream.Write(tmp, 0, 5);

			// items
			foreach (WorkItemWithSize item in list)
			{
				WorkOperation operation = item.Item.Operation;
				switch (operation)
				{
					case WorkOperation.InsertData:
						{
							InsertDataParameters insertParams = item.Item.InsertParams.Value;

							tmp[0] = (byte)PersistentLogDocumentType.InsertDataDocument;
							buffer.Stream.Write(tmp, 0, 1);

							PersistenceHelpers.WriteStringToStream(buffer.Stream, item.Item.Id);
							WriteValue(buffer.Stream, insertParams.Timestamp, insertParams.GoodThrough, insertParams.Interval, insertParams.ForceSave, insertParams.Value, tmp);
						}
						break;

					case WorkOperation.DeleteVariable:
						{
							int count = item.Item.Ids.Length;
							tmp[0] = (byte)PersistentLogDocumentType.DeleteVariableDocument;
							PersistenceHelpers.WriteInt32ToBuffer(tmp, 1, count);
							buffer.Stream.Write(tmp, 0, 5);

							for (int idIndex = 0; idIndex < count; idIndex++)
							{
								PersistenceHelpers.WriteStringToStream(buffer.Stream, item.Item.Ids[idIndex]);
							}
						}
						break;

					case WorkOperation.DeleteData:
						{
							int count = item.Item.Ids.Length;
							tmp[0] = (byte)PersistentLogDocumentType.DeleteDataDocument;
							PersistenceHelpers.WriteInt32ToBuffer(tmp, 1, count);
							buffer.Stream.Write(tmp, 0, 5);

							for (int idIndex = 0; idIndex < count; idIndex++)
							{
								PersistenceHelpers.WriteStringToStream(buffer.Stream, item.Item.Ids[idIndex]);
							}

							// Both tick values fill the first 16 bytes of the scratch buffer and
							// are written in one call.
							PersistenceHelpers.WriteInt64ToBuffer(tmp, 0 * sizeof(long), item.Item.FromToParameters.Value.From.Ticks);
							PersistenceHelpers.WriteInt64ToBuffer(tmp, 1 * sizeof(long), item.Item.FromToParameters.Value.To.Ticks);
							buffer.Stream.Write(tmp, 0, 16);
						}
						break;
				}
			}
		}

		#endregion // serialization

		#region deserialization

		/// <summary>
		/// Always reports corruption and returns false, so DoInitialize always clears the memory
		/// log and replays the log file.
		/// </summary>
		private bool TryToReadFromAccelerationPermFile(out bool logFileCorrupted)
		{
            logFileCorrupted = true;

			return false;
		}

        /// <summary>
        /// Rebuilds the memory log from the file. On an exception it traces the error and tries to
        /// reset the file for new writes, and in every case Initialized becomes true afterwards.
        /// morphLogFileOnStartup stays false whenever the replay path runs.
        /// </summary>
        public void DoInitialize(out bool morphLogFileOnStartup)
        {
            DateTime start = DateTime.UtcNow;
            morphLogFileOnStartup = false;

            try
            {
                bool logFileCorrupted;
                if (!TryToReadFromAccelerationPermFile(out logFileCorrupted))
                {
                    // Cleared first so that replay starts from an empty memory log.
                    m_BackedMemoryLog.Clear();
                    InitializeMemoryLog(false, out logFileCorrupted);
                }
                else
                {
                    morphLogFileOnStartup = logFileCorrupted;
                }
            }
            catch (Exception ex)
            {
                RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, ("Exception #1 during log initialization: {0}"), ex);

                try
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Preparing the log file...");

                    // something went wrong - try to prepare the log file for writing data, so as system can continue working
                    PrepareFileForNewData();

                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Log file prepared");
                }
                catch (Exception prepareEx)
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, ("Exception #2 during log initialization: {0}"), prepareEx);
                }
            }
            finally
            {
                m_Initialized = true;
                RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Memory log initialization sequence: {0}s", 
                                                   (DateTime.UtcNow - start).TotalSeconds);
            }
        }

	    /// <summary>
	    /// Zeroes the file content and writes a new header, flushed to disk; all previously logged
	    /// operations are discarded.
	    /// </summary>
	    internal void PrepareFileForNewData()
	    {
	        m_LogFull = false;

	        // clear current file
	        m_LogFile.ZeroContent(16384);
			WriteHeaderAtBeginning(true);
	    }

	    /// <summary>
	    /// Reads and checks the header, then replays chunks until ReadChunkAndRepairLog returns
	    /// false, leaving the file position where the next chunk is written. Any exception,
	    /// including a wrong header type, marks the file corrupted and resets it through
	    /// PrepareFileForNewData.
	    /// </summary>
	    private void InitializeMemoryLog(bool seekOnly, out bool logFileCorrupted)
		{
			try
			{
				using (MemoryStream reusableBufferStream = new MemoryStream(5000 /* maximal chunk size */))
				{
					m_LogFile.Position = 0;

					// move header pos.
					byte version;
					string type;
					HeaderFields fields;
					PersistenceHelpers.ReadHeader(m_LogFile, out version, out type, out fields);
					// Only the type is checked; version and fields are read to move past the
					// header.
					if (type != "log")
					{
						throw new ArgumentException("Invalid file format.");
					}

					int itemCount = 0;
					while(ReadChunkAndRepairLog(m_LogFile, reusableBufferStream, seekOnly, out logFileCorrupted))
					{
						itemCount++;

						RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, 
						                                   "{0} persistent log chunk: {1}", seekOnly ? "Skipping" : "Reading", itemCount);
					}
				}
			}
			catch (Exception ex)
			{
				// something went wrong - we cannot read our own data - reset them to avoid exceptions on application startup
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, 
				                                   "Exception during log initialization {0}. Clearing log...", ex);
							
				logFileCorrupted = true;

				PrepareFileForNewData();
			}
		}

		/// <summary>
		/// Reads one chunk at the current position. A data chunk is a 7-byte header (type, Int32
		/// size, compression, checksum method), then checksum bytes, then the compressed payload,
		/// which is decompressed and replayed through DeserializeList. Returns true to go on to the
		/// next chunk and false at an end marker, at an empty area, or after damage was found and
		/// zeroed.
		/// </summary>
		private bool ReadChunkAndRepairLog(PreallocatedFileSet storedDataStream, 
		                                   MemoryStream reusableBufferStream,
		                                   bool seekOnly,
		                                   out bool logFileCorrupted)
		{
			InsertDataChunk chunk = default(InsertDataChunk); // only for initialization

			long workingPos = storedDataStream.Position;

			logFileCorrupted = false;

			ChunkType chunkType = (ChunkType)(sbyte)storedDataStream.ReadByte();
			switch (chunkType)
			{
				case ChunkType.InsertData:
					byte[] data = new byte[6];
					storedDataStream.Read(data, 0, data.Length);
					chunk.DataSize = PersistenceHelpers.ReadInt32FromBuffer(data, 0);
					chunk.Compression = (CompressionMethod)data[4];
					chunk.ChecksumMethod = (ChecksumMethod)data[5];
				
					// In seek-only mode the payload is skipped without being replayed.
					if (seekOnly)
					{
                        long seek;
                        switch (chunk.ChecksumMethod)
                        {
                            case ChecksumMethod.None:
                                seek = 20;
                                break;

                            default:
                                seek = 0; 
                                break;
                        }
                        seek += chunk.DataSize;

                        storedDataStream.Seek(seek, SeekOrigin.Current);
						return true; // no other action needed
					}
					
					try
					{
						CompressedStreamBuffer.ReadChunkFromStream(storedDataStream, reusableBufferStream, chunk.ChecksumMethod, chunk.Compression, chunk.DataSize, 
							stream =>
							{
								DeserializeList(stream);
							});
					}
					catch (Exception ex)
					{
						RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, 
						                                   "Log file corrupted. Clearing unusable content. Exception: {0}", ex);

						logFileCorrupted = true;
						// Zeroing starts at workingPos, the start of this chunk, so the damaged
						// chunk is cleared as well.
						storedDataStream.ZeroContent(workingPos, 16384);
						return false;
					}

					return true;

				case ChunkType.Eof:
					// one step back, so that the next write starts at the end marker
					storedDataStream.Seek(-1, SeekOrigin.Current);
					return false;

				case ChunkType.NoData:
					return false;

				default:
					// we are out of sync - clear everything till the end
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, 
					                                   "Log file corrupted. Clearing unusable content.");

					logFileCorrupted = true;
					// Position - 1 points back at the unrecognized type byte that was just read.
					storedDataStream.ZeroContent(storedDataStream.Position - 1, 16384);
					return false;
			}
		}

		/// <summary>
		/// Reverses SerializeList: it skips the leading zero byte, reads the document count and
		/// applies each document to the memory log in file order. Exceptions are traced and
		/// rethrown, so ReadChunkAndRepairLog treats the chunk as corrupted.
		/// </summary>
		private void DeserializeList(Stream stream)
		{
			try
			{
				byte[] tmp = new byte[26];

				// number of docs in list
				stream.Read(tmp, 0, 5);

				int docCount = PersistenceHelpers.ReadInt32FromBuffer(tmp, 1);

				// Runs exactly docCount times, and not at all for a zero count.
				while (docCount-- > 0)
				{
					// read chunk type
					stream.Read(tmp, 0, 1);

					PersistentLogDocumentType documentType = (PersistentLogDocumentType)tmp[0];
					switch (documentType)
					{
						case PersistentLogDocumentType.InsertDataDocument:
							{
								InsertDataParameters param = new InsertDataParameters();

								string id = PersistenceHelpers.ReadStringFromStream(stream); 
								object val;
								ReadValue(stream, out param.Timestamp, out param.GoodThrough, out param.Interval, out param.ForceSave, out val, ref tmp);

								param.Value = val;

								m_BackedMemoryLog.InsertData(id, param);
							}
							break;

						case PersistentLogDocumentType.DeleteVariableDocument:
							{
								uint count = (uint)(int)PersistenceHelpers.ReadInt32FromStream(stream);
								string[] ids = new string[count];
							
								for (uint i=0; i<count; i++)
								{
									ids[i] = PersistenceHelpers.ReadStringFromStream(stream);
								}

								m_BackedMemoryLog.DeleteTimeLines(ids);
							}
							break;

						case PersistentLogDocumentType.DeleteDataDocument:
							{
								uint count = (uint)(int)PersistenceHelpers.ReadInt32FromStream(stream);
								string[] ids = new string[count];
							
								for (uint i=0; i<count; i++)
								{
									ids[i] = PersistenceHelpers.ReadStringFromStream(stream);
								}

								FromToParameters parameters;
								// Ticks are restored as UTC values.
								parameters.From = new DateTime(PersistenceHelpers.ReadInt64FromStream(stream), DateTimeKind.Utc);
								parameters.To = new DateTime(PersistenceHelpers.ReadInt64FromStream(stream), DateTimeKind.Utc);

								// true bacause it was check before add in DeleteData log
								m_BackedMemoryLog.DeleteData(ids, parameters, true); 
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, 
				                                   "Error during log initialization: {0}", ex);
				throw;
			}
		}

		#endregion // deserialization

		#region write data

		/// <summary>
		/// Writes the chunk header, the checksum and the payload, then flushes data and metadata so
		/// each chunk is on disk before the next save pass starts.
		/// </summary>
		private void WriteData(InsertDataChunk chunk, CompressedStreamBuffer buffer)
		{
			byte[] chunkInfoBuffer = new byte[7]; // chunk type byte(1) + data size int(4) + compression byte(1) + checksum byte(1)
			chunkInfoBuffer[0] = (byte)ChunkType.InsertData;	
			PersistenceHelpers.WriteInt32ToBuffer(chunkInfoBuffer, 1, chunk.DataSize);
			chunkInfoBuffer[5] = (byte) chunk.Compression;
			chunkInfoBuffer[6] = (byte) chunk.ChecksumMethod;
			
			m_LogFile.Write(chunkInfoBuffer, 0, chunkInfoBuffer.Length);

			m_LogFile.Write(chunk.CheckSum, 0, chunk.CheckSum.Length);
			buffer.SaveToStream(m_LogFile);
			m_LogFile.Flush(true); // flush everything (metadata + data)
		}

		#endregion

        #region serialization

		/// <summary>
		/// Writes the timestamp ticks, a flag byte, the goodThrough ticks only when they differ
		/// from the timestamp, the interval ticks and a forceSave byte, then the value. Example: an
		/// equal timestamp and goodThrough give an 8+1+8+1 = 18-byte header; differing ones give 26
		/// bytes.
		/// </summary>
		internal static void WriteValue(Stream stream, DateTime timestamp, DateTime goodThrough, TimeSpan interval, bool forceSave, object value, byte[] tmp)
		{
			int tmpIndex = 0;
			PersistenceHelpers.WriteInt64ToBuffer(tmp, tmpIndex, timestamp.Ticks);
			tmpIndex += 8;
			if (timestamp != goodThrough)
			{
				tmp[tmpIndex++] = 1;
				PersistenceHelpers.WriteInt64ToBuffer(tmp, tmpIndex, goodThrough.Ticks);
				tmpIndex += 8;
			}
			else
			{
				tmp[tmpIndex++] = 0;
			}
			PersistenceHelpers.WriteInt64ToBuffer(tmp, tmpIndex, interval.Ticks);
			tmpIndex += 8;
			tmp[tmpIndex++] = forceSave ? (byte)1 : (byte)0;

			stream.Write(tmp, 0, tmpIndex);
			PersistenceHelpers.SerializeValue(stream, ref tmp, value);
		}

		/// <summary>
		/// Reads the layout WriteValue writes. The first 9-byte read covers the timestamp ticks
		/// plus the goodThrough flag, and both DateTimes come back as UTC.
		/// </summary>
		internal static void ReadValue(Stream stream, out DateTime timestamp, out DateTime goodThrough, out TimeSpan interval, out bool forceSave, out object value, ref byte[] tmp)
		{
			stream.Read(tmp, 0, 9);
			timestamp = new DateTime(PersistenceHelpers.ReadInt64FromBuffer(tmp, 0), DateTimeKind.Utc);
			if (tmp[8] == 0)
			{
				goodThrough = timestamp;
			}
			else
			{
				stream.Read(tmp, 0, 8);
				goodThrough = new DateTime(PersistenceHelpers.ReadInt64FromBuffer(tmp, 0), DateTimeKind.Utc);
			}
			stream.Read(tmp, 0, 8);
			interval = new TimeSpan(PersistenceHelpers.ReadInt64FromBuffer(tmp, 0));
			stream.Read(tmp, 0, 1);
			forceSave = tmp[0] != 0;
			value = PersistenceHelpers.DeserializeValue(stream, ref tmp);
		}

	    #endregion // serialization

        /// <summary>
        /// Setting m_Shutdown first makes new enqueue calls throw while the queue drains; the file
        /// is closed even if draining throws.
        /// </summary>
        internal void Shutdown()
		{
			try
			{
				m_Shutdown = true;
				EnsureEverythingIsSaved("Waiting for shutdown - queue is not empty.");
			}
			finally
			{
				m_LogFile.Close();
			}
		}

		/// <summary>
		/// Polls every 100 ms. When no save is running and items remain, it claims the in-progress
		/// flag and runs a forced save on this thread. It returns only after a check finds no save
		/// running and the queue empty, and it then closes the log file.
		/// </summary>
		internal void EnsureEverythingIsSaved(string message)
		{
			for (;;)
			{
				bool saveNeeded = false;

				lock (m_Items_ReqOwnLock)
				{
					if (m_SaveInProgress_ReqQueueLock == false)
					{
						if (m_Items_ReqOwnLock.Count == 0)
						{
							// break leaves the polling loop once the lock block has ended.
							break;
						}

						saveNeeded = true; 
						m_SaveInProgress_ReqQueueLock = true;
					}
				}

				if (saveNeeded)
				{
					ExecuteSave(true);
				}

				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, (message));
				Thread.Sleep(100);	
			}

			m_LogFile.Close();
		}

        /// <summary>
        /// Called periodically. It starts a forced background save once the deadline has passed,
        /// then publishes the queue size and the memory-log record counts under paths numbered by
        /// logNr. The deadline is reset before the save starts, so the next call does not start the
        /// same forced save again.
        /// </summary>
        internal void MaintenanceKick(DateTime utcNow,
                                      int logNr,
                                      ValuesStore serverMonitoringValues)
        {
            long queueSize;

            lock (m_Items_ReqOwnLock)
            {
                // force write to file if time elapsed
                if (m_NextForcedDataSave_ReqQueueLock <= utcNow)
                {
                    m_NextForcedDataSave_ReqQueueLock = DateTime.MaxValue;
                    StartSaving_ReqQueueLock(true);
                }

                // The queue size is captured under the same lock as the deadline check.
                queueSize = m_QueueSize_ReqQueueLock;
            }

            if (serverMonitoringValues != null)
            {
                var values = new ValuesStore.KeyValuePair[3];

                lock (m_Items_ReqOwnLock)
                {
                    values[0] = new ValuesStore.KeyValuePair(string.Format(CultureInfo.InvariantCulture, // dynamic paths - breaks ServerMonitorStitcher
                                                                           ServerMonitoringQueueSizeFormatString, logNr), 
                                                             (double)queueSize);

                    values[1] = new ValuesStore.KeyValuePair(string.Format(CultureInfo.InvariantCulture, // dynamic paths - breaks ServerMonitorStitcher
                                                                           ServerMonitoringMemLogRecordCountFormatString, logNr), 
                                                             (double)m_BackedMemoryLog.TotalRecordCount_BetterImplementationNeeded);

                    values[2] = new ValuesStore.KeyValuePair(string.Format(CultureInfo.InvariantCulture, // dynamic paths - breaks ServerMonitorStitcher
                                                                               ServerMonitoringMemLogRecordCapacityFormatString, logNr), 
                                                                               (double)m_BackedMemoryLog.TotalCapacityCount_BetterImplementationNeeded);
                }

                serverMonitoringValues.SetValues(values);
            }
        }
	}
}
