using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace RALROVO.Core.Logging
{
    // singleton log file logExt
    // created and configured by FileLoggerProvider
    public class FileLogService : IFileLogService, IDisposable
    {
        // time stamp format added to log file names
        private const string FileTimestampFormat = "yyyy-MM-dd--HH-mm-ss";

        // time stamp mask also contains separators between base name, time stamp and extension
        private const string FileTimestampMask = "????-??-??--??-??-??";

        private string m_Path;

        // file dir initially from config (or base dir)
        // may be modified by getFile
        private string m_FileDir;

        // base name from config
        // used to future log file names 
        private string m_FileBaseName;

        // extension from config
        // used to future log file names 
        private string m_FileExt;

        // synchronization object
        private object m_AccessLock;

        // delete history requested (async)
        private bool m_DeleteHistory;

        // total new written text from last history delete
        private long m_NewWrittenBytesFromLastHistoryDeletion;

        // next file limit check time
        private long m_NextCheckAfter;

        // flag
        private bool m_AppJustStarted;

        // scheduled periodic flushing
        private Timer m_FlushTimer;

        // creation time + rotation interval
        private DateTime m_FileNameValidTo;

        // opened file stream
        private FileStream m_FileStream;

        // file name of opened stream
        private string m_FileStreamFileName;

        // file rotation
        private LogFileRotate m_Rotate; 

        // service status 
        private FileLogServiceStatus m_Status;

        // file logging configuration
        private LoggerSettingsFile m_Settings;

        /// <summary>
        /// Stays NotInitialized, and Write does nothing, until UpdateSettings has been called.
        /// </summary>
        public FileLogService()
        {
            m_Status = FileLogServiceStatus.NotInitialized;
            m_AccessLock = new object();
            m_AppJustStarted = true;
        }

        #region IFileLogService interface implementation
        
        // get file log logExt status
        public FileLogServiceStatus GetStatus()
        {
            lock (m_AccessLock)
            {
                return m_Status;
            }
        }

        // update log logExt settings, must be called before first write
        // may be called again after config changes
        public void UpdateSettings(LoggerSettingsFile settings)
        {
            lock (m_AccessLock)
            {
                m_Settings = settings;

                // The file is reopened only on the first call or when the path changes. Other
                // changes keep the open file.
                if (((m_Status == FileLogServiceStatus.NotInitialized) || (m_Path != m_Settings.Path)))
                {
                    // file name or log status management changed
                    DisposeFileStream("Settings updated");

                    // update file basic info
                    m_Path = m_Settings.Path;

                    try
                    {
                        m_FileDir = Path.GetDirectoryName(m_Settings.Path);

                        // A bare file name with no directory resolves to the current working
                        // directory at the time of this call.
                        if (string.IsNullOrEmpty(m_FileDir))
                        {
                            m_FileDir = System.IO.Directory.GetCurrentDirectory();
                        }

                        m_FileBaseName = Path.GetFileNameWithoutExtension(m_Settings.Path);
                        m_FileExt = Path.GetExtension(m_Settings.Path);

                        // MinValue makes the first rotation check after a reconfigure run without
                        // waiting.
                        m_NextCheckAfter = DateTime.MinValue.Ticks;
                        m_Status = FileLogServiceStatus.Ready;
                    }
                    catch (Exception ex)
                    {
                        // An invalid path leaves the service Failed. Later writes are dropped
                        // until another UpdateSettings succeeds.
                        SetFailedStatus(ex);
                    }
                }

                // new rotation will be automatically implemented during next write
                m_Rotate = m_Settings.Rotate == null ? new LogFileRotate() : m_Settings.Rotate;
                // The validity end is recomputed from the new interval, so a change of interval
                // takes effect on the next rotation check.
                m_FileNameValidTo = ComputeFileNameValidity();
                // History is only marked for deletion here. The actual cleanup runs on the next
                // timer flush.
                m_DeleteHistory = true;
            }
        }

        // write information to produced log
        public void Write(string text)
        {
            lock (m_AccessLock)
            {
                if (m_Status == FileLogServiceStatus.Ready)
                {
                    try
                    {
                        bool existingFile = (m_FileStream != null);

                        // check for timestamp and size only if it is not too early after previous check and only if we have a file open 
                        bool rotate = !existingFile
                            || (DateTime.UtcNow.Ticks > m_NextCheckAfter
                                && (DateTime.UtcNow > m_FileNameValidTo || m_FileStream.Length > m_Rotate.MaxFileSizeMB * 1000000));

                        if (rotate)
                        {
                            // The timer is stopped first, so no flush can run against a stream
                            // that is being replaced.
                            DisposeTimer();

                            m_NextCheckAfter = DateTime.UtcNow.Ticks + TimeSpan.TicksPerSecond;

                            DisposeFileStream("Log rotating");
                            // A rotation on an already open file forces a new file name instead of
                            // reopening the newest existing file.
                            CreateFileStream(existingFile);

                            // new stream created, we may create a timer for this stream
                            CreateTimer();
                        }

                        // Checked again because CreateFileStream can fail, and SetFailedStatus
                        // then sets the status to Failed.
                        if (m_Status == FileLogServiceStatus.Ready)
                        {
                            WriteToStream(text);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any I/O error stops file logging until settings are updated. The error
                        // is printed to the console once.
                        SetFailedStatus(ex);
                    }
                }
            }            
        }

        private void WriteToStream(string text)
        {
            // The counter counts UTF-8 bytes, not characters, so it matches what the size limits
            // measure.
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            m_FileStream.Write(bytes, 0, bytes.Length);
            m_NewWrittenBytesFromLastHistoryDeletion += bytes.Length;

            // request history delete
            if (m_NewWrittenBytesFromLastHistoryDeletion > 1000000)
            {
                m_DeleteHistory = true;
            }
        }

        // flushes current writing target and blocks until flush operation is completed
        public void Flush()
        {
            Flush(null);
        }

        public void Dispose()
        {
            DisposeFileStream("Log finished"); 
            DisposeTimer();
        }
        #endregion

        // changes to failed status if it makes sense (it won't change status from failed to failed)
        private void SetFailedStatus(Exception ex)
        {
            // Guards against repeated console output and against re-entry from the
            // DisposeFileStream call below.
            if (m_Status == FileLogServiceStatus.Failed)
            {
                return;
            }

            m_Status = FileLogServiceStatus.Failed;

            DisposeFileStream("Log failed");
            DisposeTimer();

            Console.WriteLine("FILE LOGGING FAILED!{0}{1}{0}", Environment.NewLine, ex);
        }
 
        // currently: may be called only in Write method, which is locked on m_AccessLock
        private void CreateFileStream(bool forceCreateNewFile)
        {
            // initial trying
            // attempts 2 times to open with shorter time gap
            // attempts few more times to open current log and with extar sequence number in name
            int attemptsCount = 50;
            int shortGapAttemptsCount = 2;

            for (int i = 0; i <= attemptsCount; i++)
            {
                string extraSuffix = string.Empty;

                if (i > 0)
                {
                    // creating new log after probable exception
                    forceCreateNewFile = true;

                    // for some exception reasons (to be checked) creating new file fails if we do it too fast
                    if (i <= shortGapAttemptsCount)
                    {
                        // The wait is longer than 1 s, so the next timestamp-based name differs
                        // from the one that just failed.
                        Thread.Sleep(1100);
                    }
                    else
                    {
                        extraSuffix = $"--#{i - shortGapAttemptsCount + 1}";
                    }
                }

                m_FileStreamFileName = BuildCurrentFileFullName(forceCreateNewFile, extraSuffix);

                try
                {
                    // Append mode continues an existing file. FileShare.Read lets other processes
                    // read the log while it is being written.
                    m_FileStream = new FileStream(m_FileStreamFileName, FileMode.Append, FileAccess.Write, FileShare.Read, 500000, FileOptions.None);
                }
                catch(IOException ex)
                {
                    if (i >= attemptsCount)
                    {
                        // after last attempt, exception is "thrown to caller"
                        // if checked exception is thrown to parent then there may be recursion - FileLogService exception handler writes its own exception to itself
                        throw ex;
                    }

                    continue;
                }

                // no exception - we opened a file stream
                break;
            }

            m_FileNameValidTo = ComputeFileNameValidity();

            // starting with existing file may leave old files to delete
            m_NewWrittenBytesFromLastHistoryDeletion = m_FileStream.Length;
            m_DeleteHistory = true;

            LogHeadInfo();
            m_Status = FileLogServiceStatus.Ready;
            // Only the first file opened after startup gets the "Log started" line.
            m_AppJustStarted = false;
        }

        private void LogHeadInfo()
        {
            StringBuilder sb = new StringBuilder();

            if (m_AppJustStarted)
            {
                sb.AppendFormat("# Log started{0}", Environment.NewLine);
            }

            sb.AppendFormat("# UTC   Time  : {0:yyyy-MM-dd  HH:mm:ss}{1}", DateTime.UtcNow, Environment.NewLine);
            sb.AppendFormat("# Local Time  : {0:yyyy-MM-dd  HH:mm:ss}{1}", DateTime.Now, Environment.NewLine);

            sb.Append("# Log settings: ");

            if (m_Rotate == null)
            {
                sb.Append("no rotation");
            }
            else
            {
                sb.AppendFormat(
                    "rotation (Interval: {0}, MaxFileSizeMB: {1}, MaxTotalSizeMB: {2}, MaxFileCount: {3})",
                    m_Rotate.Interval, m_Rotate.MaxFileSizeMB, m_Rotate.MaxTotalSizeMB, m_Rotate.MaxFileCount);
            }

            sb.AppendLine();
            sb.AppendLine();

            WriteToStream(sb.ToString());
        }
 
        // currently: may be called only in Write method, which is locked on m_AccessLock
        private void CreateTimer()
        {
            // Flushes and pending history cleanup run every 3 s on a thread-pool thread, which
            // takes the same lock.
            m_FlushTimer = new Timer(Flush, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3)); 
        }

        // locks on its own, may also be called from Dispose
        private void DisposeFileStream(string reason)
        {
            // Monitor locks are re-entrant, so calling this while already holding m_AccessLock is
            // allowed.
            lock (m_AccessLock)
            {
                if (m_FileStream != null)
                {
                    try
                    {
                        // The reason is written as a closing line before the stream is disposed,
                        // so every file ends with why it was closed.
                        WriteToStream(string.Format("{1}# {0}{1}{1}", reason, Environment.NewLine));
                        m_FileStream.Dispose();
                    }
                    catch(Exception ex)
                    {
                        SetFailedStatus(ex);
                    }
                    finally
                    {
                        // Cleared even on failure, so the next Write sees no stream and opens a
                        // new one.
                        m_FileStream = null;
                        m_FileStreamFileName = null;
                    }
                }
            }
        }

        // locks on its own, may also be called from Dispose
        private void DisposeTimer()
        {
            lock (m_AccessLock)
            {
                if (m_FlushTimer != null)
                {
                    m_FlushTimer.Dispose();
                    m_FlushTimer = null;
                }
            }
        }

        // until how long may we write to currently open file?
        private DateTime ComputeFileNameValidity()
        {
            return ComputeRotationLimit(false);
        }

        // start of time interval is computed if parameter is true
        // not-implemented rotation: start = Min, end = Max
        private DateTime ComputeRotationLimit(bool getStartLimit)
        {
            // Without a rotation object, or with an interval not handled below, the result is
            // MinValue for a start and MaxValue for an end.
            DateTime limit = getStartLimit ? DateTime.MinValue : DateTime.MaxValue;

            if (m_Rotate != null)
            {
                DateTime baseTime = DateTime.UtcNow;

                switch (m_Rotate.Interval)
                {
                    case LogFileRotateInterval.minute:
                        // The end limit is the start of the next whole period. For example, 10:37
                        // gives 11:00 for hour and 10:38 for minute.
                        baseTime = getStartLimit ? baseTime : baseTime.AddMinutes(1);
                        limit = new DateTime(baseTime.Year, baseTime.Month, baseTime.Day, baseTime.Hour, baseTime.Minute, 0, DateTimeKind.Utc);
                        break;

                    case LogFileRotateInterval.hour:
                        baseTime = getStartLimit ? baseTime : baseTime.AddHours(1);
                        limit = new DateTime(baseTime.Year, baseTime.Month, baseTime.Day, baseTime.Hour, 0, 0, DateTimeKind.Utc);
                        break;

                    case LogFileRotateInterval.day:
                        baseTime = getStartLimit ? baseTime : baseTime.AddDays(1);
                        limit = new DateTime(baseTime.Year, baseTime.Month, baseTime.Day, 0, 0, 0, DateTimeKind.Utc);
                        break;

                    case LogFileRotateInterval.week:
                        baseTime = getStartLimit ? baseTime : baseTime.AddDays(7);
                        limit = new DateTime(baseTime.Year, baseTime.Month, baseTime.Day, 0, 0, 0, DateTimeKind.Utc);
                        if (limit.DayOfWeek != DayOfWeek.Monday)
                        {
                            // Steps back to Monday. For example, Wednesday (3) goes back (3+6)%7 =
                            // 2 days.
                            limit = limit.AddDays(-(((int)limit.DayOfWeek + 6) % 7));
                        }
                        break;

                    case LogFileRotateInterval.month:
                        baseTime = getStartLimit ? baseTime : baseTime.AddMonths(1);
                        limit = new DateTime(baseTime.Year, baseTime.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                        break;

                    case LogFileRotateInterval.year:
                        baseTime = getStartLimit ? baseTime : baseTime.AddYears(1);
                        limit = new DateTime(baseTime.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        break;
                }
            }

            return limit;
        }

        // newly composed file name uses current time, date, extension and base name from initial configuration
        private string BuildNewFileFullName(string suffix)
        {
            DateTime creationTime = DateTime.UtcNow;
            // For example, base "app", extension ".log" and suffix "--#2" give
            // "app--2017-07-26--18-13-14--#2.log".
            string fileName = $"{m_FileBaseName}--{creationTime.ToString(FileTimestampFormat)}{suffix ?? string.Empty}{m_FileExt}";
            return Path.Combine(m_FileDir, fileName);
        }

        private string BuildCurrentFileFullName(bool createNewFile, string suffix)
        {
            // The non-short-circuit | has the same result here as ||, since both operands are
            // plain bools.
            if (m_Settings.NewFileOnStart | createNewFile)
            {
                // target new file required
                return BuildNewFileFullName(suffix);
            }

            // check rotation on start
            List<string> filesFoundOptions = FindLogFiles(false);

            if (filesFoundOptions.Count > 0)
            {
                // picks the newest existing file
                string lastFile = filesFoundOptions[filesFoundOptions.Count - 1]; 

                // file name: <baseName>--<creatioTime>.<ext>
                string timeStamp = Path.GetFileNameWithoutExtension(lastFile); 

                if(timeStamp.Length >= FileTimestampFormat.Length) 
                { 
                    // <creatioTime>.<ext>
                    timeStamp = timeStamp.Substring(timeStamp.Length - FileTimestampFormat.Length);

                    // get file creation time 
                    if (DateTime.TryParseExact(timeStamp, FileTimestampFormat, null, DateTimeStyles.AdjustToUniversal, out DateTime lastFileTime))
                    {
                        lastFileTime = DateTime.SpecifyKind(lastFileTime, DateTimeKind.Utc);

                        // compare with current time
                        // get the beginning of current time stamp interval (computed only from rotation time stamp value)
                        DateTime compareToTime = ComputeRotationLimit(true);

                        // The newest file is reused only when it was created inside the current
                        // rotation period.
                        if (lastFileTime > compareToTime)
                        {
                            return lastFile;
                        }
                    }
                } 
            }

            // target new file required
            return BuildNewFileFullName(suffix);
        }

        // synchronously called from timer ~ async
        // also may be called from Dispose
        private void Flush(object state)
        {
            lock (m_AccessLock)
            {
                if (m_FileStream != null)
                {
                    try
                    {
                        m_FileStream.Flush();
                    }
                    catch (Exception ex)
                    {
                        SetFailedStatus(ex);
                    }
                }

                // Cleanup runs only from this flush path, which keeps directory scans off the
                // write path.
                if (m_DeleteHistory)
                {
                    DeleteHistory();
                    m_DeleteHistory = false;
                    m_NewWrittenBytesFromLastHistoryDeletion = 0;
                }
            }
        }

        // file names and creation times are obtained from existing files in directory, no info is taken from logging status info
        // returns files sorted in ascending order 
        private List<string> FindLogFiles(bool omitCurrentLog)
        {
            List<string> files = new List<string>();

            // The "?" mask needs exactly one character per position, so only names of the form
            // base--timestamp.ext are found.
            foreach (string candidateFile in Directory.EnumerateFiles(m_FileDir, $"{m_FileBaseName}--{FileTimestampMask}{m_FileExt}", SearchOption.TopDirectoryOnly))
            {
                // The open file is excluded so that it is never deleted or counted twice.
                if (omitCurrentLog && string.Equals(candidateFile, m_FileStreamFileName, StringComparison.OrdinalIgnoreCase))
                {
                    // skip file, which is now used for writing
                }
                else
                {
                    files.Add(candidateFile);
                }
            }

            // ascending order from oldest to newest
            files.Sort();

            return files;
        }

        // removes "oldest" existing files which violate history limits
        private void DeleteHistory()
        {
            if (m_Rotate.MaxFileCount != null || m_Rotate.MaxTotalSizeMB != null)
            {
                // these limits violation may only occur with previous files, not including active file for writing

                List<string> foundFiles = FindLogFiles(true);  

                // number of files to delete (number of files currently on disk + open for writing)
                int files2delete = foundFiles.Count + ((m_FileStream == null) ? 0 : 1);


                // count limit
                if (m_Rotate.MaxFileCount != null)
                {
                    if (files2delete > m_Rotate.MaxFileCount.Value)
                    {
                        // limit violated, delete elements from head

                        int deleteFromHeadCount = Math.Min(files2delete - m_Rotate.MaxFileCount.Value, foundFiles.Count);

                        for (int i = 0; i < deleteFromHeadCount; i++)
                        {
                            DeleleOldLogFile(foundFiles[i]);
                        }

                        foundFiles.RemoveRange(0, deleteFromHeadCount);
                    }
                }


                // total size limit, compare current total log length with limit
                if (m_Rotate.MaxTotalSizeMB != null)
                {
                    if (foundFiles.Count > 0)
                    {
                        bool overflowDetected = false;

                        // The open file's size counts first, so the newest closed files are kept
                        // while they still fit within the total size.
                        long totalLength = (m_FileStream == null) ? 0 : m_FileStream.Length;

                        // iterate files, do not check open file, iterate from back (from newest), new files may still fit
                        for (int i = foundFiles.Count - 1; i >= 0; i--)
                        {
                            // continue even after overflow is detected - need to add all file lengths
                            if (!overflowDetected)
                            {
                                // get file length from file system, don't open the file
                                FileInfo info = new FileInfo(foundFiles[i]);
                                totalLength += info.Length;

                                // The limit is in decimal MB, for example MaxTotalSizeMB 100 means
                                // 100,000,000 bytes. Once it is exceeded, that file and all older
                                // ones are deleted.
                                overflowDetected = totalLength > 1000000L * m_Rotate.MaxTotalSizeMB.Value;
                            }

                            // remove older file
                            if (overflowDetected)
                            {
                                DeleleOldLogFile(foundFiles[i]);
                            }
                        }
                    }
                }
            }
        }

        // delete old log file
        private void DeleleOldLogFile(string file)
        {
            try
            {
                File.Delete(file);

                // This calls back into Write under the same re-entrant lock, so the deletion is
                // recorded in the active log.
                Write(string.Format("# Old log deleted: {0}{1}", Path.GetFileName(file), Environment.NewLine));
            }
            catch(Exception ex)
            {
                Write(string.Format("# Old log deletion failed ({0}): {1}{2}", ex.GetType().Name, Path.GetFileName(file), Environment.NewLine));
            }
        }

    }
}
