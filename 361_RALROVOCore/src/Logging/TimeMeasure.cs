/*
 * Times a block of work and appends checkpoint lines to a log file, but only while that file
 * already exists. The constructor marks the start and Dispose writes an END line with the total
 * time since construction. Other checkpoints are written only when more than 40 ms have passed
 * since the previous one. Each instance takes a sequential id from a static counter. Instances
 * that share a file name, ignoring case, share one lock object from a static map. Every exception
 * is swallowed, so measuring never fails the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace RALROVO.Core.Logging
{
    public class TimeMeasure : IDisposable
    {
        static int m_GlobalCtxId = 0;
        int m_CtxId;
        string m_Id;
        bool m_FileExists;
        string m_LogFileName;
        DateTime m_FirstLogAt;
        DateTime m_LastLogAt;
        DateTime m_FileCheckAt;
        object m_LogFileLock;
        
        static Dictionary<string, object> m_FileLocks = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        
        public TimeMeasure( string logFileName, string id )
        {
            try
            {
                m_Id = id;
                // Interlocked keeps ids distinct when instances are created on several threads at
                // once.
                m_CtxId = Interlocked.Increment(ref m_GlobalCtxId);
                m_LogFileName = logFileName;
                // The map is locked so two first-time users of the same file cannot both add an
                // entry, which would throw.
                lock (m_FileLocks)
                {
                    if (!m_FileLocks.TryGetValue(m_LogFileName, out m_LogFileLock))
                    {
                        m_LogFileLock = new object();
                        m_FileLocks.Add(m_LogFileName, m_LogFileLock);
                    }
                }
                m_FileExists = false;
                // MinValue forces a file-existence check on the first log call.
                m_FileCheckAt = DateTime.MinValue;
                m_FirstLogAt = DateTime.UtcNow;
                m_LastLogAt = DateTime.MinValue;
                LogInternal("BEGIN", false);
            }
            catch
            {
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            LogInternal("END", true);
        }

        #endregion

        internal void LogInternal( string checkpoint, bool total )
        {
            try
            {
                DateTime utcNow = DateTime.UtcNow;
                // Existence is cached for five seconds; creating or deleting the file turns
                // logging on or off within that delay.
                if (utcNow - m_FileCheckAt > TimeSpan.FromSeconds(5))
                {
                    m_FileExists = File.Exists(m_LogFileName);
                    m_FileCheckAt = utcNow;
                }
                if (m_FileExists)
                {
                    // The BEGIN call has no previous checkpoint and measures zero, so it is never
                    // written. A checkpoint 100 ms after the previous one is written as "  100".
                    TimeSpan timeSpan = total ? utcNow - m_FirstLogAt : (m_LastLogAt == DateTime.MinValue ? TimeSpan.Zero : utcNow - m_LastLogAt);
                    // END passes total as true and is written whenever the file exists, however
                    // short the run.
                    if (timeSpan > TimeSpan.FromMilliseconds(40) || total)
                    {
                        string text = string.Format("{0:yyyy-MM-dd HH:mm:ss.fffffff}:  {1} ms   {2}_{3} - {4}\r\n", new object[]
                        {
                    utcNow,
                    ((int)timeSpan.TotalMilliseconds).ToString().PadLeft(5, ' '),
                    m_CtxId.ToString().PadLeft(4, ' '),
                    m_Id,
                    checkpoint
                        });
                        // File writes are serialized per file name, so lines from concurrent
                        // instances do not interleave.
                        lock (m_LogFileLock)
                        {
                            File.AppendAllText(m_LogFileName, text);
                        }
                    }
                }
                // Updated even when nothing is written, so each gap is measured from the previous
                // checkpoint, not the previous written line.
                m_LastLogAt = utcNow;
            }
            catch
            {
            }
        }
    }
}
