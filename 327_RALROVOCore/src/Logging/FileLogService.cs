/*
 * Writes log text to a rotating set of files named base--timestamp.ext in the configured
 * directory, with one lock guarding all state. UpdateSettings must run first to move the service
 * from NotInitialized to Ready. Write then opens the file, or rotates it when the interval
 * boundary passes or the size limit is exceeded, checking at most once per second. A 3-second
 * timer flushes the stream and, after a rotation or about 1 MB of new output, prunes old files by
 * count and total size. Any exception switches the service to Failed, which closes the file and
 * stops writes until UpdateSettings receives a different path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace RALROVO.Core.Logging
{
	public class FileLogService : IFileLogService, IDisposable
	{
		/// <summary>
		/// The timestamp in file names has a fixed width, which lets BuildCurrentFileFullName cut
		/// it off the end of a name. The mask below has one ? per character of the format and is
		/// used for directory searches.
		/// </summary>
		private const string FileTimestampFormat = "yyyy-MM-dd--HH-mm-ss";
		private const string FileTimestampMask = "????-??-??--??-??-??";
		private string m_Path;
		private string m_FileDir;
		private string m_FileBaseName;
		private string m_FileExt;

		/// <summary>
		/// Guards every field. Public calls, the timer callback and the private helpers all take
		/// this lock.
		/// </summary>
		private object m_AccessLock;

		private bool m_DeleteHistory;
		/// <summary>
		/// Bytes written since the last prune. Once this passes 1,000,000, another prune is
		/// requested on the next flush.
		/// </summary>
		private long m_NewWrittenBytesFromLastHistoryDeletion;
		/// <summary>
		/// Tick count before which Write skips the rotation check. Setting it to MinValue forces a
		/// check on the first write.
		/// </summary>
		private long m_NextCheckAfter;
		/// <summary>
		/// Stays true until the first file is opened, so only that first file's header gets the
		/// "Log started" line.
		/// </summary>
		private bool m_AppJustStarted;

		private System.Threading.Timer m_FlushTimer;
		/// <summary>
		/// UTC end of the current rotation interval. It is MaxValue when no interval applies.
		/// </summary>
		private DateTime m_FileNameValidTo;
		private FileStream m_FileStream;
		private string m_FileStreamFileName;
		private LogFileRotate m_Rotate;

		private FileLogServiceStatus m_Status;
		private LoggerSettingsFile m_Settings;

		public FileLogService()
		{
			m_Status = FileLogServiceStatus.NotInitialized;
			m_AccessLock = new object();
			m_AppJustStarted = true;
		}

		public FileLogServiceStatus GetStatus()
		{
			lock (m_AccessLock) return m_Status;
		}
		public void UpdateSettings(LoggerSettingsFile settings)
		{
			lock (m_AccessLock) {
				m_Settings = settings;

				// should be fresh deconstruction and build of the file logging service?
				if (m_Status == FileLogServiceStatus.NotInitialized || m_Path != m_Settings.Path)
				{
					DisposeFileStream("Settings updated");

					m_Path = m_Settings.Path;
					try {
						m_FileDir = Path.GetDirectoryName(m_Settings.Path);
						if (string.IsNullOrEmpty(m_FileDir)) {
							// A bare file name puts the logs in the current working directory.
							m_FileDir = Directory.GetCurrentDirectory();
						}
						m_FileBaseName = Path.GetFileNameWithoutExtension(m_Settings.Path);
						m_FileExt = Path.GetExtension(m_Settings.Path);
						m_NextCheckAfter = DateTime.MinValue.Ticks;
						m_Status = FileLogServiceStatus.Ready;
					}
					catch (Exception ex) {
						SetFailedStatus(ex);
					}
				}

				// A missing Rotate setting falls back to a default LogFileRotate, so m_Rotate is
				// non-null from here on.
				m_Rotate = m_Settings.Rotate ?? new LogFileRotate();
				m_FileNameValidTo = ComputeFileNameValidity();
				// Forces a prune on the next flush, so new count or size limits apply promptly.
				m_DeleteHistory = true;
			}
		}

		public void Write(string text)
		{
			lock (m_AccessLock) {
				// Text is dropped without any error while the service is not Ready, which includes
				// before UpdateSettings and after a failure.
				if (m_Status != FileLogServiceStatus.Ready) return;
				try {

					bool wasFileStream = m_FileStream != null;
					// No rotation happens while a file is open and either the last check was less
					// than a second ago, or the interval has not ended and the file is no larger
					// than MaxFileSizeMB million bytes. For example, with MaxFileSizeMB 10, a
					// 10,000,001-byte file rotates on the first write after the one-second window.
					if(wasFileStream && (DateTime.UtcNow.Ticks <= m_NextCheckAfter || (DateTime.UtcNow <= m_FileNameValidTo && !(m_FileStream.Length > m_Rotate.MaxFileSizeMB * 1000000L)))) {

						// OK - no need to rotate
					}
					else {
						// check at most once per second
						// avoid constant creating of the file stream
						DisposeTimer();
						m_NextCheckAfter = DateTime.UtcNow.Ticks + TimeSpan.TicksPerSecond;

						DisposeFileStream("Log rotating");
						// When rotating away from an open file, wasFileStream forces a fresh name.
						// On the first write, the newest existing log may be reused instead.
						CreateFileStream(wasFileStream);
						CreateTimer();
					}

					// DisposeFileStream can set Failed without throwing, so the status is checked
					// again before writing.
					if (m_Status != FileLogServiceStatus.Ready) return;
					WriteToStream(text);
				}
				catch (Exception ex) {
					SetFailedStatus(ex);
					return;
				}
			}
		}

		private void WriteToStream(string text)
		{
			byte[] blk = Encoding.UTF8.GetBytes(text);
			m_FileStream.Write(blk, 0, blk.Length);
			m_NewWrittenBytesFromLastHistoryDeletion += blk.Length;
			if (m_NewWrittenBytesFromLastHistoryDeletion > 1000000) {
				m_DeleteHistory = true;
			}
		}

		public void Flush()
		{
			Flush(null);
		}

		public void Dispose()
		{
			// Appends a closing marker and closes the file, then stops the timer. The status is
			// left as it was.
			DisposeFileStream("Log finished");
			DisposeTimer();
		}

		private void SetFailedStatus(Exception ex)
		{
			if (m_Status == FileLogServiceStatus.Failed) {
				return; // ensure "status changed" runs only once
			}
			m_Status = FileLogServiceStatus.Failed;
			DisposeFileStream("Log failed");
			DisposeTimer();
			// The failure is reported on the console because the file stream has just been closed.
			Console.WriteLine("FILE LOGGING FAILED!{0}{1}{0}", Environment.NewLine, ex);
		}

		private void CreateFileStream(bool forceCreateNewFile)
		{
			// The first retries wait 1.1 s each.
			// If the file is still locked, continue with a new unique suffix for files
			const int MaxFileLock = 50; // lock count before give-up
			const int SafeLockAttempts = 2;
			// Attempt 0 uses the normal name. Attempts 1 and 2 force a new timestamped name. From
			// attempt 3 on, a suffix is added: attempt 3 gives --#2 and attempt 50 gives --#49.
			for (int fileLock = 0; fileLock <= MaxFileLock; fileLock++){

				string suffix = string.Empty;
				if (fileLock > 0) {
					forceCreateNewFile = true;
					if (fileLock <= SafeLockAttempts) {
						System.Threading.Thread.Sleep(1100); // proceed to new log file only after 1 second
					}
					else {
						suffix = string.Format("--#{0}", fileLock - SafeLockAttempts + 1);
					}
				}

				m_FileStreamFileName = BuildCurrentFileFullName(forceCreateNewFile, suffix);

				// file needs to be something what `tail -f ../date.log` can handle
				try {
					// Append continues an existing file, and FileShare.Read lets other processes
					// read it while it is being written. The 500,000-byte buffer holds output
					// until Flush runs or the buffer fills.
					m_FileStream = new FileStream(
						m_FileStreamFileName,
						FileMode.Append, 
						FileAccess.Write, 
						FileShare.Read,
						500000, // buffer size
						FileOptions.None);
				}
				catch (IOException ex) {
					// Only an IOException leads to a retry. Any other exception, or the
					// IOException on the last attempt, reaches the catch in Write and fails the
					// service.
					if(fileLock >= MaxFileLock) {
						throw ex;
					}
					continue;
				}

				break;
			}

			m_FileNameValidTo = ComputeFileNameValidity();
			// A file opened for appending counts its existing length toward the prune threshold.
			m_NewWrittenBytesFromLastHistoryDeletion = m_FileStream.Length;
			m_DeleteHistory = true;

			LogHeadInfo();

			m_Status = FileLogServiceStatus.Ready;
			m_AppJustStarted = false;
		}

		private void LogHeadInfo()
		{
			StringBuilder headInfo = new StringBuilder();
			if (m_AppJustStarted) {
				headInfo.AppendFormat("# Log started{0}", Environment.NewLine);
			}

			headInfo.AppendFormat("# UTC   Time  : {0:yyyy-MM-dd  HH:mm:ss}{1}", DateTime.UtcNow, Environment.NewLine);
			headInfo.AppendFormat("# Local Time  : {0:yyyy-MM-dd  HH:mm:ss}{1}", DateTime.Now, Environment.NewLine);

			headInfo.Append("# Log settings: ");
			if (m_Rotate == null) {
				headInfo.Append("no rotation");
			}
			else {
				headInfo.AppendFormat("rotation (Interval: {0}, MaxFileSizeMB: {1}, MaxTotalSizeMB: {2}, MaxFileCount: {3})",
					m_Rotate.Interval,
					m_Rotate.MaxFileSizeMB,
					m_Rotate.MaxTotalSizeMB,
					m_Rotate.MaxFileCount);
			}
			headInfo.AppendLine();
			headInfo.AppendLine();

			WriteToStream(headInfo.ToString());
		}

		// called under lock() the access lock
		private void CreateTimer()
		{
			// The first flush happens 3 s after opening and then every 3 s. The callback runs on a
			// thread-pool thread and takes m_AccessLock itself.
			m_FlushTimer = new System.Threading.Timer(Flush, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
		}

		private void DisposeFileStream(string reason)
		{
			lock (m_AccessLock) {
				if (m_FileStream != null) {
					try {
						// A "# reason" marker is appended before closing, so each file ends with
						// the reason it was closed.
						WriteToStream(String.Format("{1}# {0}{1}{1}", reason, Environment.NewLine));
						m_FileStream.Dispose();
					}
					catch (Exception ex) {
						SetFailedStatus(ex);
					}
					finally {
						// These fields are cleared even when closing fails, so no later call
						// touches the disposed stream.
						m_FileStream = null;
						m_FileStreamFileName = null;
					}
				}
			}
		}

		private void DisposeTimer()
		{
			lock (m_AccessLock) {
				if (m_FlushTimer != null) {
					m_FlushTimer.Dispose();
					m_FlushTimer = null;
				}
			}
		}

		// called under lock() the access lock
		private DateTime ComputeFileNameValidity()
		{
			return ComputeRotationLimit(false);
		}

		/// <summary>
		/// With getStartLimit false, returns the start of the next interval, which is when the
		/// current file name expires. With true, returns the start of the current interval, which
		/// BuildCurrentFileFullName compares with the newest file's timestamp. For example, with an
		/// hour interval at 14:37 UTC, false gives 15:00 and true gives 14:00. An interval not
		/// matched below leaves MaxValue or MinValue.
		/// </summary>
		private DateTime ComputeRotationLimit(bool getStartLimit)
		{
			DateTime validTo = getStartLimit ? DateTime.MinValue : DateTime.MaxValue;

			if (m_Rotate != null)
			{
				DateTime now = DateTime.UtcNow;
				switch (m_Rotate.Interval)
				{
					case LogFileRotateInterval.minute: // The date truncated to minutes, Kind=Utc
						now = getStartLimit ? now : now.AddMinutes(1);
						validTo = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
						break;
					case LogFileRotateInterval.hour: // The date truncated to hours
						now = getStartLimit ? now : now.AddHours(1);
						validTo = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc);
						break;
					case LogFileRotateInterval.day: // The start day date, Kind = Utc
						now = getStartLimit ? now : now.AddDays(1);
						validTo = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc);
						break;
					case LogFileRotateInterval.week: // The start date of the week, Kind = Utc
						now = getStartLimit ? now : now.AddDays(7);
						validTo = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc);
						// DayOfWeek counts Sunday as 0. For a Wednesday, (3+6)%7 = 2 days back;
						// for a Sunday, 6 days back. Both land on Monday. With getStartLimit
						// false, the 7 days added first make this next week's Monday.
						if (validTo.DayOfWeek != DayOfWeek.Monday) {
							// go back to monday 0000 in the week
							validTo = validTo.AddDays(-(((int)validTo.DayOfWeek + 6) % 7));
						}
						break;
					case LogFileRotateInterval.month: // The start date of the month, Kind=Utc
						now = getStartLimit ? now : now.AddMonths(1);
						validTo = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
						break;
					case LogFileRotateInterval.year: // the start date of the year, Kind=Utc
						now = getStartLimit ? now : now.AddYears(1);
						validTo = new DateTime(now.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
						break;
				}
			}

			return validTo;
		}
		private string BuildNewFileFullName(string suffix)
		{
			// Produces a name such as app--<UTC timestamp>--#2.log in m_FileDir. The suffix is
			// empty except on retries from CreateFileStream.
			return Path.Combine(
				m_FileDir,
				string.Format("{0}--{1}{2}{3}", m_FileBaseName, DateTime.UtcNow.ToString(FileTimestampFormat), suffix ?? string.Empty, m_FileExt));
		}

		private string BuildCurrentFileFullName(bool createNewFile, string suffix)
		{
			if (m_Settings.NewFileOnStart || createNewFile) {
				return BuildNewFileFullName(suffix);
			}

			// here: try to continue writing to the last log file
			List<string> prevLogFiles = FindLogFiles(false) ?? new List<string>();

			if (prevLogFiles.Count > 0) {
				// find last file: current > prev
				string lastFileName = prevLogFiles[prevLogFiles.Count - 1];

				// check time stamp in the file name
				string fileNameNoExt = Path.GetFileNameWithoutExtension(lastFileName);
				if (fileNameNoExt.Length >= FileTimestampFormat.Length) {
					fileNameNoExt = fileNameNoExt.Substring(fileNameNoExt.Length - FileTimestampFormat.Length);
					if (DateTime.TryParseExact(fileNameNoExt, FileTimestampFormat, null, DateTimeStyles.AdjustToUniversal, out DateTime fileNameTime)) {
						// The timestamp in the name is treated as UTC, matching how
						// BuildNewFileFullName writes it.
						fileNameTime = DateTime.SpecifyKind(fileNameTime, DateTimeKind.Utc);
						DateTime rotateLimit = ComputeRotationLimit(true);
						// The file is reused only if its timestamp is strictly after the start of
						// the current interval. With daily rotation, a file stamped today at 08:00
						// is continued, but one from yesterday is not.
						if (fileNameTime > rotateLimit) {
							return lastFileName;
						}
					}
				}
			}

			// still here? -> create a new log file
			return BuildNewFileFullName(suffix);
		}

		/// <summary>
		/// Timer callback, also called from Flush() with a null state.
		/// </summary>
		private void Flush(object state)
		{
			lock (m_AccessLock) {
				if (m_FileStream != null) {
					try {
						m_FileStream.Flush();
					}
					catch (Exception tex) {
						SetFailedStatus(tex);
					}
				}

				if (m_DeleteHistory) {
					try {
						DeleteHistory();
					}
					catch (Exception ex) {
						// A pruning error is written into the log instead of failing the service.
						// The flags below reset either way, so a failed prune waits for the next
						// trigger.
						Write(string.Format("# Old log pruning failed ({0}): {1}{2}", ex.GetType().Name, ex.Message, Environment.NewLine));
					}
					m_DeleteHistory = false;
					m_NewWrittenBytesFromLastHistoryDeletion = 0;
				}
			}
		}

		private List<string> FindLogFiles(bool omitCurrentLog)
		{
			var logFiles = new List<string>();
			foreach (string file in Directory.EnumerateFiles(m_FileDir, string.Format("{0}--{1}{2}", m_FileBaseName, FileTimestampMask, m_FileExt), SearchOption.TopDirectoryOnly)) {
				// omitCurrentLog leaves out the open file, comparing names case-insensitively.
				if (!omitCurrentLog || !string.Equals(file, m_FileStreamFileName, StringComparison.OrdinalIgnoreCase)) {
					logFiles.Add(file);
				}
			}

			logFiles.Sort();

			return logFiles;
		}

		private void DeleteHistory()
		{
			if (m_Rotate.MaxFileCount == null && m_Rotate.MaxTotalSizeMB == null) {
				return;
			}
			List<string> allPrevLogFiles = FindLogFiles(true);
			// The open file counts toward MaxFileCount but is never deleted. For example,
			// MaxFileCount 5 with 6 older files plus the open one removes the 2 oldest.
			int logFileTotalCount = allPrevLogFiles.Count + (m_FileStream == null ? 0 : 1);
			if (m_Rotate.MaxFileCount != null && logFileTotalCount > m_Rotate.MaxFileCount.Value) {
				// then delete in the order: oldest first
				int removeByNum = Math.Min(logFileTotalCount - m_Rotate.MaxFileCount.Value, allPrevLogFiles.Count);
				for (int i = 0; i < removeByNum; i++) {
					DeleleOldLogFile(allPrevLogFiles[i]);
				}
				allPrevLogFiles.RemoveRange(0, removeByNum);
			}

			if (m_Rotate.MaxTotalSizeMB != null && allPrevLogFiles.Count > 0) {
				// MaxTotalSizeMB
				bool startRemoval = false;
				long totalSize = m_FileStream == null ? 0 : m_FileStream.Length;
				// Walks from newest to oldest, starting from the open file's length and adding
				// each file's size. Once the sum passes MaxTotalSizeMB million bytes, that file
				// and every older one are deleted. For example, with a 10 MB limit, a 4 MB open
				// file and older files of 3, 4 and 2 MB (newest first): 7, then 11 > 10, so the 4
				// MB and 2 MB files go.
				for (int i = allPrevLogFiles.Count - 1; i >= 0 ; i--) {
					if (!startRemoval) {
						FileInfo fi = new FileInfo(allPrevLogFiles[i]);
						totalSize += fi.Length;
						startRemoval = totalSize > 1000000L * m_Rotate.MaxTotalSizeMB.Value;
					}
					if (startRemoval) {
						DeleleOldLogFile(allPrevLogFiles[i]);
					}
				}
			}
		}

		private void DeleleOldLogFile(string file)
		{
			try {
				File.Delete(file);
				// Success and failure are both recorded through Write, which re-enters the lock
				// already held by Flush.
				Write(string.Format("# Old log deleted: {0}{1}", Path.GetFileName(file), Environment.NewLine));
			}
			catch (Exception ex) {
				Write(string.Format("# Old log deletion failed ({0}): {1}{2}", ex.GetType().Name, Path.GetFileName(file), Environment.NewLine));
			}
		}
	}
}
