/*
 * Implements persistent storage by turning each file and project request into a call on a project
 * storage client. The client is built once in the constructor and tagged with this SCADA
 * instance's id. Connect keeps calling CheckStorageAsync until a ping reports ready or the
 * connection timeout passes. The file methods build an input object from the data id and options
 * and send it with a cancellation token made from the optional timeout. They turn non-OK result
 * codes into exceptions, except that a missing record on a load returns Exists = false.
 */
using RALROVO.Core.Logging;
using RALROVO.SCADA.Orchestrator.Shared;
using RALROVO.SCADA.ProjectStorage.Client;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.ProjectStorage;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.StatServer.Shared;
using RALROVO.Core.Rest.RemoteData;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using RALROVO.Core.License;
using RALROVO.Core.Extensions;
using RALROVO.SCADA.Server.Kernel;
using Microsoft.Extensions.Configuration;

namespace RALROVO.SCADA.Server.ProjectStorage
 {
  // a client of the project storage web/rest service
  public class ProjectStorage : IPersistentStorage
  {
		#region IPersistentStorage Members

    public bool IsThreadSafe => true;
    public bool HasVersioning => true;

    /// <summary>
    /// Builds the statistics service from the monitoring config section alone, under the name
    /// "Scada". The stat server client, name and context data are not read here.
    /// </summary>
    public void InitStatistics(IConfigurationSection monitoringConfigSection, StatServerClient statServerClient, string statServerName, ContextData[] statContextData)
    {
      m_StatisticsService = StatisticsService.Init(monitoringConfigSection, "Scada", ScadaServerTraceSource.LoggerFactory);
    }

    #endregion

    /// <summary>
    /// A null projectStorageInfo is rejected at once. A null kernel is allowed: the client then
    /// gets a null logger factory and statistics service, and project loading falls back to a
    /// getter that returns null.
    /// </summary>
    public ProjectStorage(KernelImplementation kernel, string scadaServerInstanceId, ProjectStorageInfo projectStorageInfo, TimeSpan connectionTimeout)
    {
      if (projectStorageInfo == null)
        throw new ArgumentNullException("projectStorageInfo");

      m_ScadaServerInstanceId = scadaServerInstanceId;
      m_ProjectStorageInfo = projectStorageInfo;
      m_ConnectionTimeout = connectionTimeout;
      m_KernelImplementation = kernel;

      CommonRequest commonRequest = new CommonRequest(
        sourceType: "SCADA",
        sourceId: m_ScadaServerInstanceId
      );

      m_Client = new ProjectStorageClient(projectStorageInfo.AccessUrl, projectStorageInfo.Id, kernel?.LoggerFactory, kernel?.StatisticsService, commonRequest);

      // Extensions are stored without a dot and compared ignoring case, so an id of type "JPG" or
      // "Png" matches. Files with these types are saved unpacked.
      m_UncompresableFileExts = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
      m_UncompresableFileExts.Add("jpg");
      m_UncompresableFileExts.Add("jpeg");
      m_UncompresableFileExts.Add("png");
      m_UncompresableFileExts.Add("gif");
    }

    /// <summary>
    /// At least one ping is made even with a zero timeout. There is no pause between attempts, but
    /// each ping can take up to 5 s before it counts as a timeout. A failure other than
    /// cancellation is thrown out of CheckStorageAsync and ends the loop.
    /// </summary>
    public async Task<bool> Connect()
    {
      DateTime connectionStart = DateTime.UtcNow;
      bool isReady = false;

      do
      {
        CheckStorageResult csr = await CheckStorageAsync();
        isReady = csr.IsReady;
      } 
      while (!isReady && (DateTime.UtcNow - connectionStart) < m_ConnectionTimeout);

      return isReady;
    }

		#region IPersistentStorage Members

    /// <summary>
    /// Unknown or missing extensions get client-side packing. Only the listed image types are left
    /// unpacked.
    /// </summary>
    private FilePacker GetPackerByFileExt(string fileExt)
    {
      if (m_UncompresableFileExts != null && m_UncompresableFileExts.Contains(fileExt))
        return FilePacker.None;
      
      return FilePacker.Client;
    }

    /// <summary>
    /// With no timeout, the returned token never cancels, so the call waits as long as the client
    /// does.
    /// </summary>
    private CancellationToken CreateCancellationToken(TimeSpan? timeout)
    {
      if (timeout.HasValue)
      {
        CancellationTokenSource cts = new CancellationTokenSource(timeout.Value);
        return cts.Token;
      }
      else
      {
        return new CancellationToken();
      }
    }


    /// <summary>
    /// Ready only when the result code is OK and the response says IsReady true. A 5-second
    /// cancellation turns into IsReady false with the message "timeout" instead of an exception.
    /// Any other exception is wrapped and thrown.
    /// </summary>
    public async Task<CheckStorageResult> CheckStorageAsync()
    {
      CheckStorageResult retVal = new CheckStorageResult();

      try
      {
        PingInput req = new PingInput { ReadyCheck = true };
        CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        ProjectStorageMethodClientResult<PingOutput> res = await m_Client.PingAsync(req, cts.Token);

        retVal.IsReady = (res.ProjectStorageResultCode == ProjectStorageResultCode.OK && res.Response.IsReady == true);

        // Logs at Verbose when ready and at Warning otherwise. The readiness suffix is added only
        // for an OK code, since only then is the response read.
        ScadaServerTraceSource.Engine.TraceEvent(retVal.IsReady ? TraceEventType.Verbose : TraceEventType.Warning, 0, "Ping ProjectStorage[{0}] -> {1}{2}", m_ProjectStorageInfo.Id, res.ProjectStorageResultCode,
                                                                                                                                                                (res.ProjectStorageResultCode == ProjectStorageResultCode.OK)
                                                                                                                                                                                    ? ((res.Response.IsReady == true) ? " - service is ready" : " - service is NOT ready!")
                                                                                                                                                                                    : "");

        retVal.Message = res.ErrorMessage;

        if (retVal.IsReady)
        {
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "ProjectStorage[{0}] is ready.", m_ProjectStorageInfo.Id);
        }
      }
      catch (Exception ex)
      {
        if (ExceptionHelper.IsCanceledException(ex))
        {
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Ping ProjectStorage[{0}] -> timeout", m_ProjectStorageInfo.Id);
          retVal.IsReady = false;
          retVal.Message = "timeout";
        }
        else
        {
          throw new Exception("Exception during CheckStorage.", ex);
        }
      }

      return retVal;
    }


    /// <summary>
    /// Example: if options give no Packer and id.Type is "png", the packer is None and the
    /// algorithm stays at its default. If id.Type is "xml", it is Client with GZip, unless
    /// PackerAlg is set.
    /// </summary>
    public async Task<SaveFileResult> SaveFileAsync(ScadaDataId id, Stream data, SaveFileOptions options = new SaveFileOptions())
    {
      try
      {
        FilePacker packer = (options.Packer.HasValue) ? options.Packer.Value : GetPackerByFileExt(id.Type);
        FilePackerAlg packerAlg = (packer == FilePacker.Client) ? ((options.PackerAlg.HasValue) ? options.PackerAlg.Value : FilePackerAlg.GZip)
                                                               : default(FilePackerAlg);

        // The file key comes from the data id; LoadFileAsync builds its lookup key the same way.
        FileKey fileKey = id.GetFileKey();

        // A seekable stream is rewound so the whole content is sent even if it was read before. A
        // non-seekable stream is sent from wherever it currently stands.
        if (data.CanSeek)
          data.Position = 0;

        // LastChange defaults to the current UTC time when the options leave it unset.
        SaveFileInput req = new SaveFileInput
        {
          Mode = options.Mode,
          Packer = packer,
          PackerAlg = packerAlg,
          Key = fileKey,
          Variation = id.Variation,
          Author = options.Author,
          FileData = data,
          LastChange = (options.LastChange.HasValue) ? options.LastChange.Value : DateTime.UtcNow,
          VacuumParams = options.VacuumParams
        };

        ProjectStorageMethodClientResult<SaveFileOutput> res = await m_Client.SaveFileAsync(req, CreateCancellationToken(options.Timeout));

        // A non-OK code becomes an exception that carries the result text. The catch below wraps
        // it too, so callers always see "Exception during SaveFile." with the cause inside.
        if (res.ProjectStorageResultCode != ProjectStorageResultCode.OK)
          throw new Exception(res.ToString());

        return new SaveFileResult();
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during SaveFile.", ex);
      }
    }


    /// <summary>
    /// A blank file name is rejected before any call and comes out wrapped like the other errors. A
    /// missing record is not an error: Exists is false, FileInfo holds the requested key with a
    /// null variation, and no stream is set.
    /// </summary>
    public async Task<LoadFileResult> LoadFileAsync(ScadaDataId id, LoadFileOptions options = new LoadFileOptions())
    {
      try
      {
        if (String.IsNullOrWhiteSpace(id.Name))
          throw new ArgumentException("File name must not be empty.");

        LoadFileInput req = new LoadFileInput
        {
          KeyFilter = id.GetFileKey(),
          Variation = id.Variation,
          ExactVariation = id.ExactVariation,
        };

        ProjectStorageMethodClientResult<LoadFileOutput> res = await m_Client.LoadFileAsync(req, CreateCancellationToken(options.Timeout));

        LoadFileResult retVal = new LoadFileResult();
        retVal.File = new LoadFileOutput();

        // Any code other than RecordNotFound or OK is thrown.
        if (res.ProjectStorageResultCode == ProjectStorageResultCode.Storage_RecordNotFound)
        {
          retVal.Exists = false;
          retVal.File.FileInfo = new FileKeyAndVariation { Key = req.KeyFilter, Variation = null };

          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "ProjectStorage[{0}]: File not found: '{1}'", m_ProjectStorageInfo.Id, id.GetFilePath(true, false));
        }
        else if (res.ProjectStorageResultCode == ProjectStorageResultCode.OK)
        {
          retVal.Exists = true;
          retVal.File.FileInfo = res.Response.FileInfo;
          retVal.File.FileStream = res.Response.FileStream;
        }
        else
        {
          throw new Exception(res.ToString());
        }

        return retVal;
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during LoadFile.", ex);
      }
    }

    /// <summary>
    /// The stored file is found by the StorageFileId, packer and algorithm taken from Variation, so
    /// a null foundFile or a null Variation is rejected. When the file is found, the given
    /// foundFile itself is returned as FileInfo.
    /// </summary>
    public async Task<LoadFileResult> LoadFoundFileAsync(FileKeyAndVariation foundFile, LoadFoundFileOptions options = new LoadFoundFileOptions())
    {
      try
      {
        if (foundFile?.Variation == null)
          throw new ArgumentException("FoundFile.Variation cannot be null.");

        LoadFoundFileInput req = new LoadFoundFileInput
        {
          Packer = foundFile.Variation.Packer,
          PackerAlg = foundFile.Variation.PackerAlg,
          StorageFileId = foundFile.Variation.StorageFileId,
          AllowedEncoding = null
        };

        ProjectStorageMethodClientResult<LoadFoundFileOutput> res = await m_Client.LoadFoundFileAsync(req, CreateCancellationToken(options.Timeout));

        LoadFileResult retVal = new LoadFileResult();
        retVal.File = new LoadFileOutput();

        if (res.ProjectStorageResultCode == ProjectStorageResultCode.Storage_RecordNotFound)
        {
          retVal.Exists = false;
          // When not found, the key and variation that were asked for are echoed back with Exists
          // false.
          retVal.File.FileInfo = new FileKeyAndVariation { Key = foundFile.Key, Variation = foundFile.Variation };
          
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "ProjectStorage[{0}]: File not found: '{1}'", m_ProjectStorageInfo.Id, foundFile);
        }
        else if (res.ProjectStorageResultCode == ProjectStorageResultCode.OK)
        {
          retVal.Exists = true;
          retVal.File.FileInfo = foundFile;
          retVal.File.FileStream = res.Response.FileStream;
        }
        else
        {
          throw new Exception(res.ToString());
        }

        return retVal;
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during LoadFoundFile.", ex);
      }
    }



    /// <summary>
    /// The variation filter is sent only when ExactVariation is set; otherwise all variations
    /// match. A non-recursive search sets ExactParents.
    /// </summary>
    public async Task<FindFilesResult> FindFilesAsync(ScadaDataId filter, FindFilesOptions options = new FindFilesOptions())
    {
      try
      {
        FindFilesInput req = new FindFilesInput
        {
          KeyFilter = filter.GetFileKey(),
          VariationFilter = filter.ExactVariation ? filter.Variation : null,
          ExactParents = !options.Recursive,
          FindAlsoDeletedFiles = options.FindAlsoDeletedFiles
        };

        ProjectStorageMethodClientResult<FindFilesOutput> res = await m_Client.FindFilesAsync(req, CreateCancellationToken(options.Timeout));

        if (res.ProjectStorageResultCode != ProjectStorageResultCode.OK)
          throw new Exception(res.ToString());

        return new FindFilesResult { FoundFiles = res.Response.FoundFiles };
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during FindFiles.", ex);
      }
    }

    /// <summary>
    /// Unlike FindFilesAsync, the variation is always sent, and ExactVariation is passed as its own
    /// flag. The count of files found and deleted comes from the response.
    /// </summary>
    public async Task<DeleteFilesResult> DeleteFilesAsync(ScadaDataId filter, DeleteFilesOptions options = new DeleteFilesOptions())
    {
      try
      {
        DeleteFilesInput req = new DeleteFilesInput
        {
          KeyFilter = filter.GetFileKey(),
          VariationFilter = filter.Variation,
          ExactParents = !options.Recursive,
          ExactVariation = filter.ExactVariation,
          Author = options.Author,
          VacuumParams = options.VacuumParams
        };

        ProjectStorageMethodClientResult<DeleteFilesOutput> res = await m_Client.DeleteFilesAsync(req, CreateCancellationToken(options.Timeout));

        if (res.ProjectStorageResultCode != ProjectStorageResultCode.OK)
          throw new Exception(res.ToString());

        return new DeleteFilesResult { FoundAndDeletedCount = res.Response.FoundAndDeletedCount };
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during DeleteFiles.", ex);
      }
    }

    /// <summary>
    /// The keys are sent as they are, along with the author and vacuum settings from the options.
    /// </summary>
    public async Task<DeleteFoundFilesResult> DeleteFoundFilesAsync(List<FileKey> foundFiles, DeleteFoundFilesOptions options = new DeleteFoundFilesOptions())
    {
      try
      {
        DeleteFoundFilesInput req = new DeleteFoundFilesInput
        {
          Files = foundFiles,
          Author = options.Author,
          VacuumParams = options.VacuumParams
        };

        ProjectStorageMethodClientResult<DeleteFoundFilesOutput> res = await m_Client.DeleteFoundFilesAsync(req, CreateCancellationToken(options.Timeout));

        if (res.ProjectStorageResultCode != ProjectStorageResultCode.OK)
          throw new Exception(res.ToString());

        return new DeleteFoundFilesResult { DeletedCount = res.Response.DeletedCount };
      }
      catch (Exception ex)
      {
        throw new Exception("Exception during DeleteFoundFiles.", ex);
      }
    }

    /// <summary>
    /// Not wrapped like the file methods, so a failure here comes out as the client's own exception
    /// or as the "Loading projects error." message. Only enabled projects for this instance id are
    /// requested. A single project id filter is sent only when one is given; otherwise the id
    /// filter is null.
    /// </summary>
    public async Task<ProjectListMessage> LoadProjectsAsync(LoadProjectsOptions options = new LoadProjectsOptions())
    {
      ReadProjectsInput req = new ReadProjectsInput
      {
        ProjectIdsFilter = (options.ProjectIdFilter.HasValue) ? new List<Guid>() { options.ProjectIdFilter.Value } : null,
        EnabledFilter = true,
        ScadaServerExecIdFilter = m_ScadaServerInstanceId
      };

      ProjectStorageMethodClientResult<ReadProjectsOutput> res = await m_Client.ReadProjectsAsync(req, CreateCancellationToken(options.Timeout));

      if (res.ProjectStorageResultCode != ProjectStorageResultCode.OK)
        throw new Exception(string.Format("Loading projects error. {0}", res));

      // With no kernel, the getter returns null for every project id.
      Func<Guid, string> projectGetter = m_KernelImplementation?.CreateProjectGetter(p => p.Domain) ?? (id => null);
      return ProjectStorageConverters.ConvertProjectList(res.Response.Projects, projectGetter);
    }

    /// <summary>
    /// Every project id gets the single storage id this object was built with.
    /// </summary>
    public async Task<string> GetProjectStorageId(Guid projectId)
    {
      return await Task.FromResult(m_ProjectStorageInfo.Id);
    }

    #endregion

    private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    private string m_ScadaServerInstanceId;

    private ProjectStorageInfo m_ProjectStorageInfo;
    /// <summary>
    /// Upper bound for the retry loop in Connect.
    /// </summary>
    private TimeSpan m_ConnectionTimeout;

    private ProjectStorageClient m_Client;

    private HashSet<string> m_UncompresableFileExts;

    private IStatisticsService m_StatisticsService;
    private KernelImplementation m_KernelImplementation;
  }
}
