/*
 * Stores SCADA project data as plain files under one base directory and implements
 * IPersistentStorage with synchronous file I/O returned as completed tasks. A ScadaDataId supplies
 * a relative path, which is joined to the normalized base path. FindFilesAsync turns an id filter
 * into a folder plus a wildcard and maps each match back to a FileKeyAndVariation whose LastChange
 * is the file's UTC write time. LoadFileAsync and DeleteFilesAsync build on that search, while
 * LoadFoundFileAsync and DeleteFoundFilesAsync act on files a caller already found. Project lists
 * and behaviors come from two fixed XML config files, and most operations wrap failures in a
 * generic Exception with the cause as inner exception.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.StatServer.Shared;
using System.IO;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel;

namespace RALROVO.SCADA.Shared.Persistence.Storage.FileSystemStorage
{
    public class ScadaFileSystemPersistentStore : IPersistentStorage
    {
        /// <summary>
        /// Both config paths are relative to the base directory and are resolved through
        /// FullPath(string), so they never pass through FullPathCheck and no folder is created for
        /// them.
        /// </summary>
        public static readonly string ProjectsConfigPath = Path.Combine("cfg", "projects.config");
        public static readonly string ProjectBehaviorsPath = Path.Combine("cfg", "behaviors.config");

        private string m_BasePath;
        private ILogger m_Logger;

        /// <summary>
        /// The class takes no locks, so concurrent callers must serialize access themselves. There
        /// is no version history: each save overwrites the file in place.
        /// </summary>
        public bool IsThreadSafe { get { return false; } }
        public bool HasVersioning { get { return false; } }

        public ScadaFileSystemPersistentStore(
            ILoggerFactory loggerFactory,
            IStatisticsService statisticsService,
            string basePath)
        {
            m_Logger = loggerFactory?.CreateLogger<ScadaFileSystemPersistentStore>();

            // Normalizes the base so it ends in exactly one separator; with / as separator, both
            // /srv/data and /srv/data// become /srv/data/. This matters because FindFilesAsync
            // cuts m_BasePath.Length characters off each enumerated path to get the relative
            // project path. A null basePath throws here.
            m_BasePath = $"{basePath.TrimEnd(Path.DirectorySeparatorChar)}{Path.DirectorySeparatorChar}";
        }


        private string FullPath(string relativePath)
        {
            return Path.Combine(m_BasePath, relativePath);
        }

        /// <summary>
        /// With withFileName false, only the id's directory part is used; FindFilesAsync relies on
        /// this to pick the folder it searches.
        /// </summary>
        private string FullPath(ScadaDataId id, bool withFileName = true)
        {
            return Path.Combine(m_BasePath, id.GetFilePath(withFileName));
        }

        private string FullPathCheck(ScadaDataId id, bool canCreateMissingDirectory)
        {
            return FullPathCheck(id.GetFilePath(), canCreateMissingDirectory);
        }

        /// <summary>
        /// Converts through ScadaDataId, so found-file keys and ids resolve to the same relative
        /// path as the other overloads.
        /// </summary>
        private string FullPathCheck(FileKeyAndVariation fileInfo, bool canCreateMissingDirectory)
        {
            return FullPathCheck(ScadaDataId.FromFileKeyAndVariation(fileInfo), canCreateMissingDirectory);
        }

        /// <summary>
        /// Throws when the base directory is gone, so a save never recreates the storage root. The
        /// file's parent folder is created only when canCreateMissingDirectory is true. Otherwise
        /// the path is returned unchecked, and a missing folder shows up later as
        /// DirectoryNotFoundException, which LoadFoundFileCore treats as a vanished file.
        /// </summary>
        private string FullPathCheck(string relativePath, bool canCreateMissingDirectory)
        {
            if (!Directory.Exists(m_BasePath))
            {
                throw new Exception($"FileStorage base directory doesn't exist: '{m_BasePath}'.");
            }

            string path = FullPath(relativePath);

            string dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                if (canCreateMissingDirectory)
                {
                    try
                    {
                        Directory.CreateDirectory(dir);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"Failed to create directory in FileStorage: '{dir}'.", ex);
                    }
                }
            }

            return path;
        }

        #region IPersistentStorage implementation

        public async Task<CheckStorageResult> CheckStorageAsync()
        {
            Debug.WriteLine($"{nameof(CheckStorageAsync)} called");

            CheckStorageResult result = new CheckStorageResult();

            try
            {
                bool exists = Directory.Exists(m_BasePath);

                // A missing base directory is reported through IsReady false and a message, not an
                // exception. Only unexpected failures throw, and the work is synchronous despite
                // the async signature.
                result.Message = exists ? string.Empty : $"FileStorage base directory not found: '{m_BasePath}'.";
                result.IsReady = exists;

                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception during CheckStorage.", ex);
            }
        }

        public async Task<SaveFileResult> SaveFileAsync(ScadaDataId id, Stream data, SaveFileOptions options = default)
        {
            Debug.WriteLine($"{nameof(SaveFileAsync)} called");

            try
            {
                // Passing true lets a save create missing subfolders under the base, but never the
                // base itself.
                string filePath = FullPathCheck(id, true);

                // FileMode.Create truncates an existing file, so a save fully replaces its
                // content, and a null data stream leaves an empty file.
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    if (data != null)
                    {
                        // Seekable streams are rewound so the whole content is written even if the
                        // caller has already read from them. A non-seekable stream is copied only
                        // from its current position onward.
                        if (data.CanSeek)
                        {
                            data.Position = 0;
                        }

                        await data.CopyToAsync(fs);
                    }
                }

                // The stamped write time is what FindFilesAsync later reports as the variation's
                // LastChange, which LoadFileAsync uses when it falls back to the newest file.
                if (options.LastChange != null)
                {
                    File.SetLastWriteTimeUtc(filePath, (DateTime)options.LastChange);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception during SaveFile.", ex);
            }

            return new SaveFileResult();
        }

        public async Task<LoadFileResult> LoadFileAsync(ScadaDataId id, LoadFileOptions options = default)
        {
            Debug.WriteLine($"{nameof(LoadFileAsync)} called");

            try
            {
                // Blank names are rejected, but the ArgumentException reaches the caller only as
                // the inner exception of the generic wrapper below.
                if (string.IsNullOrWhiteSpace(id.Name))
                {
                    throw new ArgumentException("File name must not be empty.");
                }

                // The id itself serves as the non-recursive search filter, so its name, type and
                // exact-variation flag decide which files compete.
                FindFilesResult fileFindResult = await FindFilesAsync(id);

                LoadFileResult result = new LoadFileResult
                {
                    Exists = fileFindResult.FoundFiles.Count > 0,
                    File = new LoadFileOutput(),
                };

                if (!result.Exists)
                {
                    // A miss still returns the requested key with a null variation, so callers can
                    // see which file was asked for.
                    result.File.FileInfo = new FileKeyAndVariation { Key = id.GetFileKey(), Variation = null };

                    m_Logger?.LogWarning("FileSystemStorage: File not found: '{0}'", id.GetFilePath());
                }
                else
                {
                    if (fileFindResult.FoundFiles.Count == 1)
                    {
                        result.File.FileInfo = fileFindResult.FoundFiles[0];
                    }
                    else // if multiple exist, prefer the requested variation, then the default one, then the most recent one
                    {
                        // Example: a request for variation B with matches b, empty and c picks b
                        // through the case-insensitive match. Without a B match, the empty
                        // (default) variation wins. Only when neither exists is the file with the
                        // latest write time chosen.
                        if (!string.IsNullOrEmpty(id.Variation))
                        {
                            result.File.FileInfo = fileFindResult.FoundFiles.FirstOrDefault(o => o.Variation != null && id.Variation.Equals(o.Variation.Variation, StringComparison.CurrentCultureIgnoreCase));
                        }

                        if (result.File.FileInfo == null)
                        {
                            result.File.FileInfo = fileFindResult.FoundFiles.FirstOrDefault(o => o.Variation != null && o.Variation.Variation == string.Empty);
                        }

                        if (result.File.FileInfo == null)
                        {
                            result.File.FileInfo = fileFindResult.FoundFiles.OrderByDescending(o => o.Variation.LastChange).First();
                        }
                    }

                    // With MetadataOnly set, the file is never read, so the result carries
                    // FileInfo but no stream.
                    if (!options.MetadataOnly)
                    {
                        // load content
                        MemoryStream data = LoadFoundFileCore(result.File.FileInfo);

                        // Exists is recomputed because the file may be deleted between the search
                        // and the read, in which case LoadFoundFileCore returns null.
                        result.Exists = (data != null);
                        result.File.FileStream = data;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception during LoadFile.", ex);
            }
        }

        /// <summary>
        /// Reads a file the caller already located and skips the search. Unlike LoadFileAsync, it
        /// does not wrap exceptions, so a missing base directory or a read error propagates as
        /// thrown.
        /// </summary>
        public async Task<LoadFileResult> LoadFoundFileAsync(FileKeyAndVariation foundFile, LoadFoundFileOptions options = default)
        {
            Debug.WriteLine($"{nameof(LoadFoundFileAsync)} called");

            // load content
            MemoryStream data = LoadFoundFileCore(foundFile);

            LoadFileResult result = new LoadFileResult
            {
                Exists = (data != null),
                File = new LoadFileOutput(),
            };

            result.File.FileStream = data;
            // The returned FileInfo is a new object but shares the caller's Variation instance.
            result.File.FileInfo = new FileKeyAndVariation { Key = foundFile.Key, Variation = foundFile.Variation };

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Reads the whole file into memory, so the returned MemoryStream starts at position 0 and
        /// holds no file handle. Passing false means a read never creates a folder.
        /// </summary>
        private MemoryStream LoadFoundFileCore(FileKeyAndVariation foundFile)
        {
            ScadaDataId dataId = ScadaDataId.FromFileKeyAndVariation(foundFile);

            string filePath = FullPathCheck(dataId.GetFilePath(), false);

            try
            {
                byte[] data = File.ReadAllBytes(filePath);

                return new MemoryStream(data);
            }
            catch (Exception ex)
            {
                // A file or folder that vanished after being found is logged and yields null. Any
                // other failure is rethrown with its original stack.
                if (ex is DirectoryNotFoundException || ex is FileNotFoundException)
                {
                    m_Logger?.LogError("FileSystemStorage: Found file no longer exists: '{0}'", filePath);
                }
                else
                {
                    throw;
                }
            }

            return null;
        }

        public async Task<FindFilesResult> FindFilesAsync(ScadaDataId filter, FindFilesOptions options = default)
        {
            Debug.WriteLine($"{nameof(FindFilesAsync)} called");

            try
            {
                // The search folder comes from the filter's directory part, and the name part
                // becomes the wildcard below.
                string dir = FullPath(filter, false);

                string wildcard;

                // A directory filter matches every file in the folder with *.*, or only files of
                // variation V with *{VariationSeparator}V.* when an exact, non-empty V is
                // requested.
                if (filter.IsDirectory())
                {
                    // variation suffix only when an exact, non-empty variation is requested
                    string varPath = (filter.ExactVariation && !string.IsNullOrEmpty(filter.Variation))
                        ? $"{ScadaDataId.VariationSeparator}{filter.Variation}"
                        : string.Empty;

                    wildcard = $"*{varPath}.*";
                }
                else
                {
                    // if not directory, filter according to name, type and variation
                    string name = (filter.Name == null) ? "*" : filter.Name;
                    string type = (filter.Type == null) ? "*" : filter.Type;
                    string var;

                    // Example with name pump and type xml: exact variation v2 gives
                    // pump{VariationSeparator}v2.xml; an exact empty variation gives pump.xml, the
                    // unvaried file only; a non-exact filter gives pump*.xml, so any variation
                    // suffix matches.
                    if (filter.ExactVariation)
                    {
                        var = string.IsNullOrEmpty(filter.Variation) ? string.Empty : $"{ScadaDataId.VariationSeparator}{filter.Variation}";
                    }
                    else
                    {
                        // no filter on variation
                        var = "*";
                    }

                    wildcard = $"{name}{var}.{type}";
                }

                List<FileKeyAndVariation> result = new List<FileKeyAndVariation>();

                // A missing folder is not an error here: the result is an empty list plus a
                // warning, which LoadFileAsync then reports as not found.
                if (Directory.Exists(dir))
                {
                    foreach (string filePath in Directory.EnumerateFiles(dir, wildcard, options.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    {
                        ScadaDataId dataId;

                        // EnumerateFiles returns paths beginning with dir, which itself begins
                        // with m_BasePath, so cutting that length leaves the project-relative path
                        // the id is parsed from.
                        dataId = ScadaDataId.FromProjectFilePath(filePath.Substring(m_BasePath.Length), false);

                        FileVariation variation = null;

                        // If the write time cannot be read, the file is still listed, but with a
                        // null Variation.
                        try
                        {
                            DateTime lastWriteTime;

                            lastWriteTime = File.GetLastWriteTimeUtc(filePath);

                            variation = new FileVariation
                            {
                                Variation = dataId.Variation,
                                LastChange = lastWriteTime,
                                Packer = FilePacker.None,
                                StorageFileId = null
                            };
                        }
                        catch (IOException) { }

                        FileKeyAndVariation file = new FileKeyAndVariation
                        {
                            Key = dataId.GetFileKey(),
                            Variation = variation
                        };

                        result.Add(file);
                    }
                }
                else
                {
                    m_Logger?.LogWarning("FileSystemStorage: Directory not found: '{0}'", dir);
                }

                FindFilesResult findFilesResult = new FindFilesResult();

                findFilesResult.FoundFiles = await Task.FromResult(result);

                return findFilesResult;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception during FindFiles.", ex);
            }
        }

        public async Task<DeleteFilesResult> DeleteFilesAsync(ScadaDataId filter, DeleteFilesOptions options = default)
        {
            Debug.WriteLine($"{nameof(DeleteFilesAsync)} called");

            try
            {
                // Deletion reuses the search, so the same wildcard rules decide which files go,
                // and Recursive is passed through.
                FindFilesResult filesToDelete = await FindFilesAsync(filter, new FindFilesOptions { Recursive = options.Recursive });

                DeleteFilesResult result = new DeleteFilesResult
                {
                    FoundAndDeletedCount = 0,
                };

                foreach (FileKeyAndVariation foundFile in filesToDelete.FoundFiles)
                {
                    // The path comes from FullPath without FullPathCheck, so deleting never
                    // creates folders.
                    FileInfo fileInfo = new FileInfo(FullPath(ScadaDataId.FromFileKeyAndVariation(foundFile)));

                    // Files already gone by now are skipped and not counted, so the count reflects
                    // actual deletions only. An error midway stops the loop, and earlier deletions
                    // remain done.
                    if (fileInfo.Exists)
                    {
                        fileInfo.Delete();

                        result.FoundAndDeletedCount++;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception during DeleteFiles.", ex);
            }
        }

        public async Task<DeleteFoundFilesResult> DeleteFoundFilesAsync(List<FileKey> foundFiles, DeleteFoundFilesOptions options = default)
        {
            Debug.WriteLine($"{nameof(DeleteFoundFilesAsync)} called");

            try
            {
                DeleteFoundFilesResult result = new DeleteFoundFilesResult
                {
                    DeletedCount = 0,
                };

                foreach (FileKey foundFile in foundFiles)
                {
                    // Each key is paired with a freshly constructed FileVariation rather than a
                    // found one, so the path comes from the key plus that new variation's default
                    // values.
                    FileInfo fileInfo = new FileInfo(FullPath(ScadaDataId.FromFileKeyAndVariation(new FileKeyAndVariation { Key = foundFile, Variation = new FileVariation() })));

                    if (fileInfo.Exists)
                    {
                        fileInfo.Delete();

                        result.DeletedCount++;
                    }
                }

                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception during DeleteFoundFiles.", ex);
            }
        }

        public async Task<ProjectListMessage> LoadProjectsAsync(LoadProjectsOptions options = default)
        {
            Debug.WriteLine($"{nameof(LoadProjectsAsync)} called");

            ProjectCollection projects = null;
            ProjectBehaviors behaviors = null;

            try
            {
                // Resolved through FullPath, so a missing base directory just looks like a missing
                // config file instead of throwing.
                FileInfo projectsFileInfo = new FileInfo(FullPath(ProjectsConfigPath));

                if (projectsFileInfo.Exists)
                {
                    using (FileStream fs = projectsFileInfo.OpenRead())
                    {
                        RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(fs);
                        projects = serializer.ReadRoot<ProjectCollection>(
                            "http://dev.jalmedor.eu/scada/projects",
                            "projects");

                        // The file's UTC write time becomes the data version, as its tick count in
                        // string form, and every project's LastChange. Any edit to the file
                        // changes the version; a save one second later yields a version 10,000,000
                        // ticks higher.
                        DateTime dt = projectsFileInfo.LastWriteTimeUtc;

                        // If ReadRoot yields null, projects stays null and the result carries no
                        // collection.
                        if (projects != null)
                        {
                            projects.DataVersion = dt.Ticks.ToString();
                            foreach (Project project in projects.Projects)
                            {
                                project.LastChange = dt;
                            }
                        }
                    }
                }
                else
                {
                    // A missing projects file yields an empty collection, not an error.
                    projects = new ProjectCollection();

                    m_Logger?.LogWarning("FileSystemStorage: File not found: '{0}'", projectsFileInfo.FullName);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Loading Projects failed.", ex);
            }

            // Behaviors load in their own try block, so the wrapper message tells which of the two
            // files failed.
            try
            {
                FileInfo behaviorsFileInfo = new FileInfo(FullPath(ProjectBehaviorsPath));

                if (behaviorsFileInfo.Exists)
                {
                    using (FileStream fs = behaviorsFileInfo.OpenRead())
                    {
                        RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(fs);
                        behaviors = serializer.ReadRoot<ProjectBehaviors>(
                            "http://dev.jalmedor.eu/scada/project-behaviors",
                            "projectBehaviors");
                    }
                }
                else
                {
                    m_Logger?.LogWarning("FileSystemStorage: File not found: '{0}'", behaviorsFileInfo.FullName);
                }

                // Whether the file is missing or deserializes to null, the result carries a
                // non-null ProjectBehaviors.
                if (behaviors == null)
                {
                    behaviors = new ProjectBehaviors();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Loading Behaviors failed.", ex);
            }

            // With a project id filter, both collections are cropped to that project, and the
            // null-conditional calls skip a null project collection.
            if (options.ProjectIdFilter != null)
            {
                projects?.CropToProject((Guid)options.ProjectIdFilter);
                behaviors?.CropToProject((Guid)options.ProjectIdFilter);
            }

            return await Task.FromResult(new ProjectListMessage { Projects = projects, ProjectBehaviors = behaviors });
        }

        public async Task<string> GetProjectStorageId(Guid projectId)
        {
            Debug.WriteLine($"{nameof(GetProjectStorageId)} called");

            // Returns the same fixed id whatever projectId is passed.
            return await Task.FromResult("FileStorage");
        }

        #endregion
    }
}
