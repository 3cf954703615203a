#define SCADA_ST__LOCK_AT_SAVE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.StatServer.Shared;


namespace RALROVO.SCADA.Shared.Persistence.Storage.FileSystemStorage
{
  /// <summary>
  /// File-backed storage rooted at one base folder. It reports itself as neither thread-safe nor
  /// versioning, so callers must serialise access and expect every save to overwrite.
  /// </summary>
  public class ScadaFileSystemPersistentStore : IPersistentStorage
  {
    /// <summary>
    /// Both config paths are relative to the base folder and are resolved through FullPath, not
    /// FullPathCheck, so a missing base folder shows up as a missing file rather than an exception.
    /// </summary>
    public static readonly string ProjectsConfigPath = "cfg\\projects.config";
    public static readonly string ProjectBehaviorsPath = "cfg\\behaviors.config";


    private String m_BasePath;

    // Backups behavior: NOT thread-squre, NOT versioning


    public bool IsThreadSafe
    {
      get { return false; }
    }

    public bool HasVersioning
    {
      get { return false; }
    }

    #region statistics

    public void InitStatistics(StatServerClient statServerClient, string statServerName,
      ContextData[] statContextData)
    {
    }

    #endregion statistics


    #region constructor / init / check / destory

    public ScadaFileSystemPersistentStore(string basePath)
    {
      // Trimming and then appending exactly one separator lets "C:\data", "C:\data\" and
      // "C:\data\\" all become "C:\data\". FindFilesAsync relies on this, because it cuts found
      // paths by m_BasePath.Length to get the relative id.
      m_BasePath = basePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
    }

    #endregion constructor / init / check / destory


    #region Implementation of IPersistentStorageAsync

    /// <summary>
    /// Calculates the full path from a relative filesystem path. No special checks are done, only the combination.
    /// </summary>
    private string FullPath(string relativePath)
    {
      return Path.Combine(m_BasePath, relativePath);
    }

    /// <summary>
    /// Calculates the full path from a ScadaDataId. No special checks are done, only the combination.
    /// </summary>
    private string FullPath(ScadaDataId id, bool withFileName = true)
    {
      return Path.Combine(m_BasePath, id.GetFilePath(withFileName, false));
    }

    /// <summary>
    /// Calculates the full path from a ScadaDataId do check existence of base directory and create missing directories.
    /// </summary>
    private string FullPathCheck(ScadaDataId id, bool canCreateMissingDirectory)
    {
      return FullPathCheck(id.GetFilePath(true, false), canCreateMissingDirectory);
    }

    /// <summary>
    /// Calculates the full path from a FileKeyAndVariation do check existence of base directory and create missing directories.
    /// </summary>
    private string FullPathCheck(FileKeyAndVariation fileInfo, bool canCreateMissingDirectory)
    {
      return FullPathCheck(ScadaDataId.FromFileKeyAndVariation(fileInfo), canCreateMissingDirectory);
    }

    /// <summary>
    /// Calculates the full path from a relative filesystem path  do check existence of base directory and create missing directories.
    /// </summary>
    private string FullPathCheck(string relativePath, bool canCreateMissingDirectory)
    {
      // The base folder itself is never created here. Only the subdirectories below it may be
      // created, so a wrong base path fails loudly instead of building a new tree.
      if (!Directory.Exists(m_BasePath))
      {
        throw new Exception(string.Format("FileStorage base directory doesn't exist: '{0}'.", m_BasePath));
      }

      var fullPath = FullPath(relativePath);
      var directory = Path.GetDirectoryName(fullPath);
      if (!Directory.Exists(directory))
      {
        // When creation is not allowed, the missing directory is tolerated and the full path is
        // still returned. The later file access then reports the problem.
        if (canCreateMissingDirectory)
        {
          try
          {
            Directory.CreateDirectory(directory);
          }
          catch (Exception ex)
          {
            throw new Exception(string.Format("Failed to create directory in FileStorage: '{0}'.", directory), ex);
          }
        }
      }

      return fullPath;
    }

