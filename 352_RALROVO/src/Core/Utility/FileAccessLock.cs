using System;
using System.IO;
using System.Threading;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// File access that waits out a file held by another process: the file is opened again after
    /// a short pause while it is locked (IOException), a few times.
    /// </summary>
    public static partial class FileAccessLock
    {
        public static int RetryCount = 10;
        public static TimeSpan RetryDelay = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Opens the file and hands the stream to the action (the stream is closed after it).
        /// When the file cannot be opened the action gets null; an exception of the action, or the
        /// last opening error, goes to onFinalFailureAction with ExceptionHandlingOption.Throw
        /// (without one it is thrown). errorMessage is the text the caller gives for the failure
        /// (the callers pass it before the failure action; nothing here shows it).
        /// </summary>
        public static FileAccessResult PerformActionSafe(this FileInfo file, Action<FileStream> action, FileMode mode = FileMode.Open, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.None, string errorMessage = null, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
        {
            FileStream stream = null;
            Exception openError = null;
            for (int attempt = 0; stream == null; attempt++)
            {
                try
                {
                    stream = file.Open(mode, access, share);
                }
                catch (IOException ex) when (!(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException) && attempt + 1 < RetryCount)
                {
                    Thread.Sleep(RetryDelay);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    openError = ex;
                    break;
                }
            }
            try
            {
                using (stream)
                    action(stream);
            }
            catch (Exception ex)
            {
                return Fail(ex, onFinalFailureAction);
            }
            return stream != null ? FileAccessResult.Sucess : Fail(openError, onFinalFailureAction);
        }

        /// <summary>The form without a share mode (419's callers): shares as the form above does by default.</summary>
        public static FileAccessResult PerformActionSafe(this FileInfo file, Action<FileStream> action, FileMode mode, FileAccess access, string errorMessage, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
            => file.PerformActionSafe(action, mode, access, FileShare.None, errorMessage, onFinalFailureAction);

        private static FileAccessResult Fail(Exception ex, Action<ExceptionHandlingOption, Exception> onFinalFailureAction)
        {
            if (ex == null) return FileAccessResult.Abort;
            if (onFinalFailureAction == null) throw ex;
            onFinalFailureAction(ExceptionHandlingOption.Throw, ex);
            return FileAccessResult.Abort;
        }
    }
}
