/*
 * Deploys a device's web content to a PLC over the Sscp client. The task entry point checks the
 * "web" deploy flag and the hardware web capability, then logs in. It prepares a working
 * directory: either the device's definition folder as it is, or a temporary copy with files
 * gzipped where allowed. After the memory constraints pass, every non-hidden file is streamed to a
 * path under /d/web, and the remote web directory is cleared once, just before the first file goes
 * out. Progress, errors and the final result are reported through TaskInstance.Current.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.Drivers.SscpClient;
using RALROVO.ApplicationModel;
using RALROVO.Drivers.SscpParser;
using System.IO;
using System.IO.Compression;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.AppCore;
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    // The library's Core (its Gettext), not the HMI base's RALROVO.SharkPLC.IDE.Core
    using Core = RALROVO.Core;

    public static class DeployTaskWeb
    {
        private const int MAX_FILE_PATH_LENGTH = 31;
        /// <summary>
        /// Remote root put in front of every uploaded file's relative path; ValidateFileName
        /// accepts only names that start with it followed by a slash.
        /// </summary>
        public const string WEB_PREFIX = "/d/web";
        /// <summary>
        /// Suffix added to compressed copies; CanBeZipped refuses files that already end with it,
        /// so nothing is compressed twice.
        /// </summary>
        private const string GZIP_EXT = ".gz";

        /// <summary>
        /// Matched by substring against the whole path, so any file whose path contains one of
        /// these names is copied uncompressed even when gzip export is on.
        /// </summary>
        private static HashSet<string> m_NonGzippableFiles = new HashSet<string> { "webconfig.json", "credentials.cfg" };

        /// <summary>
        /// The platform argument is not consulted. For example, webDirectory "C:\w" and file
        /// "C:\w\a.html" give "/d/web/a.html", which passes, while an untrimmed "C:\w\" would give
        /// "/d/weba.html", which fails with a translated detail.
        /// </summary>
        private static bool ValidateFileName(IControllerPlatform platform, string name, out string errorDetail)
        {
            errorDetail = string.Empty;
            if (name.StartsWith($"{WEB_PREFIX}/"))
                return true;

            errorDetail = Core.Gettext.GT._("Bad file location on target platform");
            return false;
        }

        /// <summary>
        /// Assumes filename begins with webDirectory: that prefix is cut off, backslashes become
        /// forward slashes, and WEB_PREFIX goes in front, so "C:\w\img\x.png" becomes
        /// "/d/web/img/x.png".
        /// </summary>
        private static string ConvertToRemoteName(string webDirectory, string filename)
        {
            string s = filename.Substring(webDirectory.Length);
            s = s.Replace('\\', '/');
            return WEB_PREFIX + s;
        }

        /// <summary>
        /// Drops every file where some path component below the prefix starts with a dot, such as
        /// "\.git\config". Only the part after the prefix is checked, so a dot folder above the web
        /// root does not exclude everything. Callers pass trimmed prefixes, so the rest starts with
        /// a separator and top-level dot files are caught as well.
        /// </summary>
        internal static string[] RemoveHiddenFiles(string pathPrefix, string[] files)
        {
            int pathPrefixLen = String.IsNullOrEmpty(pathPrefix) ? 0 : pathPrefix.Length;      // include trailing \ or /
            return files.Where(i =>
            {
                string x = i.Remove(0, pathPrefixLen);
                return !x.Contains("\\.") && !x.Contains("/.");
            }).ToArray();
        }

        /// <summary>
        /// Reads the whole file into memory from its start and rewinds the copy, so the consumer
        /// can send it from position 0 after the file lock is released.
        /// </summary>
        private static MemoryStream CreateStreamToSend(Item plc, FileStream fs)
        {
            var stm = new MemoryStream((int)fs.Length);

            fs.Position = 0;
            fs.CopyTo(stm);
            stm.Position = 0;

            return stm;
        }

        /// <summary>
        /// Creates the output directory first. Compresses only when CanBeZipped allows it and the
        /// relative name is shorter than the limit, or the limit is negative (the default -1 means
        /// no limit). With a limit of 31, "css\site.css" (12 chars) is written as "site.css.gz",
        /// while a name of 31 or more characters is copied uncompressed under its own name.
        /// </summary>
        internal static void CopyStreamAndCompressIfCan(Stream srcStream, string srcRelativeFilename, string outputFullFilename, int maxFilenameLength)
        {
            FileAccessLock.CreateDirectory(new DirectoryInfo(Path.GetDirectoryName(outputFullFilename)));

            if (CanBeZipped(outputFullFilename) && (srcRelativeFilename.Length < maxFilenameLength || maxFilenameLength < 0))
            {
                // compressed file
                outputFullFilename += GZIP_EXT;
                // Disposing the GZipStream flushes the compressed data and closes the file created
                // by File.Create.
                using (var gzipStream = new GZipStream(File.Create(outputFullFilename), CompressionMode.Compress))
                {
                    srcStream.CopyTo(gzipStream);
                }
            }
            else
            {
                // uncompressed file
                using (Stream stream = File.Create(outputFullFilename))
                {
                    srcStream.CopyTo(stream);
                }
            }
        }

        /// <summary>
        /// Returns "" when no directory can be derived: no template and no DefinitionDirectory
        /// value, or a template without a TargetTemplate. temporaryPath is set only in the gzip
        /// branch, telling the caller to delete the returned directory after the upload.
        /// </summary>
        internal static string PrepareWebWorkingDirectory(Item device, bool useGzipExport, int maxFilenameLength, out bool temporaryPath)
        {
            string webFolder = Definitions.ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(device);

            var templ = SolutionModel.ControllerPropertiesWebEditor.DeviceTemplate.Get(device);
            temporaryPath = false;
            string ret = "";
            if (templ == null)
            {
                string potentialExistingWorkingFolder = SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory.Get(device);
                // Without a template, the stored folder is taken relative to the definition stream
                // directory if that combined path exists; otherwise it is used as given. The
                // trailing separator is trimmed so ConvertToRemoteName keeps the leading slash.
                if (!string.IsNullOrEmpty(potentialExistingWorkingFolder))
                {
                    string absPath = webFolder + Path.DirectorySeparatorChar + potentialExistingWorkingFolder;
                    if (Directory.Exists(absPath))
                        potentialExistingWorkingFolder = absPath;
                    if (potentialExistingWorkingFolder.EndsWith("\\") || potentialExistingWorkingFolder.EndsWith("/"))
                        potentialExistingWorkingFolder = potentialExistingWorkingFolder.Substring(0, potentialExistingWorkingFolder.Length - 1);
                    ret = potentialExistingWorkingFolder;
                }
            }
            else
            {
                var currTemplateInfo = templ.TargetTemplate;
                if (currTemplateInfo != null)
                {
                    var desiredWorkingFolder = SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory.Get(device);
                    // Only null falls back to the template-derived path, with slashes turned into
                    // backslashes; an empty stored value is kept, which makes the path the
                    // definition directory itself.
                    if (desiredWorkingFolder == null)
                        desiredWorkingFolder = currTemplateInfo.CreateRelativeWorkingDirectoryPath(device).Replace("/", "\\");

                    if (!useGzipExport)
                    {
                        var relDir = webFolder + Path.DirectorySeparatorChar + desiredWorkingFolder;
                        if (relDir.EndsWith("\\") || relDir.EndsWith("/"))
                            relDir = relDir.Substring(0, relDir.Length - 1);
                        ret = relDir;
                    }
                    else
                    {
                        temporaryPath = true;
                        // The shared "hmi" temp directory is wiped and recreated on each call, so
                        // files left by an earlier export, or by a run that failed before cleanup,
                        // are never uploaded.
                        var tempDir = new DirectoryInfo(Path.Combine(PathNames.SolutionTempPath.FullName, "hmi"));
                        if (tempDir.Exists)
                            FileAccessLock.DeleteDirectory(tempDir);
                        FileAccessLock.CreateDirectory(tempDir);

                        string relDir = webFolder + Path.DirectorySeparatorChar + desiredWorkingFolder;
                        if (relDir.EndsWith("\\") || relDir.EndsWith("/"))
                            relDir = relDir.Substring(0, relDir.Length - 1);
                        ret = tempDir.FullName;

                        // Directory.GetFiles throws DirectoryNotFoundException, an IOException, if
                        // the source folder is missing; the task entry point catches it as an
                        // IOException.
                        var files = RemoveHiddenFiles(relDir, Directory.GetFiles(relDir, "*", SearchOption.AllDirectories));
                        for (int i = 0; i < files.Length; i++)
                        {
                            // The +1 skips the separator after relDir; relDir has its trailing
                            // separator trimmed above, as in the non-gzip branch.
                            var relFn = files[i].Substring(relDir.Length + 1);
                            var newFn = Path.Combine(ret, relFn);

                            using (Stream stmSrc = File.Open(files[i], FileMode.Open, FileAccess.Read))
                            {
                                // The relative name is passed for the length check, so the limit
                                // applies to the path below the web root, not to the temp path.
                                CopyStreamAndCompressIfCan(stmSrc, relFn, newFn, maxFilenameLength);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Rejects names that already end in ".gz", whatever their case, and names containing an
        /// entry of m_NonGzippableFiles.
        /// </summary>
        private static bool CanBeZipped(string fileName)
        {
            if (fileName.EndsWith(GZIP_EXT, StringComparison.InvariantCultureIgnoreCase))
                return false;
            if (m_NonGzippableFiles.FirstOrDefault(i => fileName.Contains(i)) != null)
                return false;
            return true;
        }

        /// <summary>
        /// Iterator method: nothing runs until it is enumerated. A null or empty directory yields
        /// nothing. The first pass stops at the first invalid remote name, emits an error and
        /// yields no files at all.
        /// </summary>
        internal static IEnumerable<FileToUploadInfo> GetFilesToUpload(Item plc, UploadItemsKind uploadItems, string webDirectory)
        {
            if (webDirectory == null)
                yield break;
            if (webDirectory == "")
                yield break;

            IControllerPlatform platform = PlatformsManager.Current.Get(plc);
            bool uploadOk = true;
            var files = RemoveHiddenFiles(webDirectory, Directory.GetFiles(webDirectory, "*", SearchOption.AllDirectories));
            for (int i = 0; i < files.Length && uploadOk; i++)
            {
                var remoteName = ConvertToRemoteName(webDirectory, files[i]);
                if (!ValidateFileName(platform, remoteName, out var errorDetail))
                {
                    DeployTask.EmitError(plc, null, Core.Gettext.SH.Format(Core.Gettext.GT._("Web upload: file '{0}' is invalid. {1}."), files[i], errorDetail));
                    uploadOk = false;
                }
            }
            if (uploadOk)
            {
                // Second pass: each file is loaded under FileAccessLock. If the callback receives
                // no stream, the file is skipped with no error.
                for (int i = 0; i < files.Length; i++)
                {
                    var remoteName = ConvertToRemoteName(webDirectory, files[i]);

                    MemoryStream streamToSend = null;
                    try
                    {
                        FileAccessLock.PerformActionSafe(new FileInfo(files[i]),
                            fs =>
                            {
                                if (fs != null)
                                    streamToSend = CreateStreamToSend(plc, fs);
                            });
                        if (streamToSend != null)
                        {
                            var ftui = new FileToUploadInfo
                            {
                                FileContent = streamToSend,
                                LocalName = files[i],
                                RemoteName = remoteName
                            };
                            // The finally block disposes this stream when the consumer asks for
                            // the next item, or when a foreach ends early and disposes the
                            // enumerator. FileContent must therefore be fully used before the loop
                            // moves on.
                            yield return ftui;
                        }
                    }
                    finally
                    {
                        if (streamToSend != null)
                        {
                            streamToSend.Dispose();
                            streamToSend = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Capped at 99.9 so that only the success path of the task shows 100. The percentage is
        /// rounded up for display, and userData is the local file name passed to SendData.
        /// </summary>
        internal static void ProgressStatus(object sender, double percent, object userData)
        {
            var task = TaskInstance.Current;
            if (task != null)
            {
                task.CompletionStatus = Math.Min(99.9, percent);
                task.OperationStatus = Core.Gettext.SH.Format(Core.Gettext.GT._("Uploading file: {0} % transferred ({1})"), Math.Ceiling(percent), userData != null ? (string)userData : string.Empty);
            }
        }

        /// <summary>
        /// InsufficientSpace gets its own message, other Sscp errors report the file name and error
        /// code, and any other exception reports its message. The task is always marked Failed at
        /// 99.9, and the result is always false, which callers store in executionOk. Unlike
        /// ProgressStatus, this assumes a current task exists.
        /// </summary>
        internal static bool EmitErrorResult(Item plc, string fileName, Exception exc)
        {
            if (exc is SscpErrorException)
            {
                var sscpErr = exc as SscpErrorException;
                if (sscpErr.ErrorCode == ErrorCodes.InsufficientSpace)
                {
                    DeployTask.EmitError(plc, null, Core.Gettext.GT._("Insufficient space on target PLC while web upload."));
                }
                else
                {
                    DeployTask.EmitError(plc, null, Core.Gettext.GT._("Failed to upload file '{0}' ({1})"), fileName, sscpErr.ErrorCode.ToString());
                }
            }
            else
            {
                DeployTask.EmitError(plc, null, Core.Gettext.GT._("Failed to upload web: '{0}'"), exc.Message);
            }
            TaskInstance.Current.OperationStatus = exc.Message;
            TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
            TaskInstance.Current.CompletionStatus = 99.9;
            return false;
        }

        /// <summary>
        /// Runs only when the "web" deploy flag is set. If the device does not report the web
        /// capability as 1, the task is marked succeeded at 100 without connecting.
        /// </summary>
        [TaskAttribute("DeployUploadWeb", "RALROVO.SharkPLC.IDE.Definitions.UploadControllerNonImage")]
        static private void UploadImageFinishedImpl(UploadTaskParameters param)
        {
            // Always All, so the clear-old-content step runs before the first upload.
            UploadItemsKind uploadItems = UploadItemsKind.All;

            if (param.DeployPlatforms.TryGetValue("web", false))
            {
                DeployTask.EmitTrace(param.Device, Core.Gettext.GT._("Deploy Web to PLC"));

                var executionOk = true;
                var hwCaps = TerminalProperties.HwCapabilities.Get(param.Device);
                if (hwCaps != null && hwCaps.TryGetValue("capabilities.hmi.web.available", 0) == 1)
                {
                    TaskInstance.Current.OperationStatus = Core.Gettext.GT._("Uploading");
                    TaskInstance.Current.CompletionStatus = 0;

                    SharkClient<byte> clientInstance = null;
                    byte sessionID;
                    try
                    {
                        clientInstance = ConnectionParametersGroup.CreateClientAndLogin(param.Device, out sessionID);

                        // ShOW progress
                        clientInstance.OperationProgress += ProgressStatus;
                        // Each file upload can take up to 90 seconds per system command before
                        // timing out.
                        clientInstance.TimeoutForSystemCommandExecution = TimeSpan.FromSeconds(90.0);

                        // Gzip is used unless the disablegzip capability is nonzero. A missing
                        // maxfilenamelength gives -1, which means no length limit for compression.
                        var useGzipExport = hwCaps.TryGetValue("capabilities.hmi.web.disablegzip", 0) == 0;
                        var maxFilenameLength = hwCaps.TryGetValue("capabilities.memory.web.maxfilenamelength", -1);
                        bool temporaryPath;

                        var workingDirectory = PrepareWebWorkingDirectory(param.Device, useGzipExport, maxFilenameLength, out temporaryPath);
                        // If the directory is empty or the memory check fails, no files are sent,
                        // executionOk stays true, and execution goes on to logout.
                        if (!String.IsNullOrEmpty(workingDirectory) && DeployTaskUploadGraphicsHmi.ValidateMemoryUploadConstraints(param.Device, workingDirectory, DeployPlatformsWebEditor.WebPlatform))
                        {
                            var filesToUpload = GetFilesToUpload(param.Device, uploadItems, workingDirectory);
                            bool performDelete = true;
                            // Enumeration drives the validation pass, so when any remote name is
                            // invalid the loop body never runs and the remote directory is not
                            // cleared.
                            foreach (var fileToUpload in filesToUpload)
                            {
                                // Clearing happens inside the loop, so the remote web directory is
                                // wiped only when at least one file is about to be sent.
                                if (performDelete && uploadItems == UploadItemsKind.All)
                                {
                                    TaskInstance.Current.OperationStatus = Core.Gettext.GT._("Clearing old content");
                                    // The 90-second system command timeout is saved and shortened
                                    // to 30 seconds for the clear, then restored for the uploads.
                                    var originalTimeout = clientInstance.TimeoutForSystemCommandExecution;
                                    clientInstance.ChangeTimeouts(TimeSpan.FromSeconds(30.0), TimeSpan.FromSeconds(30.0));
                                    clientInstance.TimeoutForSystemCommandExecution = TimeSpan.FromSeconds(30.0);

                                    clientInstance.ClearDirectory(sessionID, KnownDirectoryId.Web);

                                    clientInstance.TimeoutForSystemCommandExecution = originalTimeout;
                                    performDelete = false;
                                }
                                try
                                {
                                    DeployTask.EmitPhase(param.Device, Core.Gettext.SH.Format(Core.Gettext.GT._("Uploading '{0}'"), fileToUpload.LocalName));
                                    clientInstance.SendData(
                                        sessionID: sessionID,
                                        stream: fileToUpload.FileContent,
                                        name: fileToUpload.RemoteName,
                                        fileLength: (uint)fileToUpload.FileContent.Length,
                                        dateTime: DateTime.UtcNow,
                                        token: CommandContext.CurrentToken,
                                        userData: fileToUpload.LocalName);
                                }
                                catch (SscpErrorException err)
                                {
                                    executionOk = EmitErrorResult(param.Device, fileToUpload.LocalName, err);
                                    // The break disposes the iterator, which frees the current
                                    // in-memory stream; logout still runs afterwards.
                                    break;      // quit deploying
                                }
                            }
                        }
                        // Logout and temp cleanup run only on the exception-free path; a leftover
                        // temp directory is wiped by the next PrepareWebWorkingDirectory call.
                        clientInstance.Logout(sessionID);

                        if (temporaryPath)
                            FileAccessLock.DeleteDirectory(new DirectoryInfo(workingDirectory));
                    }
                    catch (SscpErrorException exErr)
                    {
                        // Catches failures from login, the clear step, or working-directory
                        // preparation; no single file is involved, so the file name is empty.
                        executionOk = EmitErrorResult(param.Device, "", exErr);
                    }
                    catch (IOException exIO)
                    {
                        executionOk = EmitErrorResult(param.Device, "", exIO);
                    }
                    finally
                    {
                        // clientInstance stays null when CreateClientAndLogin throws, so there is
                        // nothing to detach or disconnect.
                        if (clientInstance != null)
                        {
                            clientInstance.OperationProgress -= ProgressStatus;
                            clientInstance.Disconnect();
                        }
                    }
                    // Success is reported only if no error handler ran; otherwise the Failed state
                    // set by EmitErrorResult stays.
                    if (executionOk)
                    {
                        DeployTask.EmitPhase(param.Device, Core.Gettext.GT._("Web upload succeeded"));
                        TaskInstance.Current.OperationStatus = Core.Gettext.GT._("Web upload succeeded");
                        TaskInstance.Current.OperationResult = TaskOperationResult.Succeeded;
                        TaskInstance.Current.CompletionStatus = 100;
                    }
                }
                else
                {
                    TaskInstance.Current.CompletionStatus = 100;
                    TaskInstance.Current.OperationResult = TaskOperationResult.Succeeded;
                }
            }
        }
    }
}