    /// <summary>
    /// Checks whether the persistent storage is ready
    /// </summary>
    /// <returns>
    /// <see cref="Task" /> that is resolved with <see cref="CheckStorageResult" />
    /// </returns>
    public async Task<CheckStorageResult> CheckStorageAsync()
    {
      try
      {
        CheckStorageResult result = new CheckStorageResult();
        bool ready = Directory.Exists(m_BasePath);
        result.Message = ready ? string.Empty : string.Format("FileStorage base directory not found: '{0}'.", m_BasePath);
        result.IsReady = ready;

        return await Task.FromResult(result);
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during CheckStorage.", ex);
      }
    }

    /// <summary>
    /// Save a file.
    /// </summary>
    /// <param name="id"><see cref="String"/> with the file name.
    /// Note, that the variation part of the name is NOT used!
    /// Use <see cref="SaveFileOptions.FileVariationName"/> instead for wrinting the filevariation name!
    /// </param>
    /// <param name="options">Additional options for saving a file.
    /// See <see cref="SaveFileOptions"/> for additional details.
    /// </param>
    /// <returns><see cref="System.Threading.Tasks.Task"/> wrapping an <see cref="SaveFileResult"/></returns>
    public async Task<SaveFileResult> SaveFileAsync(ScadaDataId id, Stream data, SaveFileOptions options = default(SaveFileOptions))
    {
      try
      {
        // Missing subdirectories are created on save. FileMode.Create truncates an existing file,
        // so a save always replaces the whole file.
        var filePath = FullPathCheck(id, true);
        using (var fs = new FileStream(filePath, FileMode.Create))
        {
          // A null stream still produces an empty file, and still gets the timestamp below.
          if (data != null)
          {
            if (data.CanSeek) // avoid exceptions for streams that can't seek
              data.Position = 0;
            await data.CopyToAsync(fs);
          }
        }

        // The write time is set after the stream is closed. Setting it inside the using block
        // would be overwritten when the close flushes the data.
        if (options.LastChange != null)
        {
          File.SetLastWriteTimeUtc(filePath, options.LastChange.Value);
        }

        return new SaveFileResult();
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during SaveFile.", ex);
      }
    }


