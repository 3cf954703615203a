using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using RALROVO.Core.Archives;

namespace RALROVO.Core.Utility
{
    // Written from their callers (the IDE shell, the solution module and the modules): creating a
    // folder and deleting a file with the same retries as PerformActionSafe.
    public static partial class FileAccessLock
    {
        /// <summary>
        /// Creates the folder (and its parents), retrying while it is held; the last error, with
        /// the given message when there is one, goes to onFinalFailureAction (thrown without one).
        /// </summary>
        public static FileAccessResult CreateDirectory(this DirectoryInfo directory, string errorMessage = null, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
        {
            return Retry(() => directory.Create(), errorMessage, onFinalFailureAction);
        }

        /// <summary>Deletes the file (nothing to do when it is not there), retrying while it is held.</summary>
        public static FileAccessResult DeleteFile(this FileInfo file, string errorMessage = null, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
        {
            return Retry(() => file.Delete(), errorMessage, onFinalFailureAction);
        }

        /// <summary>Copies the file to the target (replacing it when overwrite is set), retrying while either is held.</summary>
        public static FileAccessResult CopyFile(this FileInfo source, FileInfo target, bool overwrite, string errorMessage = null, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
        {
            return Retry(() => source.CopyTo(target.FullName, overwrite), errorMessage, onFinalFailureAction);
        }

        /// <summary>
        /// (369's note images, moved to and back from the recycle bin): moves the file to the target
        /// (replacing it when overwrite is set), retrying while either is held.
        /// </summary>
        public static FileAccessResult MoveFile(this FileInfo source, FileInfo target, bool overwrite, string errorMessage = null, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
        {
            return Retry(() =>
            {
                if (overwrite && File.Exists(target.FullName))
                    File.Delete(target.FullName);
                source.MoveTo(target.FullName);
            }, errorMessage, onFinalFailureAction);
        }

        /// <summary>
        /// Writes the listed files into a new zip archive at zipFile (419's solution
        /// archive), each under its PathInZip; the archive is opened with PerformActionSafe's retries.
        /// </summary>
        public static FileAccessResult ZipFiles(this FileInfo zipFile, IEnumerable<ZipDefinitionItem> files, string errorMessage = null, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
        {
            return zipFile.PerformActionSafe(stream =>
            {
                using (Zip.CreateArchive(stream, files))
                {
                }
            }, FileMode.Create, FileAccess.ReadWrite, FileShare.None, errorMessage, onFinalFailureAction);
        }

        /// <summary>
        /// (393's legacy web definitions, zipped, unpacked into a folder of the solution): writes each
        /// entry of the zip archive under the folder at its path in the archive; the archive is opened with
        /// PerformActionSafe's retries.
        /// </summary>
        public static FileAccessResult UnZipFilesToDirectory(this FileInfo zipFile, DirectoryInfo directory, string errorMessage = null, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
        {
            return zipFile.PerformActionSafe(stream =>
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                    foreach (var entry in archive.Entries.Where(e => e.Name.Length > 0))
                    {
                        var target = new FileInfo(Path.Combine(directory.FullName, entry.FullName));
                        target.Directory.Create();
                        using (var source = entry.Open())
                        using (var output = target.Create())
                            source.CopyTo(output);
                    }
            }, FileMode.Open, FileAccess.Read, FileShare.Read, errorMessage, onFinalFailureAction);
        }

        /// <summary>
        /// (357's SVG copy in the graphic export): opens the files, each with its mode, access and share and
        /// retrying while it is held, and hands the streams to the action (closed after it); a file that can't be
        /// opened is null in its place. An exception of the action goes to onFinalFailureAction with
        /// ExceptionHandlingOption.Throw and no file (thrown without one).
        /// </summary>
        public static FileAccessResult PerformMultiActionSafe(FileInfo[] files, FileMode[] modes, FileAccess[] accesses, FileShare[] shares, Action<FileStream[]> action,
            string errorMessage = null, Action<ExceptionHandlingOption, FileInfo, Exception> onFinalFailureAction = null)
        {
            var streams = new FileStream[files.Length];
            try
            {
                for (int i = 0; i < files.Length; i++)
                {
                    var index = i;
                    Retry(() => streams[index] = files[index].Open(modes[index], accesses[index], shares[index]), errorMessage, (option, ex) => { });
                }
                action(streams);
                return FileAccessResult.Sucess;
            }
            catch (Exception ex)
            {
                if (onFinalFailureAction == null)
                    throw;
                onFinalFailureAction(ExceptionHandlingOption.Throw, null, ex);
                return FileAccessResult.Abort;
            }
            finally
            {
                foreach (var stream in streams)
                    stream?.Dispose();
            }
        }

        private static FileAccessResult Retry(Action action, string errorMessage, Action<ExceptionHandlingOption, Exception> onFinalFailureAction)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    action();
                    return FileAccessResult.Sucess;
                }
                catch (IOException) when (attempt + 1 < RetryCount)
                {
                    Thread.Sleep(RetryDelay);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    return Fail(errorMessage != null ? new IOException(errorMessage, ex) : ex, onFinalFailureAction);
                }
            }
        }
    }
}
