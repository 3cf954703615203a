using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using RALROVO.Db.Server.DataStorage;
using RALROVO.Db.Server.DataStorage.FileBackend;
using RALROVO.Db.Server.Infrastructure.FileBackend;
using RALROVO.Db.Server.Shared;

using RALROVO.Core.Configuration;
using RALROVO.Core.ServerMonitor.Core;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
	/// <summary>
	/// Set of permanent files with unique names. Permanent file is a file with 
	/// permanent data with defined limits on file size and time period covered.
	/// Its content may be reorganized with optimized storage (and different index) according to
	///   changes made to (now read-only) permanent file by WriteData caching
	/// </summary>
	public class PermanentFileSet
	{
		/// <summary>
		/// Permanent files are not considered 'dirty' (not needing transcoding) during this interval after the last write cache flush.
		/// </summary>
		private static readonly TimeSpan DirtyProlongation = TimeSpan.FromSeconds(AppSettingsGetter.GetInt32("DirtyProlongation", 300, 10, 3600));

		private const string ServerMonitoringPermFilesTotalCountPath = "/torsaRix/fileDataStorage/permFileTotalCount";
		private const string ServerMonitoringPermFilesAllocatedDiskSpace = "/torsaRix/fileDataStorage/permFilesAllocatedDiskSpace";
		private const string ServerMonitoringPermFilesUsedDiskSpace = "/torsaRix/fileDataStorage/permFilesUsedDiskSpace";
		private const string ServerMonitoringPermFilesAvailableDiskSpace = "/torsaRix/fileDataStorage/permFilesAvailableDiskSpace";
		private const string ServerMonitoringPermFilesValuesTotal = "/torsaRix/fileDataStorage/permFilesValuesTotal";
		private const string ServerMonitoringPermFilesValuesUncompressed = "/torsaRix/fileDataStorage/permFilesValuesUncompressed";

		/// <summary>
		/// The configured value is an exponent clamped to 10..30, which gives 1 KB to 1 GB. For
		/// example, the default of 20 gives 1L &lt;&lt; 20 = 1,048,576 bytes.
		/// </summary>
		private static readonly long PreallocatedFileSize = 1L << AppSettingsGetter.GetInt32("PermFileSetFileSize", 20, 10, 30);  // Default value is 2^20 = 1 MB
		/// <summary>
		/// This uses the same exponent scheme. The default of 10 gives 1,024 bytes of growth per
		/// extension step.
		/// </summary>
		private static readonly long PreallocatedFileGrowth = 1L << AppSettingsGetter.GetInt32("PermFileSetFileGrowth", 10, 10, 30); // Default value is 2^10 = 1 kB

		private readonly String m_InfrastructureBasePath;
		private readonly String m_PermanentFilesBasePath;
		private readonly String m_IndexFilesBasePath;

		internal String PermanentFilesBasePath { get { return m_PermanentFilesBasePath; } }
		internal String IndexFilesBasePath { get { return m_IndexFilesBasePath; } }

		private readonly String m_BaseFileName;
		private readonly List<PermanentFileItem> m_Files_ReqLock;

		/// <summary>
		/// The field is volatile because the static deserialiser sets it through the property while
		/// loading, and Load reads it afterwards.
		/// </summary>
		private volatile bool m_FilesChangedAfterStartup;

		internal bool FilesChangedAfterStartup { set { m_FilesChangedAfterStartup = value; } }

		#region Construction
		public PermanentFileSet(String infrastructureBasePath, String baseFileName, String permanentFilesBasePath, String indexFilesBasePath)
		{
			m_InfrastructureBasePath = infrastructureBasePath;
			m_BaseFileName = baseFileName;
			m_PermanentFilesBasePath = permanentFilesBasePath;
			// A null or empty index path means index files live next to the data files.
			m_IndexFilesBasePath = string.IsNullOrEmpty(indexFilesBasePath) ? permanentFilesBasePath : indexFilesBasePath;
			m_Files_ReqLock = new List<PermanentFileItem>();
			m_FilesChangedAfterStartup = false;
		}

		public void Load()
		{
			lock (m_Files_ReqLock)
			{
				// The set counts as existing if either the primary or the ".bak" copy is present,
				// so a lost primary is still recovered from the backup instead of starting with an
				// empty set.
				if (PreallocatedFileSet.AtLeastOneExistOnDisk(new Tuple<string, string>[] {
							new Tuple<string, string>(m_InfrastructureBasePath, m_BaseFileName),
							new Tuple<string, string>(m_InfrastructureBasePath, m_BaseFileName + ".bak") }))
				{
					try
					{
						try
						{
							// The primary catalogue is tried first. On any failure the backup is
							// loaded and immediately saved, which rewrites the primary from the
							// backup content so that the next start finds a readable primary. If
							// the backup also fails, the exception is rethrown and the set stays
							// unusable.
							LoadContent_ReqFilesLock(false);
						}
						catch (Exception ex)
						{
							RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "PFS cannot be loaded - trying to use backup: {0}", ex.ToString());
							LoadContent_ReqFilesLock(true);
							Save_ReqFilesLock();
							RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Using PFS from backup copy");
						}
					}
					catch (Exception ex)
					{
						RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Backup PFS cannot be loaded: {0}", ex.ToString());
						throw;
					}

					// Loading may have dropped, demoted or promoted entries; these changes are
					// saved at once so the on-disk catalogue matches memory before any other
					// caller sees the set.
					if (m_FilesChangedAfterStartup)
					{
						Save_ReqFilesLock();
					}
				}
				else
				{
					RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No pfs file found - creating the default collection");
					// Without either catalogue file an empty list is written, so that later loads
					// take the normal path.
					CreateAndSaveEmptyFile_ReqFilesLock();
				}
			}
		}
		#endregion

		#region Server Monitoring
		internal int Count
		{
			get
			{
				lock (m_Files_ReqLock)
				{
					return m_Files_ReqLock.Count;
				}
			}
		}

		internal void FillServerMonitoring(ValuesStore serverMonitoringValues)
		{
			if (serverMonitoringValues != null)
			{
				long allocated = 0, used = 0, valuesTotal = 0, valuesUncompressed = 0;

				// Counts and sizes are gathered under the set lock so they describe a single
				// snapshot. An exception from any index keeps the partial sums collected so far,
				// and these are still published.
				lock (m_Files_ReqLock)
				{
					serverMonitoringValues.SetValue(ServerMonitoringPermFilesTotalCountPath, m_Files_ReqLock.Count);

					try
					{
						for (int i = 0; i < m_Files_ReqLock.Count; ++i)
						{
							if (m_Files_ReqLock[i].Index != null)
							{
								allocated += m_Files_ReqLock[i].Index.GetAllocatedDiskSpace() ?? 0;
								used += m_Files_ReqLock[i].Index.GetUsedDiskSpace() ?? 0;

								valuesTotal += m_Files_ReqLock[i].Index.GetValuesTotal() ?? 0;
								valuesUncompressed += m_Files_ReqLock[i].Index.GetValuesUncompressed() ?? 0;
							}
						}
					}
					catch
					{ } // ignore trace event is enough

					serverMonitoringValues.SetValue(ServerMonitoringPermFilesAllocatedDiskSpace, allocated);
					serverMonitoringValues.SetValue(ServerMonitoringPermFilesUsedDiskSpace, used);
					serverMonitoringValues.SetValue(ServerMonitoringPermFilesValuesTotal, valuesTotal);
					serverMonitoringValues.SetValue(ServerMonitoringPermFilesValuesUncompressed, valuesUncompressed);
				}

				// Out of lock construct!
				try
				{
					// Querying the drive may be slow or may throw, so it runs outside the set
					// lock. A value of -1 tells the monitor that free space is unknown.
					DriveInfo drive = new DriveInfo(Path.GetPathRoot(m_PermanentFilesBasePath));
					serverMonitoringValues.SetValue(ServerMonitoringPermFilesAvailableDiskSpace, drive.AvailableFreeSpace);
				}
				catch
				{
					// Notify the server monitor that drive size cannot be determined
					serverMonitoringValues.SetValue(ServerMonitoringPermFilesAvailableDiskSpace, -1L);
				}
			}
		}
		#endregion

		#region Loading
		private PreallocatedFileSet OpenFile_ReqFilesLock(bool write, bool openBackup)
		{
			string openBackupSuffix = openBackup ? ".bak" : string.Empty;

			return new PreallocatedFileSet(m_InfrastructureBasePath, m_BaseFileName + openBackupSuffix, write, PreallocatedFileSize, PreallocatedFileGrowth);
		}

		private void LoadContent_ReqFilesLock(bool loadBackup)
		{
			using (PreallocatedFileSet file = OpenFile_ReqFilesLock(false, loadBackup))
			{
				PersistenceHelpers.VerifyChecksumAndReadAllHeaders(file);
				// Checksum verification moves the stream, so it is rewound before the collection
				// is parsed from the start.
				file.Position = 0;
				PersistenceHelpers.LoadCollection(DeserializePermanentFile_ReqFilesLock, this, file, 0x00, m_BaseFileName, RalrovoDbTraceSource.Engine);
			}
		}

		/// <summary>
		/// Deserialisation of one catalogue record. The state byte is cast straight to
		/// PermanentFileState, so enum values must stay stable across saves.
		/// </summary>
		private static Boolean DeserializePermanentFile_ReqFilesLock(Stream stream, Byte version, PermanentFileSet pfs)
		{
			String pfBaseName = PersistenceHelpers.ReadStringFromStream(stream);
			PermanentFileState state = (PermanentFileState)(stream.ReadByte());

			PermanentFileItem pfi = new PermanentFileItem(new PermanentFile(pfs.PermanentFilesBasePath, pfBaseName, pfs.IndexFilesBasePath), state);

			bool isOk = true;

			// Only ready and missing entries survive a load. An entry saved in any other state,
			// such as under construction or empty, is treated as partially written: its physical
			// files are deleted and the entry is dropped, and the set is marked changed so that
			// Load saves the shortened list.
			if (pfi.State != PermanentFileState.ContainsDataAndIsReadyToBeUsed && pfi.State != PermanentFileState.Missing)
			{
				isOk = false;

				// Delete partialy dunped physical files
				RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deleting unused permanent file {0}", pfi.PermanentFile.BaseFileName);
				pfi.PermanentFile.Delete(throwException: false);
				RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Unused permanent file {0} deleted", pfi.PermanentFile.BaseFileName);
			}

			if (isOk)
			{
				#region Load indexes
				try
				{
					// Loading and sorting indexes
					string indexType = PermanentFileItem.IndexFactory.IndexType;
					RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Loading index '{0}{1}'", pfi.PermanentFile.BaseFileName, indexType);
					using (var indexFile = pfi.PermanentFile.OpenFullIndexStream(false))
					{
						pfi.Index = PermanentFileItem.IndexFactory.ReadIndex(indexFile);
					}
				}
				catch (Exception ex1)
				{
					try
					{
						RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Reindexing... cannot load indexes of {0} [{1}]", pfi.PermanentFile, ex1);
						// A failed index read falls back to rebuilding the index from the data
						// file; only when that also fails is the file demoted to missing.
						pfi.Index = pfi.PermanentFile.Reindex();
					}
					catch (Exception ex2)
					{
						RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Problem by reindexing (ignoring the file completely) {0} [{1}]", pfi.PermanentFile, ex2);
						pfi.Index = null;
						// The file is kept in the set as missing rather than dropped, so its name
						// stays in the catalogue and it can be promoted back to ready on a later
						// load if its index becomes readable.
						if (pfi.State != PermanentFileState.Missing)
						{
							pfi.State = PermanentFileState.Missing;
							pfs.FilesChangedAfterStartup = true;
						}
					}
				}

				// A file recorded as missing whose index now loads or rebuilds is promoted back to
				// ready, and the change is flagged so that Load saves the new state. Together with
				// the block above, an entry leaves this method as ready with an index, or as
				// missing with a null index.
				if (pfi.State == PermanentFileState.Missing && pfi.Index != null)
				{
					pfi.State = PermanentFileState.ContainsDataAndIsReadyToBeUsed;
					pfs.FilesChangedAfterStartup = true;
				}
				#endregion

				pfs.m_Files_ReqLock.Add(pfi);
			}
			else
			{
				pfs.FilesChangedAfterStartup = true;
			}

			// Always returning false is read by the collection loader as a per-item result; every
			// item is handled here, kept items by being added to pfs.m_Files_ReqLock directly
			// rather than through the return value.
			return false;
		}

		private void CreateAndSaveEmptyFile_ReqFilesLock()
		{
			m_Files_ReqLock.Clear();
			Save_ReqFilesLock();
		}
		#endregion

		#region Saving
		/// <summary>
		/// The caller must hold the lock on m_Files_ReqLock. The order is fixed: write the items,
		/// stamp the header with the written length and the preallocated space, flush to disk,
		/// verify the checksum by reading it back, and only then refresh the backup. This way the
		/// backup is never overwritten from a primary that failed verification.
		/// </summary>
		internal void Save_ReqFilesLock()
		{
			using (PreallocatedFileSet stream = OpenFile_ReqFilesLock(true, false))
			{
				PersistenceHelpers.SaveCollection(m_Files_ReqLock, SerializePermanentFile, stream, 0x00, m_BaseFileName, RalrovoDbTraceSource.Engine);
				PersistenceHelpers.UpdateHeader(stream, stream.Position, stream.PreallocatedSpace);
				stream.Flush(true);
				PersistenceHelpers.VerifyChecksumAndReadAllHeaders(stream);
				PersistenceHelpers.CreateBackupCopyAndVerifyChecksums(stream);
			}
		}

		/// <summary>
		/// The record layout is the base file name followed by one byte of state.
		/// DeserializePermanentFile_ReqFilesLock reads the same fields in the same order, so both
		/// methods must change together.
		/// </summary>
		private static void SerializePermanentFile(Stream stream, PermanentFileItem pfi)
		{
			PersistenceHelpers.WriteStringToStream(stream, pfi.PermanentFile.BaseFileName);
			stream.WriteByte((Byte)pfi.State);
		}
		#endregion

		#region Reading
		/// <summary>
		/// Returns a permanent file with index in specified position.
		/// </summary>
		/// <param name="index">Index of the permanent file to return.</param>
		/// <returns>PermanentFileItem with specified index.</returns>
		public PermanentFileItem this[int index]
		{
			// This indexer takes no lock, unlike the other members. The index must be within
			// 0..Count-1.
			get
			{
				return m_Files_ReqLock[index];
			}
		}

		/// <summary>
		/// Thread safely add item to the collection
		/// </summary>
		/// <param name="item">Permanent file item to be added</param>
		public void Add(PermanentFileItem item)
		{
			lock (m_Files_ReqLock)
			{
				m_Files_ReqLock.Add(item);
			}
		}

		public void GetData(String timeLineId, IList<StoredValue> result, DateTime from, DateTime to)
		{
			TimeLine tlResult = new TimeLine(timeLineId);

			lock (m_Files_ReqLock)
			{
				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					PermanentFileItem pfi = m_Files_ReqLock[i];
					try
					{
						// Entries that are not ready are skipped here, and so is any entry whose
						// Index is null. The same timeline object is reused for each file and
						// cleared first, so only that file's values are added to the result.
						// Pending modifications are applied before extraction, so deletions
						// recorded after the file was written are already honoured.
						if (pfi.State == PermanentFileState.ContainsDataAndIsReadyToBeUsed && pfi.Index.IsTimeOverlap(from, to))
						{
							tlResult.ClearData();

							// The item lock is held while its data is read and adjusted, so a
							// concurrent change to that file cannot interleave with the read.
							lock (pfi)
							{
								PermanentFile.FillData(tlResult, null, pfi, from, to, true);

								pfi.ModificationTracker.ModifyTimeLine(tlResult);
							}

							tlResult.ExtractValues(result);
						}
					}
					catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.GetData(): {0}", ex); }
				}
			}
		}

		internal void DeleteVariable(string[] timeLineIds)
		{
			DeleteData(timeLineIds, DateTime.MinValue, DateTime.MaxValue);
		}

		private static void VerifyTimeLineIds(List<String> result, IDataFileIndex index, String[] timeLineIds, DateTime from, DateTime to)
		{
			result.Clear();
			for (int i = 0; i < timeLineIds.Length; ++i)
			{
				if (index.ContainsTimeLine(timeLineIds[i], from, to))
				{
					result.Add(timeLineIds[i]);
				}
			}
		}

		internal void DeleteData(String[] timeLineIds, DateTime from, DateTime to)
		{
			// All files get the same timestamp, so a single delete request is recorded with one
			// time across the whole set.
			DateTime timeMarker = DateTime.UtcNow;
			List<String> verifiedTimeLineIds = new List<string>(Math.Max(10, timeLineIds.Length / 2)); // general guess

			lock (m_Files_ReqLock)
			{
				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					PermanentFileItem pfi = m_Files_ReqLock[i];
					IDataFileIndex index = pfi.Index;

					if (index != null)
					{
						// A deletion record is added only to files whose index reports one of the
						// timelines within the range, which keeps modification lists of unrelated
						// files empty. verifiedTimeLineIds is reused for each file and copied out
						// with ToArray before the next file clears it.
						VerifyTimeLineIds(verifiedTimeLineIds, index, timeLineIds, from, to);

						if (verifiedTimeLineIds.Count > 0)
						{
							pfi.ModificationTracker.AddModification(
								new ModificationRecord
								{
									TimeLineIds = verifiedTimeLineIds.ToArray(),
									TimeStamp = timeMarker,
									Kind = ModificationKind.DeleteData,
									From = from,
									To = to
								}
							);
						}
					}
				}
			}
		}

		internal void UpdateVariableStats(GetVariableStatsParameters gvsp)
		{
			List<StoredValue> result = new List<StoredValue>();

			lock (m_Files_ReqLock)
			{
				// Precondition: each timeline in DataToFill has data, so both the First and the
				// Last lookups return a value. MinTime comes from the earliest timestamp and
				// MaxTime from the latest good-through value. ValueCount is added to, not
				// assigned, so the caller supplies the starting value.
				foreach (Tuple<String, VariableStatistics> tlTuple in gvsp.DataToFill)
				{
					MergeParticularDataPerVariable_ReqFilesLock(tlTuple.Item1, result, new GetParticularDataParameters(null, ParticularDataSpecification.First, gvsp.ExpirationUtc));
					if (result.Count > 0)
					{
						// DataToFill is guaranteed to contain timeLines with present data!
						tlTuple.Item2.MinTime = result[0].Timestamp;
						result.Clear();
					}

					MergeParticularDataPerVariable_ReqFilesLock(tlTuple.Item1, result, new GetParticularDataParameters(null, ParticularDataSpecification.Last, gvsp.ExpirationUtc));
					if (result.Count > 0)
					{
						// DataToFill is guaranteed to contain timeLines with present data!
						tlTuple.Item2.MaxTime = result[0].GoodThrough;
						result.Clear();
					}

					for (int i = 0; i < m_Files_ReqLock.Count; ++i)
					{
						if (m_Files_ReqLock[i].Index == null) continue;

						foreach (IDataRegion item in m_Files_ReqLock[i].Index.GetRegions(tlTuple.Item1))
						{
							tlTuple.Item2.ValueCount += item.ValueCount;
						}
					}
				}
			}
		}
		#endregion

		#region Construction/Destruction
		/// <summary>
		/// Tries to find file to be pumped to, or creates a new one, 
		///   if neccessary, marks it as "locked until valid pump" and 
		///   returns new item. If this item is not known by the PFS,
		///   it is created newly and saved
		/// </summary>
		/// <returns>Permanent file composed of PF file and index</returns>
		internal PermanentFileItem GetEmptyOrCreateNewPermanentFileAndMarkItAsUnderConstruction()
		{
			lock (m_Files_ReqLock)
			{
				PermanentFileItem pfileResult = GetEmptyOrCreateNewPermanentFileAndMarkItAsUnderConstruction_ReqFileLock();
				// The new or reused under-construction entry is saved before it is returned, so
				// that after a crash the next load sees the under-construction state and deletes
				// its partial files.
				Save_ReqFilesLock();
				return pfileResult;
			}
		}

		private PermanentFileItem GetEmptyOrCreateNewPermanentFileAndMarkItAsUnderConstruction_ReqFileLock()
		{
			PermanentFileItem pfileResult = null;

			foreach (PermanentFileItem pfile in m_Files_ReqLock)
			{
				// An empty entry is reused in preference to creating a new name. Its old index is
				// closed and cleared because the file is about to be rewritten.
				if (pfile.State == PermanentFileState.Empty)
				{
					pfileResult = pfile;
					pfileResult.State = PermanentFileState.UnderConstruction;
					pfileResult.CloseIndex();
					pfileResult.Index = null;

					break;
				}
			}

			if (pfileResult == null)
			{
				String fileName = CreateNewFileName_ReqFilesLock();
				pfileResult = new PermanentFileItem(new PermanentFile(m_PermanentFilesBasePath, fileName, m_IndexFilesBasePath), PermanentFileState.UnderConstruction);
				m_Files_ReqLock.Add(pfileResult);
			}

			return pfileResult;
		}

		/// <summary>
		/// Creates a unique name for a new file
		/// </summary>
		/// <returns>File name composed of the current UTC time</returns>
		private String CreateNewFileName_ReqFilesLock()
		{
			String newName;

			// The name comes from the UTC time to the millisecond. If another entry already has
			// that name, the loop tries again until the clock gives a new millisecond, so names
			// within the set are unique.
			do
			{
				DateTime time = DateTime.UtcNow;

				// WARNING: This removes fraction from time (0.9993 => 993) !!!
				//   Result like data_0030_03_03-16_50_00_993

				newName = string.Format(CultureInfo.InvariantCulture, "data_{0:D4}_{1:D2}_{2:D2}-{3:D2}_{4:D2}_{5:D2}_{6:D3}",
					time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
			}
			while (m_Files_ReqLock.FindIndex(i => (i.PermanentFile.BaseFileName == newName)) >= 0);

			return newName;
		}

		/// <summary>
		/// Save current state of the permanent set.
		/// </summary>
		public void Save()
		{
			lock (m_Files_ReqLock)
			{
				Save_ReqFilesLock();
			}
		}

		/// <summary>
		/// If the path is not supplied, marked permanent file is not saved,
		///   otherwise it is marked as READY TO BE USED for reading and saved
		/// </summary>
		/// <param name="destFileItem">Fully filled and valid permanent file or null</param>
		internal void MarkAsReadyToBeUsedAndSave(PermanentFileItem destFileItem, IEnumerable<ModificationRecord> modifications)
		{
			if (destFileItem == null)
			{
				return;
			}

			lock (m_Files_ReqLock)
			{
				// add modifications accumulated during transcode:
				List<String> verifiedTimeLineIds = new List<string>();
				// Modifications recorded against sources while this file was being built are
				// carried over. When the new file has an index, only the timelines it really
				// contains in each record's range are kept. Without an index every timeline is
				// kept. A record left with no timelines is dropped.
				foreach (ModificationRecord record in modifications)
				{
					verifiedTimeLineIds.Clear();
					if (destFileItem.Index != null)
					{
						VerifyTimeLineIds(verifiedTimeLineIds, destFileItem.Index, record.TimeLineIds, record.From, record.To);
					}
					else
					{
						verifiedTimeLineIds.AddRange(record.TimeLineIds);
					}

					if (verifiedTimeLineIds.Count > 0)
					{
						// The copy is changed and added instead of the original record, so the
						// caller's record keeps its full timeline list only if ModificationRecord
						// is a value type.
						ModificationRecord uptRec = record;
						uptRec.TimeLineIds = verifiedTimeLineIds.ToArray();

						destFileItem.ModificationTracker.AddModification(uptRec);
					}
				}

				destFileItem.State = PermanentFileState.ContainsDataAndIsReadyToBeUsed;
				Save_ReqFilesLock();
			}
		}

		/// <summary>
		/// Deletes the underlying data, moves the object to empty state
		/// </summary>
		/// <param name="destFileItem">The file to be rolled back.</param>
		internal void RollbackCreation(PermanentFileItem destFileItem)
		{
			if (destFileItem == null)
			{
				return;
			}

			lock (m_Files_ReqLock)
			{
				// The entry is removed from the list before its files are marked, so that even if
				// marking fails the saved catalogue no longer lists it.
				m_Files_ReqLock.Remove(destFileItem);
				try
				{
					destFileItem.PermanentFile.Delete(throwException: true);    // The file remains on disk until manually deleted.
				}
				catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Clearing of permanent file {0} failed: {1}", destFileItem.PermanentFile.BaseFileName, ex.ToString()); }

				Save_ReqFilesLock();
			}
		}
		#endregion

		#region Searching
		internal void MergeParticularDataBatch(Dictionary<String, IList<StoredValue>> partDataResults, String[] timeLineIds, GetParticularDataParameters gdp)
		{
			lock (m_Files_ReqLock)
			{
				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					PermanentFileItem pfi = m_Files_ReqLock[i];

					// The deadline is checked before each file, so a batch query stops between
					// files with a TimeoutException instead of finishing a long scan.
					if (DateTime.UtcNow > gdp.ExpirationUtc)
					{
						throw new TimeoutException("Timeout for GetParticularData elapsed. You can change GetFunctionsTimeout in app.config file.");
					}

					if (pfi.State == PermanentFileState.ContainsDataAndIsReadyToBeUsed)
					{
						lock (pfi)
						{
							MergeParticularDataBatch_ReqFilesLock_ReqPfiLock(pfi, partDataResults, timeLineIds, gdp);
						}
					}
				}
			}
		}

		private static void MergeParticularDataBatch_ReqFilesLock_ReqPfiLock(PermanentFileItem currentDataFile, Dictionary<string, IList<StoredValue>> partDataResults, string[] timeLineIds, GetParticularDataParameters gdp)
		{
			switch (gdp.DataSpec)
			{
				case ParticularDataSpecification.First:
					// Find the first data directly via index
					for (int i = 0; i < timeLineIds.Length; ++i)
					{
						string timel = timeLineIds[i];
						if (!String.IsNullOrEmpty(timel))
						{
							try
							{
								IList<StoredValue> result = currentDataFile.Index.GetMinTimestampValues(timel);

								// The indexer throws if a timeline is missing from
								// partDataResults. The caller must therefore pre-create one result
								// list per non-empty id. Such an error is only traced, per
								// timeline.
								FileDataStorage.MergeParticularData(partDataResults[timel], new TimeLine("tmp", result), gdp);
							}
							catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.MergeParticularDataPerFile for '{0}': {1}", gdp.DataSpec, ex); }
						}
					}
					break;
				case ParticularDataSpecification.Last:
					// Find the last data directly via index
					for (int i = 0; i < timeLineIds.Length; ++i)
					{
						string timel = timeLineIds[i];
						if (!String.IsNullOrEmpty(timel))
						{
							try
							{
								IList<StoredValue> result = currentDataFile.Index.GetMaxGoodThroughValues(timel);

								FileDataStorage.MergeParticularData(partDataResults[timel], new TimeLine("tmp", result), gdp);
							}
							catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.MergeParticularDataPerFile for '{0}': {1}", gdp.DataSpec, ex); }
						}
					}
					break;
				case ParticularDataSpecification.Latest:
					// Find the latest data directly via index
					for (int i = 0; i < timeLineIds.Length; ++i)
					{
						string timel = timeLineIds[i];
						if (!String.IsNullOrEmpty(timel))
						{
							try
							{
								IList<StoredValue> current = partDataResults[timel];
								// we don't need to search this file if already some good data was found before trancoding...
								if (current.Count > 0 && current[0].GoodThrough > currentDataFile.Index.MaxGoodThrough) continue;

								IList<StoredValue> result = currentDataFile.Index.GetMaxGoodThroughAsValue(timel);

								FileDataStorage.MergeParticularData(current, new TimeLine("tmp", result), gdp);
							}
							catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.MergeParticularDataPerFile for '{0}': {1}", gdp.DataSpec, ex); }
						}
					}
					break;
				case ParticularDataSpecification.ValueIfAvailable:
				case ParticularDataSpecification.ValueOrNext:
					{
						// ReferenceTime must have a value for these specifications, otherwise
						// .Value throws before any timeline is processed.
						DateTime refTime = gdp.ReferenceTime.Value;

						for (int i = 0; i < timeLineIds.Length; ++i)
						{
							string timel = timeLineIds[i];
							if (!String.IsNullOrEmpty(timel))
							{
								try
								{
									// Being here means, there is something in the result => this is the maximal timestamp where the result is probably located.
									DateTime currentResultTs = (partDataResults[timel].Count > 0) ? partDataResults[timel][0].Timestamp : DateTime.MinValue;

									// The result found so far bounds the search. Files ending
									// before the current candidate's timestamp, or starting after
									// the reference time, cannot improve it.
									if (currentDataFile.Index.MaxGoodThrough < currentResultTs || refTime < currentDataFile.Index.MinTimestamp) continue;

									// Find data in file which matches the request and store it to temporary timeline
									IDataRegion region = currentDataFile.Index.GetRegions(timel, currentResultTs, refTime).OrderByDescending<IDataRegion, DateTime>(q => q.MaxGt).FirstOrDefault();
									if (region != null && region.ValueChunks.Length > 0)
									{
										int chunkIndex = region.ValueChunks.Length - 1;
										IDataChunk chunk = region.ValueChunks[chunkIndex];

										// Chunks are searched from the newest backwards for the
										// one whose range, open at the start and closed at the
										// end, holds the reference time. The search stops early
										// once chunks end before it. If none holds it, the last
										// chunk is used.
										for (int k = chunkIndex; k >= 0; --k)
										{
											IDataChunk c = region.ValueChunks[k];
											if (c.MinTs < refTime && refTime <= c.MaxGt)    // covernig the time stamp
											{
												chunk = c;
												break;
											}
											else if (c.MaxGt < refTime)
											{
												break;
											}
										}

										TimeLine result = new TimeLine(timel);
										PermanentFile.FillData(result, currentDataFile, chunk.MinTs, chunk.MaxGt, true);

										FileDataStorage.MergeParticularData(partDataResults[timel], result, gdp);
									}
								}
								catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.MergeParticularDataPerFile for '{0}': {1}", gdp.DataSpec, ex); }
							}
						}
					}
					break;
				case ParticularDataSpecification.ValueIfAvailableLessThan:
				case ParticularDataSpecification.ValueOrPreceding:
					{
						DateTime refTime = gdp.ReferenceTime.Value;

						for (int i = 0; i < timeLineIds.Length; ++i)
						{
							string timel = timeLineIds[i];
							if (!String.IsNullOrEmpty(timel))
							{
								try
								{
									// Being here means, there is something in the result => this is the maximal timestamp where the result is probably located.
									DateTime currentResultTs = (partDataResults[timel].Count > 0) ? partDataResults[timel][0].GoodThrough : DateTime.MaxValue;

									// This mirrors the branch above. Files ending before the
									// reference time, or starting after the current candidate's
									// good-through, are skipped.
									if (currentDataFile.Index.MaxGoodThrough < refTime || currentResultTs < currentDataFile.Index.MinTimestamp) continue;

									// Find data in file which matches the request and store it to temporary timeline
									IDataRegion region = currentDataFile.Index.GetRegions(timel, refTime, currentResultTs).OrderBy<IDataRegion, DateTime>(q => q.MinTs).FirstOrDefault();
									if (region != null && region.ValueChunks.Length > 0)
									{
										int chunkIndex = 0;
										IDataChunk chunk = region.ValueChunks[chunkIndex];

										// Chunks are searched from the oldest forwards for the one
										// whose range, closed at the start and open at the end,
										// holds the reference time. The search stops once chunks
										// start after it. If none holds it, the first chunk is
										// used.
										for (int k = chunkIndex; k < region.ValueChunks.Length; ++k)
										{
											IDataChunk c = region.ValueChunks[k];
											if (c.MinTs <= refTime && refTime < c.MaxGt)   // covernig the time stamp
											{
												chunk = c;
												break;
											}
											else if (refTime < c.MinTs)
											{
												break;
											}
										}

										TimeLine result = new TimeLine(timel);
										PermanentFile.FillData(result, currentDataFile, chunk.MinTs, chunk.MaxGt, true);

										FileDataStorage.MergeParticularData(partDataResults[timel], result, gdp);
									}
								}
								catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.MergeParticularDataPerFile for '{0}': {1}", gdp.DataSpec, ex); }
							}
						}
					}
					break;
				default:
					throw new NotImplementedException(gdp.DataSpec.ToString());
			}
		}

		/// <summary>
		/// Iterates through all files from this PFS (locks the collection).
		/// Picks only files which tests answer YES to these questions:
		///		Is the file in ready-to-be-used state?
		///		Can the file contain searched values?
		/// Fetches data from such files (fetching function locks the PF so it cannot be modified meanwhile).
		/// Finally carries the merge of found data with the computing results gathered before.
		/// </summary>
		internal void MergeParticularData(string timeLineId, IList<StoredValue> result, GetParticularDataParameters gdp)
		{
			lock (m_Files_ReqLock)
			{
				MergeParticularDataPerVariable_ReqFilesLock(timeLineId, result, gdp);
			}
		}

		private void MergeParticularDataPerVariable_ReqFilesLock(String timeLineId, IList<StoredValue> result, GetParticularDataParameters gdp)
		{
			switch (gdp.DataSpec)
			{
				case ParticularDataSpecification.First:
					// Find the first data directly via index
					for (int i = 0; i < m_Files_ReqLock.Count; ++i)
					{
						try
						{
							if (m_Files_ReqLock[i].State != PermanentFileState.ContainsDataAndIsReadyToBeUsed) continue;

							IList<StoredValue> find = m_Files_ReqLock[i].Index.GetMinTimestampValues(timeLineId);

							FileDataStorage.MergeParticularData(result, new TimeLine("tmp", find), gdp);
						}
						catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.MergeParticularData#1(): {0}", ex); }
					}
					break;
				case ParticularDataSpecification.Last:
					// Find the last data directly via index
					for (int i = 0; i < m_Files_ReqLock.Count; ++i)
					{
						try
						{
							if (m_Files_ReqLock[i].State != PermanentFileState.ContainsDataAndIsReadyToBeUsed) continue;

							IList<StoredValue> find = m_Files_ReqLock[i].Index.GetMaxGoodThroughValues(timeLineId);

							// ... and store it to temporary timeline
							FileDataStorage.MergeParticularData(result, new TimeLine("tmp", find), gdp);
						}
						catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.MergeParticularData#2(): {0}", ex); }
					}
					break;
				case ParticularDataSpecification.Latest:
					// Find the latest data directly via index
					for (int i = 0; i < m_Files_ReqLock.Count; ++i)
					{
						try
						{
							if (m_Files_ReqLock[i].State != PermanentFileState.ContainsDataAndIsReadyToBeUsed) continue;

							IList<StoredValue> find = m_Files_ReqLock[i].Index.GetMaxGoodThroughAsValue(timeLineId);

							// ... and store it to temporary timeline
							FileDataStorage.MergeParticularData(result, new TimeLine("tmp", find), gdp);
						}
						catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.MergeParticularData#3(): {0}", ex); }
					}
					break;
				case ParticularDataSpecification.ValueIfAvailable:
				case ParticularDataSpecification.ValueOrNext:
					{
						DateTime from = DateTime.MinValue;
						DateTime to = gdp.ReferenceTime.Value;
						// An existing result narrows the window. For example, if
						// result[0].Timestamp is 10:00 and the reference is 12:00, only files
						// overlapping 10:00..12:00 are considered.
						if (result.Count > 0) { from = result[0].Timestamp; }

						List<PermFileReadAccelerator> found = new List<PermFileReadAccelerator>(10);
						for (int i = 0; i < m_Files_ReqLock.Count; ++i)
						{
							try
							{
								if (m_Files_ReqLock[i].State != PermanentFileState.ContainsDataAndIsReadyToBeUsed) continue;

								if (m_Files_ReqLock[i].Index.MaxGoodThrough < from || to < m_Files_ReqLock[i].Index.MinTimestamp) continue;

								// Find data in file which matches the request and store it to temporary timeline
								IDataRegion region = m_Files_ReqLock[i].Index.GetRegions(timeLineId, from, to).OrderByDescending<IDataRegion, DateTime>(q => q.MaxGt).FirstOrDefault();
								if (region != null)
								{
									int chunkIndex = region.ValueChunks.Length - 1;

									if (chunkIndex >= 0)
									{
										bool foundSuitable = false;
										// Every chunk covering the reference time is collected
										// across all files, not only the first hit. The one with
										// the greatest end is merged later, and only that one is
										// read from disk.
										for (int k = chunkIndex; k >= 0; --k)
										{
											IDataChunk c = region.ValueChunks[k];
											if (c.MinTs < to && to <= c.MaxGt)    // covernig the time stamp
											{
												foundSuitable = true;

												PermFileReadAccelerator a = new PermFileReadAccelerator(m_Files_ReqLock[i], c);
												found.Add(a);
											}
										}

										if (!foundSuitable)
										{
											found.Add(new PermFileReadAccelerator(m_Files_ReqLock[i], region.ValueChunks[chunkIndex]));
										}
									}
								}
							}
							catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.MergeParticularData#4(): {0}", ex); }
						}

						// PermFileReadAccelerator is a struct, so when nothing was found
						// FirstOrDefault gives a default value whose PermFileItem is null. The
						// null check therefore means "no candidate".
						PermFileReadAccelerator toMerge = found.OrderByDescending<PermFileReadAccelerator, DateTime>(q => q.SuitableChunk.MaxGt).FirstOrDefault();
						if (toMerge.PermFileItem != null)
						{
							TimeLine result2 = new TimeLine(timeLineId);
							PermanentFile.FillData(result2, toMerge.PermFileItem, toMerge.SuitableChunk.MinTs, toMerge.SuitableChunk.MaxGt, true);

							FileDataStorage.MergeParticularData(result, result2, gdp);
						}
					}
					break;
				case ParticularDataSpecification.ValueIfAvailableLessThan:
				case ParticularDataSpecification.ValueOrPreceding:
					{
						DateTime from = gdp.ReferenceTime.Value;
						DateTime to = DateTime.MaxValue;
						// An existing result caps the window at its good-through time, so only
						// files that could hold an earlier preceding value are considered.
						if (result.Count > 0) { to = result[0].GoodThrough; }

						List<PermFileReadAccelerator> found = new List<PermFileReadAccelerator>(10);
						for (int i = 0; i < m_Files_ReqLock.Count; ++i)
						{
							try
							{
								if (m_Files_ReqLock[i].State != PermanentFileState.ContainsDataAndIsReadyToBeUsed) continue;

								if (m_Files_ReqLock[i].Index.MaxGoodThrough < from || to < m_Files_ReqLock[i].Index.MinTimestamp) continue;

								// Find data in file which matches the request and store it to temporary timeline
								IDataRegion region = m_Files_ReqLock[i].Index.GetRegions(timeLineId, from, to).OrderBy<IDataRegion, DateTime>(q => q.MinTs).FirstOrDefault();
								if (region != null)
								{
									int chunkIndex = 0;

									if (chunkIndex < region.ValueChunks.Length)
									{
										bool foundSuitable = false;
										for (int k = chunkIndex; k < region.ValueChunks.Length; ++k)
										{
											IDataChunk c = region.ValueChunks[k];
											if (c.MinTs <= from && from < c.MaxGt)   // covernig the time stamp
											{
												foundSuitable = true;

												PermFileReadAccelerator a = new PermFileReadAccelerator(m_Files_ReqLock[i], c);
												found.Add(a);
											}
										}

										if (!foundSuitable)
										{
											found.Add(new PermFileReadAccelerator(m_Files_ReqLock[i], region.ValueChunks[chunkIndex]));
										}
									}
								}
							}
							catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error during PFS.MergeParticularData#5(): {0}", ex); }
						}

						PermFileReadAccelerator toMerge = found.OrderByDescending<PermFileReadAccelerator, DateTime>(q => q.SuitableChunk.MaxGt).FirstOrDefault();
						if (toMerge.PermFileItem != null)
						{
							TimeLine result2 = new TimeLine(timeLineId);
							PermanentFile.FillData(result2, toMerge.PermFileItem, toMerge.SuitableChunk.MinTs, toMerge.SuitableChunk.MaxGt, true);

							FileDataStorage.MergeParticularData(result, result2, gdp);
						}
					}
					break;
				default:
					throw new NotImplementedException(gdp.DataSpec.ToString());
			}
		}

		/// <summary>
		/// This is one candidate for a "particular data" search: a ready file and the chunk chosen
		/// in it. It is a value type, and the default instance, with null fields, means that
		/// nothing was found.
		/// </summary>
		private struct PermFileReadAccelerator
		{
			public IDataChunk SuitableChunk;
			public PermanentFileItem PermFileItem;

			public PermFileReadAccelerator(PermanentFileItem permFileItem, IDataChunk suitableChunk)
			{
				this.SuitableChunk = suitableChunk;
				this.PermFileItem = permFileItem;
			}
		}
		#endregion

		#region Merging
		internal void GetPermanentFilesToMerge(out SourceMergeDescription sourceDesc, out DestinationMergeDescription destDesc, long pfContentLengthLimit)
		{
			// Merging two small neighbouring files is preferred. Transcoding a file with pending
			// modifications is tried only when no such pair fits the limit.
			GetPermanentFilesToMerge_MergeTwoShortest(pfContentLengthLimit, out sourceDesc, out destDesc);

			if (sourceDesc == null && destDesc == null)
			{
				GetDirtyPermanentFilesToTranscode(out sourceDesc, out destDesc);
			}
		}

		internal void ForceMerge(out SourceMergeDescription sourceDesc, out DestinationMergeDescription destDesc, String[] permFileNames)
		{
			sourceDesc = null; destDesc = null;
			List<PermanentFileItem> permFiles = new List<PermanentFileItem>(permFileNames.Length);

			lock (m_Files_ReqLock)
			{
				// Test, if any PF isn't being constructed now
				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					if (m_Files_ReqLock[i].State == PermanentFileState.UnderConstruction)
					{
						return;
					}
				}

				// From existing files pick files having name in variableNames and add it to temporary disposable list. Calculate destination
				int destIndex = -1;
				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					if (
						m_Files_ReqLock[i].State == PermanentFileState.ContainsDataAndIsReadyToBeUsed &&
						permFileNames.Contains(m_Files_ReqLock[i].PermanentFile.BaseFileName)
						)
					{
						// The destination is placed right after the first selected file. Its
						// position in the list is preserved across saves.
						if (destIndex < 0) { destIndex = i; }

						permFiles.Add(m_Files_ReqLock[i]);
					}
				}

				if (permFiles.Count > 0)
				{
					// Get new empty file and mark it to being constructed
					PermanentFileItem destFile = GetEmptyOrCreateNewPermanentFileAndMarkItAsUnderConstruction_ReqFileLock();
					m_Files_ReqLock.Remove(destFile);
					m_Files_ReqLock.Insert(destIndex + 1, destFile);

					sourceDesc = new SourceMergeDescription(permFiles);
					destDesc = new DestinationMergeDescription(new VariablePermanentFileAssignment[] { new VariablePermanentFileAssignment(destFile) });

					// Save PFS and permFiles items - remove empty pfi, move the destination to where the smaller of PFs has been
					Save_ReqFilesLock();
				}
			}
		}

		private void GetPermanentFilesToMerge_MergeTwoShortest(long pfContentLengthLimit, out SourceMergeDescription sourceDesc, out DestinationMergeDescription destDesc)
		{
			sourceDesc = null; destDesc = null;
			int index1 = -1;
			int index2 = -1;
			long minSize = long.MaxValue;
			int sourceFile1 = -1;
			int sourceFile2 = -1;

			lock (m_Files_ReqLock)
			{
				// Test, if any PF isn't being constructed now
				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					if (m_Files_ReqLock[i].State == PermanentFileState.UnderConstruction)
					{
						return;
					}
				}

				// Test, if there are at least two PFs in READY state
				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					if (m_Files_ReqLock[i].State == PermanentFileState.ContainsDataAndIsReadyToBeUsed)
					{
						// index1 and index2 track the last two ready files, so only neighbours in
						// list order are paired and states in between are skipped. Among the pairs
						// below the limit, the smallest combined size wins. For example, sizes of
						// 300 and 200 against a limit of 1000 give a candidate of 500.
						index1 = index2;
						index2 = i;
					}

					if (index1 != -1 && index2 != -1)
					{
						// There are at least two ready PF
						long? s1 = m_Files_ReqLock[index1].Index.GetUsedDiskSpace();
						long? s2 = m_Files_ReqLock[index2].Index.GetUsedDiskSpace();

						if ((s1 != null && s2 != null)
							&& ((s1.Value + s2.Value) < pfContentLengthLimit)
							&& ((s1.Value + s2.Value) < minSize))
						{
							// This also has to be below pfContentLengthLimit, so the sum can only
							// approach the long range if the limit itself does.
							minSize = s1.Value + s2.Value; // may overflow near int64.MaxValue, but I'll expect not
							sourceFile1 = index1;
							sourceFile2 = index2;
						}
					}
				}

				// Now we know the indexes of the files smallest files suitable for merge
				#region Merge algorithm
				// If such smallest files exist:
				if (sourceFile1 >= 0 && sourceFile2 >= 0)
				{
					RalrovoDbTraceSource.Engine.TraceInformation(String.Empty); // Empty line
					RalrovoDbTraceSource.Engine.TraceInformation("MERGE Decision: size {0} < {1} limit", minSize.ToString("n0"), pfContentLengthLimit.ToString("n0"));
					RalrovoDbTraceSource.Engine.TraceInformation("File 1: '{0}' size {1}", m_Files_ReqLock[sourceFile1].PermanentFile.BaseFileName, m_Files_ReqLock[sourceFile1].Index.GetUsedDiskSpace().Value.ToString("n0"));
					RalrovoDbTraceSource.Engine.TraceInformation("File 2: '{0}' size {1}", m_Files_ReqLock[sourceFile2].PermanentFile.BaseFileName, m_Files_ReqLock[sourceFile2].Index.GetUsedDiskSpace().Value.ToString("n0"));
					RalrovoDbTraceSource.Engine.TraceInformation(String.Empty); // Empty line

					// 1. Get new empty file and mark it to being constructed
					PermanentFileItem destFile = GetEmptyOrCreateNewPermanentFileAndMarkItAsUnderConstruction_ReqFileLock();

					// 2. Move target file to where the second PF has been
					m_Files_ReqLock.Remove(destFile);
					// If the destination is newly created it sits at the end of the list, after
					// both sources, so removing it does not shift sourceFile1 or sourceFile2. The
					// sources are then read back by these indexes.
					m_Files_ReqLock.Insert(sourceFile2 + 1, destFile);

					// 3. Return destination and source descriptions
					sourceDesc = new SourceMergeDescription(new PermanentFileItem[] { m_Files_ReqLock[sourceFile1], m_Files_ReqLock[sourceFile2] });
					destDesc = new DestinationMergeDescription(new VariablePermanentFileAssignment[] { new VariablePermanentFileAssignment(destFile) });

					// 4. Save PFS and permFiles items - remove empty pfi, move the destination to where the smaller of PFs has been
					Save_ReqFilesLock();
				}
				#endregion
			}
		}

		private void GetDirtyPermanentFilesToTranscode(out SourceMergeDescription sourceDesc, out DestinationMergeDescription destDesc)
		{
			// A file counts as dirty only if its modifications are older than DirtyProlongation.
			// With the default of 300 seconds, a file last changed at 12:00 becomes eligible at
			// 12:05.
			DateTime notEarlierThan = DateTime.UtcNow - DirtyProlongation;
			sourceDesc = null; destDesc = null;

			lock (m_Files_ReqLock)
			{
				// Test, if any PF isn't being constructed now
				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					if (m_Files_ReqLock[i].State == PermanentFileState.UnderConstruction)
					{
						return;
					}
				}

				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					if (m_Files_ReqLock[i].State == PermanentFileState.ContainsDataAndIsReadyToBeUsed
						&& m_Files_ReqLock[i].ModificationTracker.NeedsTranscode(notEarlierThan))
					{
						// Get new empty file and mark it to being constructed
						PermanentFileItem destFile = GetEmptyOrCreateNewPermanentFileAndMarkItAsUnderConstruction_ReqFileLock();

						// The destination may be a reused empty entry that lies before the source.
						// Removing it shifts the source down by one, so i is adjusted so that the
						// destination still lands directly after the source and m_Files_ReqLock[i]
						// is still the source.
						int currentIndex = m_Files_ReqLock.IndexOf(destFile);

						// Move target file to where the second PF has been. (Not necessary on already transcoded items.)
						if (currentIndex < i)
						{
							m_Files_ReqLock.RemoveAt(currentIndex); --i;
						}
						else
						{
							m_Files_ReqLock.RemoveAt(currentIndex);
						}
						m_Files_ReqLock.Insert(i + 1, destFile);

						// Return destination and source descriptions
						sourceDesc = new SourceMergeDescription(new PermanentFileItem[] { m_Files_ReqLock[i] });
						// Unlike the merge paths, this path does not save the catalogue.
						destDesc = new DestinationMergeDescription(new VariablePermanentFileAssignment[] { new VariablePermanentFileAssignment(destFile) });

						break;
					}
				}
			}
		}

		/// <summary>
		/// This variant merges the first adjacent pair of ready files that fits, without looking
		/// for the smallest pair.
		/// </summary>
		private void GetPermanentFilesToMerge_AddToTheOldestUntilFull(long pfContentLengthLimit, out SourceMergeDescription sourceDesc, out DestinationMergeDescription destDesc)
		{
			sourceDesc = null; destDesc = null;
			int index1 = -1;
			int index2 = -1;

			lock (m_Files_ReqLock)
			{
				// Test, if any PF isn't being constructed now
				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					if (m_Files_ReqLock[i].State == PermanentFileState.UnderConstruction)
					{
						return;
					}
				}

				// Test, if there are at least two PFs in READY state
				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					if (m_Files_ReqLock[i].State == PermanentFileState.ContainsDataAndIsReadyToBeUsed)
					{
						index1 = index2;
						index2 = i;
					}

					if (index1 != -1 && index2 != -1)
					{
						// There are at least two ready PF
						long? s1 = m_Files_ReqLock[index1].Index.GetUsedDiskSpace();
						long? s2 = m_Files_ReqLock[index2].Index.GetUsedDiskSpace();

						if (s1 != null && s2 != null)
						{
							// Two successive PF have been adressed
							if (s1 + s2 < pfContentLengthLimit)
							{
								// Their sum is less than the limit
								RalrovoDbTraceSource.Engine.TraceInformation(String.Empty); // Empty line
								RalrovoDbTraceSource.Engine.TraceInformation("MERGE Decision: size {0} < {1} limit", (s1.Value + s2.Value).ToString("n0"), pfContentLengthLimit.ToString("n0"));
								RalrovoDbTraceSource.Engine.TraceInformation("File 1: '{0}' size {1}", m_Files_ReqLock[index1].PermanentFile.BaseFileName, m_Files_ReqLock[index1].Index.GetUsedDiskSpace().Value.ToString("n0"));
								RalrovoDbTraceSource.Engine.TraceInformation("File 2: '{0}' size {1}", m_Files_ReqLock[index2].PermanentFile.BaseFileName, m_Files_ReqLock[index2].Index.GetUsedDiskSpace().Value.ToString("n0"));
								RalrovoDbTraceSource.Engine.TraceInformation(String.Empty); // Empty line

								// 1. Get new empty file and mark it to being constructed
								PermanentFileItem destFile = GetEmptyOrCreateNewPermanentFileAndMarkItAsUnderConstruction_ReqFileLock();

								// 2. Move target file to where the second PF has been
								m_Files_ReqLock.Remove(destFile);
								m_Files_ReqLock.Insert(index2 + 1, destFile);

								// 3. Return destination and source descriptions
								sourceDesc = new SourceMergeDescription(new PermanentFileItem[] { m_Files_ReqLock[index1], m_Files_ReqLock[index2] });
								destDesc = new DestinationMergeDescription(new VariablePermanentFileAssignment[] { new VariablePermanentFileAssignment(destFile) });

								// 4. Save PFS and permFiles items - remove empty pfi, move the destination to where the smaller of PFs has been
								Save_ReqFilesLock();
								break;
							}
						}
					}
				}
			}
		}

		internal void CommitMerging(DestinationMergeDescription destination, SourceMergeDescription source)
		{
			lock (m_Files_ReqLock)
			{
				// 1. Update the states of destinations
				foreach (VariablePermanentFileAssignment destAsign in destination.DestinationAssignments)
				{
					// A destination that ended up empty is closed, removed from the set and
					// deleted from disk at once, since no reader could have used it.
					destAsign.PermanentFileItem.State = destAsign.MergeStatus;
					if (destAsign.MergeStatus == PermanentFileState.Empty)
					{
						// Remove the (meaningless) records
						destAsign.PermanentFileItem.CloseIndex();
						m_Files_ReqLock.Remove(destAsign.PermanentFileItem);

						// Remove the files from disk
						destAsign.PermanentFileItem.PermanentFile.Delete(throwException: false);    // Delete also zero file immediately

						RalrovoDbTraceSource.Engine.TraceInformation(String.Empty); // Empty line
						RalrovoDbTraceSource.Engine.TraceInformation("Empty merged file removed: {0}", destAsign.PermanentFileItem.PermanentFile.BaseFileName);
					}
				}

				// 2. Remove sources from the collection, but don't delete them yet (other threads may use them at the moment)
				foreach (SourceMergeItem sourcePfi in source.SourcePermanentFiles)
				{
					// The sources leave the list before the save, but their files are only marked
					// for deletion, because readers that took an entry earlier may still be
					// reading them.
					sourcePfi.PermanentFileItem.CloseIndex();
					m_Files_ReqLock.Remove(sourcePfi.PermanentFileItem);
				}

				// 3. Save modified PFS state to disk
				Save_ReqFilesLock();

				// 4. Delete the previously loaded source files
				List<ModificationRecord> newModifications = new List<ModificationRecord>();

				foreach (SourceMergeItem sourcePfi in source.SourcePermanentFiles)
				{
					try
					{
						// Modifications added to a source after the merge started, past
						// InitialModificationCount, are collected before that source's tracker is
						// deleted. They are then added to every destination, so deletions made
						// during the merge are not lost. Each step is wrapped on its own, so one
						// failure does not stop the cleanup of the other sources.
						sourcePfi.PermanentFileItem.ModificationTracker.AddNewModifications(newModifications, sourcePfi.InitialModificationCount, true);
					}
					catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Getting new modifications for permanent file {0} failed: {1}", sourcePfi.PermanentFileItem.PermanentFile.BaseFileName, ex.ToString()); }

					try
					{
						sourcePfi.PermanentFileItem.ModificationTracker.Delete();
					}
					catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Clearing of permanent file modifications {0} failed: {1}", sourcePfi.PermanentFileItem.PermanentFile.BaseFileName, ex.ToString()); }

					try
					{
						sourcePfi.PermanentFileItem.PermanentFile.Delete(throwException: true);    // The file remains on disk until manually deleted.
					}
					catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Clearing of permanent file {0} failed: {1}", sourcePfi.PermanentFileItem.PermanentFile.BaseFileName, ex.ToString()); }
				}

				// 5. Add new modifications to destination files
				if (newModifications.Count > 0)
				{
					foreach (VariablePermanentFileAssignment destAsign in destination.DestinationAssignments)
					{
						try
						{
							destAsign.PermanentFileItem.ModificationTracker.AddRange(newModifications);
						}
						catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Adding new modifications for {0} failed: {1}", destAsign.PermanentFileItem.PermanentFile.BaseFileName, ex.ToString()); }
					}
				}
			}
		}

		internal void RollbackMerging(DestinationMergeDescription destination, SourceMergeDescription source)
		{
			lock (m_Files_ReqLock)
			{
				// 1. Remove destinations from the collection and delete them (they may be partially created or broken)
				foreach (VariablePermanentFileAssignment destAsign in destination.DestinationAssignments)
				{
					// The destinations are dropped and marked for deletion. The sources were never
					// removed, so after the save they stay ready and unchanged.
					m_Files_ReqLock.Remove(destAsign.PermanentFileItem);

					try
					{
						destAsign.PermanentFileItem.PermanentFile.Delete(throwException: true);    // The file remains on disk until manually deleted.
					}
					catch (Exception ex) { RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Clearing of permanent file {0} failed: {1}", destAsign.PermanentFileItem.PermanentFile.BaseFileName, ex.ToString()); }
				}

				// 2. Save modified PFS state to disk
				Save_ReqFilesLock();
			}
		}
		#endregion

		#region Test utilities
		/// <summary>
		/// This is a snapshot of the names in list order, copied under the lock.
		/// </summary>
		internal String[] GetPermanentFileNames()
		{
			lock (m_Files_ReqLock)
			{
				String[] result = new String[m_Files_ReqLock.Count];

				for (int i = 0; i < m_Files_ReqLock.Count; ++i)
				{
					result[i] = m_Files_ReqLock[i].PermanentFile.BaseFileName;
				}

				return result;
			}
		}
		#endregion
	}
}
