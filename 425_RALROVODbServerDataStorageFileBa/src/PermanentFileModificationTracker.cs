/*
 * Keeps an append-only log of modification records in a preallocated file set, with an in-memory
 * list of the same records. Each record holds a kind, a timestamp, time line ids and a From/To
 * range. The constructor opens the file and loads the existing records into the list, leaving the
 * file position just after the last good record so that later writes continue there.
 * AddModification writes a header on an empty file, serializes one record and then adds it to the
 * list, and AddRange repeats this for each record. ModifyTimeLine later replays the listed records
 * against one time line, deleting ranges for records whose ids match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Db.Server.DataStorage;
using RALROVO.Db.Server.DataStorage.FileBackend;
using RALROVO.Db.Server.Infrastructure.FileBackend;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
	public class PermanentFileModificationTracker
	{
		private List<ModificationRecord> m_Modifications;
		private PreallocatedFileSet       m_LogFile;

		/// <summary>
		/// Every record starts with this marker, and loading stops at the first four bytes that
		/// differ from it.
		/// </summary>
		private int MagicModificationStart = 1297040466;

		public PermanentFileModificationTracker(string basePath, string baseFileName, long segmentSize, long segmentGrowth)
		{
			// Create the file or open it for loading modifications if already present
			m_Modifications = new List<ModificationRecord>();
			m_LogFile       = new PreallocatedFileSet(basePath, baseFileName, true, segmentSize, segmentGrowth);

			LoadModifications();
		}

		private void LoadModifications()
		{
			if(m_LogFile.ExistsOnDisk)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Loading mods: {0}", m_LogFile.BaseFileName);

				m_LogFile.Position = 0;

				byte version;
				string fileType;
				HeaderFields headerFields;
				PersistenceHelpers.ReadHeader(m_LogFile, out version, out fileType, out headerFields);
				bool isValid = version >= 0;
				isValid |= fileType == "mods";
				if(isValid)
				{
					int magicId;
					bool corrupted = false;
					// Position after the last fully read record; it starts right after the header,
					// so a log with no records appends there.
					long endOfRecords = m_LogFile.Position;
					ModificationRecord modification = new ModificationRecord();
					while ((magicId = PersistenceHelpers.ReadInt32FromStream(m_LogFile)) == MagicModificationStart)
					{
						byte reserved = (byte)m_LogFile.ReadByte();
						// A nonzero reserved byte stops reading and marks the log as corrupted;
						// records read before it stay in the list, and the file position is not
						// moved back to endOfRecords.
						if (reserved != 0)
						{ // Read goofyness
							corrupted = true;
							break;
						}

						modification.Kind = (ModificationKind)m_LogFile.ReadByte();
						modification.TimeStamp = new DateTime(PersistenceHelpers.ReadInt64FromStream(m_LogFile), DateTimeKind.Utc);

						// After the kind byte the layout is TimeStamp ticks, the id count, that
						// many strings, then From and To ticks, in the same order that
						// AddModification writes them.
						uint tlidCount = (uint)PersistenceHelpers.ReadInt32FromStream(m_LogFile);
						modification.TimeLineIds = new string[tlidCount];
						for(int i=0;i<tlidCount;++i)
						{
							modification.TimeLineIds[i] = PersistenceHelpers.ReadStringFromStream(m_LogFile);
						}

						modification.From = new DateTime(PersistenceHelpers.ReadInt64FromStream(m_LogFile), DateTimeKind.Utc);
						modification.To = new DateTime(PersistenceHelpers.ReadInt64FromStream(m_LogFile), DateTimeKind.Utc);
						m_Modifications.Add(modification);
						endOfRecords = m_LogFile.Position;
					}

					// When reaching the end then magicId is 0
					isValid = !corrupted && magicId == 0;
					if (!corrupted)
					{
						// New records are appended in place of the end marker.
						m_LogFile.Position = endOfRecords;
					}
				}

				if(!isValid)
				{
					// This only traces a warning; the records already loaded are still used.
					RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Modification file {0} seems to be corrupted", m_LogFile.BaseFileName);
				}
			}
		}

		internal IEnumerable<ModificationRecord> Modifications
		{
			get
			{
				return m_Modifications;
			}
		}

		public int Count
		{
			get
			{
				return m_Modifications.Count;
			}
		}

		public void AddModification(ModificationRecord record)
		{
			try
			{
				// A position of zero means no header was read or written yet, so the header goes
				// in before the first record.
				if (m_LogFile.Position == 0) {  // New file create header
					PersistenceHelpers.WriteHeader(m_LogFile, 0, "mods", new HeaderFields(new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.ConstraintHash, Guid.NewGuid()), new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.DatabaseTimestamp, DateTime.UtcNow)));
				}

				// Compute size of the modification.
				int sizeTlIds = 0;

				// A record without an id list is dropped: no record bytes are written and the list
				// is not changed, though the header may already have been written.
				if (record.TimeLineIds == null)
				{
					return;
				}

				for (int i = 0; i < record.TimeLineIds.Length; ++i)
				{
					if(record.TimeLineIds[i] != null)
					{
						sizeTlIds += record.TimeLineIds[i].Length;
					}
				}

				int index = 0;
				// The buffer size is a fixed 52 bytes plus an int for each id plus the total
				// character count of the ids; only the first index bytes are written.
				byte[] buffer = new byte[52 + sizeof(int) * record.TimeLineIds.Length + sizeTlIds];

				PersistenceHelpers.WriteInt32ToBuffer(buffer, index, (int)MagicModificationStart);
				index += sizeof(int);

				buffer[index++] = 0; // Reserved

				buffer[index++] = (byte)record.Kind;

				PersistenceHelpers.WriteInt64ToBuffer(buffer, index, record.TimeStamp.Ticks);
				index += sizeof(long);

				PersistenceHelpers.WriteInt32ToBuffer(buffer, index, (int)record.TimeLineIds.Length);
				index += sizeof(int);
				for (int i = 0; i < record.TimeLineIds.Length; ++i)
				{
					// WriteStringToBuffer returns the position after the string through index, so
					// no separate increment follows.
					PersistenceHelpers.WriteStringToBuffer(buffer, index, record.TimeLineIds[i], out index);
				}

				PersistenceHelpers.WriteInt64ToBuffer(buffer, index, record.From.Ticks);
				index += sizeof(long);

				PersistenceHelpers.WriteInt64ToBuffer(buffer, index, record.To.Ticks);
				index += sizeof(long);

				m_LogFile.Write(buffer, 0, index);
			}
			finally
			{
				// The file set is closed after every call, including early returns and exceptions;
				// the record reaches the in-memory list only if no exception escaped.
				m_LogFile.Close();
			}

			// And add it to the list.
			m_Modifications.Add(record);
		}

		internal void AddRange(IEnumerable<ModificationRecord> modifications)
		{
			foreach (var mod in modifications)
			{
				this.AddModification(mod);
			}
		}

		public bool NeedsTranscode(DateTime limitTime)
		{
			int count = m_Modifications.Count;
			// Compares only the last appended record. For example, last at 10:00 with a limit of
			// 10:05 gives true, and an empty list gives false.
			return count > 0 && m_Modifications[count - 1].TimeStamp < limitTime;
		}

		internal void Delete()
		{
			m_Modifications.Clear();
			// Empties the in-memory list as well as removing the file set.
			m_LogFile.Delete();
		}

		internal void AddNewModifications(List<ModificationRecord> newModifications, int initialCount, bool changeTimestamp)
		{
			if (newModifications != null)
			{
				DateTime updateTime = DateTime.UtcNow;
				// Copies only records appended since a caller sampled Count; with Count 7 and
				// initialCount 5, records 5 and 6 are copied.
				for (int i = initialCount; i < m_Modifications.Count; ++i) // Copy these
				{
					var t = m_Modifications[i];
					if (changeTimestamp)
					{
						// Every copied record gets the same UtcNow value, which is taken once
						// before the loop.
						t.TimeStamp = updateTime;
					}

					newModifications.Add(t);
				}
			}
		}

		internal void ModifyTimeLine(TimeLine timeLineToModify, int maxModificationIndex = int.MaxValue)
		{
			if (timeLineToModify == null)
			{
				return;
			}

			// A lock is required on this time line
			int numModifications = Math.Min(m_Modifications.Count, maxModificationIndex);

			// Apply all requested modifications
			for (int modIndex = 0; modIndex < numModifications; ++modIndex) // Only until old barrier!
			{
				// Records are applied in log order, up to maxModificationIndex of them; with 5
				// records and a limit of 3, only indexes 0 to 2 run.
				var modification = m_Modifications[modIndex];

				// Check if this modification applies to this time line
				for (int tdIndex = 0; tdIndex < modification.TimeLineIds.Length; ++tdIndex)
				{
					// Ids are compared with string equality, so an id listed twice in one record
					// applies that record twice.
					if (modification.TimeLineIds[tdIndex] == timeLineToModify.Id)
					{
						// Yes, this modification applies to this time line
						switch (modification.Kind)
						{
							case ModificationKind.DeleteData:
								{
									timeLineToModify.DeleteData(modification.From, modification.To, 0);
									break;
								}
							// Kinds other than DeleteData leave the time line unchanged and only
							// trace a warning with its id.
							default:
								// Only in newer databases files there could be another value....
								RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Unknown modification state on {0}", timeLineToModify.Id);
								break;
						}
					}
				}
			}
		}
	}
}