    /// <summary>
    /// Try to find and load a file.
    /// </summary>
    /// <param name="fileName">The name of the file that should be loaded.
    /// Note, that the variation part of the name is NOT used!
    /// Use <see cref="LoadFileOptions.PreferedVariationFiltering"/> instead for describing the file variation that should be preferred when multiple files with the same name but different variations exist!
    /// </param>
    /// <param name="options">Additional options for loading a file.
    /// See <see cref="LoadFileOptions"/> for additional details.
    /// </param>
    /// <returns><see cref="System.Threading.Tasks.Task"/> wrapping an <see cref="LoadFileResult"/></returns>
    public async Task<LoadFileResult> LoadFileAsync(ScadaDataId id, LoadFileOptions options = default(LoadFileOptions))
    {
      try
      {
        if (string.IsNullOrWhiteSpace(id.Name))
        {
          throw new ArgumentException("File name must not be empty.");
        }

        // The lookup uses the whole id, including its variation and ExactVariation flags, so the
        // candidates depend on how FindFilesAsync builds its mask.
        var response = await FindFilesAsync(id);
        LoadFileResult result;
        result.Exists = response.FoundFiles.Count > 0;
        result.File = new LoadFileOutput();

        if (!result.Exists)
        {
          result.File.FileInfo = new FileKeyAndVariation
          {
            Key = id.GetFileKey(),
            Variation = null
          };

          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
            "FileSystemStorage: File not found: '{0}'", id.GetFilePath(true, false));
        }
        else
        {
          if (response.FoundFiles.Count == 1)
          {
            result.File.FileInfo = response.FoundFiles[0];
          }
          else
          {
            // When several files match, selection falls through three steps: the exact variation
            // (case-insensitive), then the master variation with an empty string, then the newest
            // by write time.
            if (!string.IsNullOrEmpty(id.Variation)) // Select exact variation
            {
              result.File.FileInfo =
                response.FoundFiles.FirstOrDefault(o =>
                  o.Variation != null && id.Variation.Equals(o.Variation.Variation, StringComparison.CurrentCultureIgnoreCase));
            }

            if (result.File.FileInfo == null) // Select master
            {
              result.File.FileInfo =
                response.FoundFiles.FirstOrDefault(o =>
                  o.Variation != null && o.Variation.Variation == String.Empty);
            }

            if (result.File.FileInfo == null) // Select newest
            {
              // This step assumes every candidate has a Variation. A file whose metadata could not
              // be read in FindFilesAsync has a null Variation and would throw here.
              result.File.FileInfo = response.FoundFiles.OrderByDescending(o => o.Variation.LastChange).First();
            }
          }

          if (!options.MetadataOnly) // Load the file content
          {
            var stream = LoadFoundFileCore(result.File.FileInfo);
            // A file that vanished between the find and the read gives a null stream, and Exists
            // is reset to false instead of raising an exception.
            result.Exists = stream != null;
            result.File.FileStream = stream;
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
    /// Load a file when the metadata are already available (e.g. when the file was found with <see cref="FindFilesAsync"/>).
    /// </summary>
    /// <param name="foundFile"><see cref="FoundFile"/> with the full metadata of the file that should be loaded.
    /// </param>
    /// <returns><see cref="System.Threading.Tasks.Task"/> wrapping an <see cref="LoadFileResult"/></returns>
    public async Task<LoadFileResult> LoadFoundFileAsync(FileKeyAndVariation foundFile, LoadFoundFileOptions options = default(LoadFoundFileOptions))
    {
      var stream = LoadFoundFileCore(foundFile);

      LoadFileResult result;
      result.Exists = stream != null;
      result.File = new LoadFileOutput();
      result.File.FileStream = stream;
      result.File.FileInfo = new FileKeyAndVariation { Key = foundFile.Key, Variation = foundFile.Variation };
      return await Task.FromResult(result);
    }

    private MemoryStream LoadFoundFileCore(FileKeyAndVariation foundFile)
    {
      var dataId = ScadaDataId.FromFileKeyAndVariation(foundFile);
      // Passing false means no directory is created for a read. A missing directory then surfaces
      // as DirectoryNotFoundException and is handled below.
      var fullPath = FullPathCheck(ScadaDataId.FromFileKeyAndVariation(foundFile).GetFilePath(true, false), false);
      try
      {
        return new MemoryStream(File.ReadAllBytes(fullPath));
      }
      catch (Exception e)
      {
        // Only "gone" errors are downgraded to a warning with a null result. Access or sharing
        // errors still propagate to the caller.
        if (e is DirectoryNotFoundException || e is FileNotFoundException)
        {
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
            "FileSystemStorage: Found file no longer exists: '{0}'", fullPath);
        }
        else
        {
          throw;
        }
      }

      return null;
    }

    /// <summary>
    /// Find files matching a given filter.
    /// </summary>
    /// <param name="filter">The want-to-be-found files name filter.
    /// Note that the file (variation) name can be a wildcard (*).
    /// But it can not be missing completely!
    /// </param>
    /// <param name="options">Additional options for finding files.
    /// See <see cref="FindFilesOptions"/> for additional details.
    /// </param>
    /// <returns><see cref="System.Threading.Tasks.Task"/> wrapping an <see cref="FindFilesResult"/></returns>
    /// <exception cref="InvalidOperationException">Thrown when the filter has a wildcard in the path part of
    ///  the file name (e.g. <code>*\filename.txt</code>)</exception>
    /// <exception cref="IOException">Please see <see cref="Directory.EnumerateFiles(string)"/> for additional details.</exception>
    public async Task<FindFilesResult> FindFilesAsync(ScadaDataId filter, FindFilesOptions options = default(FindFilesOptions))
    {
      try
      {
        var filterDir = FullPath(filter, false);

        var hasSearchWildcards = false;
        if (filter.ExactVariation == false)
        {
          // When the variation is not exact, a non-empty variation counts as a wildcard search.
          hasSearchWildcards = !string.IsNullOrEmpty(filter.Variation);
        }

        string filterMask;
        if (filter.IsDirectory())
        {
          // A directory filter lists every file in it. The variation is narrowed only when an
          // exact, non-empty variation is given. For example, variation "A" gives the mask "*" +
          // separator + "A.*".
          var variationPart = (filter.ExactVariation && !string.IsNullOrEmpty(filter.Variation))
            ? ScadaDataId.VariationSeparator + filter.Variation
            : string.Empty;
          filterMask = $"*{variationPart}.*";
        }
        else
        {
          var nameStart = filter.Name == null ? "*" : filter.Name;
          var nameType = filter.Type == null ? "*" : filter.Type;
          // A non-exact variation becomes "*", so for a filter named "main" of type "xml" the mask
          // "main*.xml" matches the master and every variation. The mask can also match other names
          // that start with "main"; those are skipped when enumerating below.
          var nameVariation = filter.ExactVariation
            ? (string.IsNullOrEmpty(filter.Variation)
              ? string.Empty
              : ScadaDataId.VariationSeparator + filter.Variation)
            : "*";
          filterMask = $"{nameStart}{nameVariation}.{nameType}";
        }

        var foundFiles = new List<FileKeyAndVariation>();

        if (Directory.Exists(filterDir))
        {
          foreach (var foundFilePath in Directory.EnumerateFiles(filterDir, filterMask,
            options.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
          {
            // The substring assumes every enumerated path starts with m_BasePath, which holds
            // because filterDir is built from it.
            var fileDataId = ScadaDataId.FromProjectFilePath(foundFilePath.Substring(m_BasePath.Length), false);
            if (!filter.IsDirectory() && !filter.ExactVariation && filter.Name != null
                && filter.Name.IndexOfAny(new[] { '*', '?' }) < 0
                && !string.Equals(fileDataId.Name, filter.Name, StringComparison.OrdinalIgnoreCase))
            {
              continue;
            }
            FileVariation variation = null;
            try
            {
              var fileTime = File.GetLastWriteTimeUtc(foundFilePath);
              variation = new FileVariation
              {
                Variation = fileDataId.Variation,
                LastChange = fileTime,
                Packer = FilePacker.None,
                StorageFileId = null
              };
            }
            catch (IOException ex)
            {
              // Ignore the files metadata if it can't be found (e.g. the file was deleted after finding it)
            }
            
            // A missing directory is not an error: it yields an empty list and a warning.
            var v = new FileKeyAndVariation
            {
              Key = fileDataId.GetFileKey(),
              Variation = variation
            };

            foundFiles.Add(v);
          }
        }
        else
        {
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
            "FileSystemStorage: Directory not found: '{0}'", filterDir);
        }

        return new FindFilesResult { FoundFiles = await Task.FromResult(foundFiles) };
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during FindFiles.", ex);
      }
    }

    /// <summary>
    /// Delete files.
    /// </summary>
    /// <param name="filter">The to-be-deleted files name filter.
    /// Note that the file (variation) name can be a wildcard (*).
    /// But it can not be missing completely!
    /// </param>
    /// <param name="options">Additional options for finding files.
    /// See <see cref="DeleteFilesOptions"/> for additional details.
    /// </param>
    /// <returns><see cref="System.Threading.Tasks.Task"/> wrapping an <see cref="DeleteFilesResult"/></returns>
    /// <exception cref="InvalidOperationException">Thrown when the filter has a wildcard in the path part of
    /// the file name (e.g. <code>*\filename.txt</code>)</exception>
    /// <exception cref="IOException">Please see <see cref="Directory.EnumerateFiles(string)"/> for additional details.</exception>
    public async Task<DeleteFilesResult> DeleteFilesAsync(ScadaDataId filter, DeleteFilesOptions options = default)
    {
      try
      {
        // Deletion goes through FindFilesAsync, so wildcard rules and recursion are the same as
        // for a find. The existence check below skips files that disappeared in the meantime.
        var result = await FindFilesAsync(filter, new FindFilesOptions()
        {
          Recursive = options.Recursive
        });

        DeleteFilesResult ret;
        ret.FoundAndDeletedCount = 0;

        foreach (var f in result.FoundFiles)
        {
          var s = ScadaDataId.FromFileKeyAndVariation(f);
          var file = new FileInfo(FullPath(s, true));
          if (file.Exists)
          {
            file.Delete();
            ret.FoundAndDeletedCount++;
          }
        }

        return ret;
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during DeleteFiles.", ex);
      }
    }

    /// <summary>
    /// Delete files that where already found, e.g. wiht <see cref="FindFilesAsync(ScadaDataId, FindFilesOptions)"/>.
    /// The given variations will be deleted, but the other versions will be kept.
    /// </summary>
    /// <param name="foundFiles">The to-be-deleted file (variations).
    /// </param>
    /// <param name="options">Additional options for finding files.
    /// See <see cref="DeleteFoundFilesOptions"/> for additional details.
    /// </param>
    /// <returns><see cref="System.Threading.Tasks.Task"/> wrapping an <see cref="DeleteFilesResult"/></returns>
    /// <exception cref="InvalidOperationException">Thrown when the filter has a wildcard in the path part of
    /// the file name (e.g. <code>*\filename.txt</code>)</exception>
    /// <exception cref="IOException">Please see <see cref="Directory.EnumerateFiles(string)"/> for additional details.</exception>
    public async Task<DeleteFoundFilesResult> DeleteFoundFilesAsync(List<FileKey> foundFiles, DeleteFoundFilesOptions options = default)
    {
      try
      {
        DeleteFoundFilesResult ret;
        ret.DeletedCount = 0;

        foreach (var foundFile in foundFiles)
        {
          var f = new FileKeyAndVariation
          {
            Key = foundFile,
            Variation = new FileVariation()
          };

          var s = ScadaDataId.FromFileKeyAndVariation(f);
          var file = new FileInfo(FullPath(s, true));
          if (file.Exists)
          {
            file.Delete();
            ret.DeletedCount++;
          }
        }
        return await Task.FromResult(ret);
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during DeleteFoundFiles.", ex);
      }
    }


    /// <summary>
    /// Load the project collection and behaviors.
    /// </summary>
    /// <returns><see cref="System.Threading.Tasks.Task"/> wrapping an <see cref="ProjectListMessage"/></returns>
    public async Task<ProjectListMessage> LoadProjectsAsync(LoadProjectsOptions options = default)
    {
      ProjectCollection projects = null;
      try
      {
        var f = new FileInfo(FullPath(ProjectsConfigPath));
        if (f.Exists)
        {
          using (var stream = f.OpenRead())
          {
            var serializer = new RalrovoXmlSerializer(stream);
            // A missing projects file gives an empty collection, not null. A file that
            // deserialises to null leaves projects null.
            projects = serializer.ReadRoot<ProjectCollection>("http://dev.vendor.example/scada/projects", "projects");

            // Datenversion aus Datei-Timestamp setzen: Änderung an Projektdaten == Datendatei ändert sich == zeitstempel ändert sich
            var fileTimestamp = f.LastWriteTimeUtc;
            if (projects != null)
              projects.DataVersion = fileTimestamp.Ticks.ToString();
          }
        }
        else
        {
          projects = new ProjectCollection();
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
            "FileSystemStorage: File not found: '{0}'", f.FullName);
        }
      }
      catch (Exception ex)
      {
        throw new Exception("Loading Projects failed.", ex);
      }

      ProjectBehaviors projectBehaviors = null;
      try
      {
        var f = new FileInfo(FullPath(ProjectBehaviorsPath));
        if (f.Exists)
        {
          using (var stream = f.OpenRead())
          {
            var serializer = new RalrovoXmlSerializer(stream);
            projectBehaviors = serializer.ReadRoot<ProjectBehaviors>("http://dev.vendor.example/scada/project-behaviors", "projectBehaviors");
          }
        }
        else
        {
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
            "FileSystemStorage: File not found: '{0}'", f.FullName);
        }

        // A missing or empty behaviours file always ends up as an empty, non-null set of
        // behaviours.
        if (projectBehaviors == null)
        {
          projectBehaviors = new ProjectBehaviors();
        }
      }
      catch (Exception ex)
      {
        throw new Exception("Loading Behaviors failed.", ex);
      }

      // Cropping happens after both files are fully loaded, so a bad entry for any project still
      // makes the whole load fail.
      if (options.ProjectIdFilter != null)
      {
        if (projects != null)
          projects.CropToProject(options.ProjectIdFilter.Value);
        if (projectBehaviors != null)
          projectBehaviors.CropToProject(options.ProjectIdFilter.Value);
      }

      return await Task.FromResult(new ProjectListMessage
      {
        Projects = projects, ProjectBehaviors = projectBehaviors
      });
    }

    /// <inheritdoc cref="INetworkPersistence"/>
    public async Task<string> GetProjectStorageId(Guid projectId)
    {
      // Every project shares the same fixed storage id, because all of them live in this one
      // folder tree.
      return await Task.FromResult("FileStorage");
    }

    #endregion Implementation of IPersistentStorageAsync
  }
}
