/*
 * Supplies what an exception window shows: the exception's message and stack trace, a title,
 * brushes, and a text report of processes holding the given files. The report is built once in the
 * constructor, so it shows locks as they were then.
 */
using RALROVO.Core.Gettext;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    public class ExceptionWindowView
    {
        private Exception m_Exception;

        public string Message
        {
            get
            {
                // A null exception yields null here rather than throwing.
                return m_Exception?.Message;
            }
        }

        public string StackTrace
        {
            get
            {
                return m_Exception?.StackTrace;
            }
        }

        public string FileLocks { get; private set; }

        public string Title { get; internal set; }

        public Brush Background { get; internal set; }

        public Brush Foreground { get; internal set; }

        public Brush BottomBarBackground { get; internal set; }

        public ExceptionWindowView(Exception exception, IEnumerable<FileInfo> affectedFiles)
        {
            m_Exception = exception;
            FileLocks = GetFileLocks(affectedFiles);
        }

        private string GetFileLocks(IEnumerable<FileInfo> affectedFiles)
        {
            if (affectedFiles == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (FileInfo file in affectedFiles)
            {
                // Any exception while checking one file ends that file's entry, keeping lines
                // already appended, and the loop moves on to the next file.
                try
                {
                    List<Process> processes = FileUtility.WhoIsLocking(file.FullName);
                    if (processes != null && processes.Count > 0)
                    {
                        sb.AppendLine(SH.Format("file: {0}", file.Name));
                        foreach (Process process in processes)
                        {
                            // Each entry is a file line, then one indented line per process, then
                            // a blank line.
                            sb.AppendLine(SH.Format("  pid: {0}, name: {1}, path: {2}", process.Id, process.ProcessName, process.MainModule?.FileName));
                        }
                        sb.AppendLine();
                    }
                }
                catch (Exception)
                {
                }
            }
            // Null means no locks, whether the list was empty or no listed file was held.
            return sb.Length == 0 ? null : sb.ToString();
        }
    }
}
