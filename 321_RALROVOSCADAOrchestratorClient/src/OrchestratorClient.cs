/*
 * Wraps an orchestrator server's HTTP API in typed async calls. Most public methods pass their
 * input to the inherited CallAPIMethodAsync with a fixed route string, the shared default common
 * request and the caller's cancellation token, and return the wrapped result unchanged. The status
 * check builds on top of this: the private PingAsync turns one ping reply into connected and ready
 * flags with short and full error texts. CheckStatus then repeats that ping, sleeping between
 * attempts, until the server is ready, the token is cancelled, or after a single attempt when the
 * caller does not ask to wait.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt;
using RALROVO.Core.Rest;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core.Multithreading;
using RALROVO.SCADA.Orchestrator.Shared;
using RALROVO.SCADA.ProjectStorage.Shared;
using Microsoft.Extensions.Logging;
using RALROVO.StatServer.Shared;

namespace RALROVO.SCADA.Orchestrator.Client
{
  /// <summary>
  /// Passes the base URL, logger factory and statistics service to ClientBase, and keeps its own
  /// logger and default request for the methods below.
  /// </summary>
  public class OrchestratorClient : ClientBase
  {
    /// <summary>
    /// Built with a 50 ms time base; CheckStatus waits through it for the caller's check interval
    /// between pings.
    /// </summary>
    private AsyncSleep m_TimeBase50ms;
    /// <summary>
    /// A single sleeper instance held in a field, so every CheckStatus wait on this client,
    /// including overlapping calls, uses the same object.
    /// </summary>
    private AsyncSleep.Sleeper m_Sleeper;
    private ILoggerFactory m_LoggerFactory;
    private ILogger m_Logger;
    /// <summary>
    /// Sent unchanged with every API call; being readonly, it stays fixed for the life of the
    /// client.
    /// </summary>
    private readonly CommonRequest m_DefaultCommonRequest;


    public OrchestratorClient(string serverBaseUrl,
                             ILoggerFactory loggerFactory,
                             StatServer.Shared.IStatisticsService statisticsService,
                             CommonRequest defaultCommonRequest)
      : base(serverBaseUrl, loggerFactory, statisticsService)
    {
      m_LoggerFactory = loggerFactory;
      // The logger stays null when no factory is given, and the logging in CheckStatus uses ?. so
      // a missing factory silences it instead of throwing.
      m_Logger = m_LoggerFactory == null ? null : m_LoggerFactory.CreateLogger<OrchestratorClient>();
      m_TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));
      m_Sleeper = new AsyncSleep.Sleeper();
      m_DefaultCommonRequest = defaultCommonRequest;
    }


    #region General

    /// <summary>
    /// Classifies one ping reply for CheckStatus. Cancellation becomes a result instead of an
    /// exception; other exceptions propagate to the caller.
    /// </summary>
    private async Task<OrchestratorCheckResult> PingAsync(bool log, CancellationToken cancellationToken)
    {
      OrchestratorCheckResult result = new OrchestratorCheckResult();
      try
      {
        PingInput input = new PingInput() { ReadyCheck = true };
        OrchestratorMethodClientResult<PingOutput> r = await CallAPIMethodAsync<PingInput, PingOutput>("ping", input, m_DefaultCommonRequest, cancellationToken);
        // A reply counts as connected when the code is Ok, or when it came from the server even
        // with an error code, because an error answer still proves the server was reached.
        // Example: a Server source with a non-Ok code gives IsConnected true, and readiness then
        // depends on the response.
        result.IsConnected = (r.OrchestratorResultCode == OrchestratorResultCode.Ok) || r.ResultSource == RemoteMethodResultSource.Server;
        // A null response, or one whose IsReady is not true, counts as not ready even when
        // connected.
        result.IsReady = result.IsConnected && (r.Response?.IsReady == true);
        result.PingOutput = r.Response;

        // Neither branch runs when the server is ready, so ErrorMessageShort keeps its default in
        // that case.
        if (!result.IsConnected) result.ErrorMessageShort = "Not connected.";
        else if (!result.IsReady) result.ErrorMessageShort = "Connected but not ready.";
        // The full message is null when ready; otherwise it reads like "Connected but not ready.
        // Server error <code> - <message>", with the result code added only when the source is
        // Server.
        result.ErrorMessageFull = result.IsReady ? null : $"{result.ErrorMessageShort} {r.ResultSource} error{((r.ResultSource == RemoteMethodResultSource.Server) ? " " + r.OrchestratorResultCode.ToString() : "")} - {r.ErrorMessage}";
      }
      catch (Exception ex)
      {
        // A cancelled call returns a fresh result whose connected and ready flags keep their
        // defaults, with the exception text kept as the full message.
        if (ex.IsCanceledException())
        {
          return new OrchestratorCheckResult() { ErrorMessageShort = "Cancelled.", ErrorMessageFull = ex.ToString(), };
        }

        throw ex;
      }

      return result;

    }

    /// <summary>
    /// Never throws: any exception, including one rethrown by PingAsync, is caught below and
    /// reported through the returned result.
    /// </summary>
    public async Task<OrchestratorCheckResult> CheckStatus(bool waitToReadiness, TimeSpan checkInterval, CancellationToken cancellationToken)
    {
      OrchestratorCheckResult result = new OrchestratorCheckResult();

      try
      {
        bool firstCheck = true;
        bool checkAgain;
        
        do
        {
          // Each pass replaces the result, so the caller gets only the outcome of the last ping.
          result = await PingAsync(log: firstCheck, cancellationToken);
          if (result.IsReady == false)
          {
            // The first failed ping logs the full message and later failures log only the short
            // one, which keeps repeated log lines brief; firstCheck changes only after a failure.
            m_Logger?.LogInformation("Ping Orchestrator -> {0}", firstCheck ? result.ErrorMessageFull : result.ErrorMessageShort);
            firstCheck = false;
          }
          // With waitToReadiness false this is always false, so exactly one ping is made.
          // Otherwise the loop ends on readiness or on a cancelled token.
          checkAgain = waitToReadiness && (result.IsReady == false) && (cancellationToken.IsCancellationRequested == false);
          if (checkAgain)
          {
            // The token is not passed to the sleep, so a cancellation that arrives during the wait
            // is only seen after the interval, by the next ping or the next loop check.
            await m_TimeBase50ms.Sleep(m_Sleeper, checkInterval);
          }
        }
        while (checkAgain);
      }
      catch (Exception ex)
      {
        // The result keeps the flags of the last completed ping, or defaults if the first ping
        // threw, and only the messages are overwritten.
        result.ErrorMessageShort = "Internal exception.";
        result.ErrorMessageFull = ex.ToString();
      }

      return result;
    }

    /// <summary>
    /// Public ping that returns the raw wrapped reply with none of the connected or ready
    /// classification; the caller supplies the input.
    /// </summary>
    public async Task<OrchestratorMethodClientResult<PingOutput>> PingAsync(PingInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<PingInput, PingOutput>("ping", input, m_DefaultCommonRequest, cancellationToken);
    }
    #endregion General

    #region Config

    /// <summary>
    /// The config calls come in get and set pairs under "config/&lt;area&gt;/get" and
    /// "config/&lt;area&gt;/set", for the global, SCADA, project storage, structured storage and
    /// cloud areas.
    /// </summary>
    public async Task<OrchestratorMethodClientResult<GetGlobalConfigOutput>> GetGlobalConfigAsync(GetGlobalConfigInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<GetGlobalConfigInput, GetGlobalConfigOutput>("config/global/get", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<SetGlobalConfigOutput>> SetGlobalConfigAsync(SetGlobalConfigInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<SetGlobalConfigInput, SetGlobalConfigOutput>("config/global/set", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<GetScadaConfigsOutput>> GetScadaConfigsAsync(GetScadaConfigsInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<GetScadaConfigsInput, GetScadaConfigsOutput>("config/scada/get", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<SetScadaConfigOutput>> SetScadaConfigAsync(SetScadaConfigInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<SetScadaConfigInput, SetScadaConfigOutput>("config/scada/set", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<GetProjectStorageConfigsOutput>> GetProjectStorageConfigsAsync(GetProjectStorageConfigsInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<GetProjectStorageConfigsInput, GetProjectStorageConfigsOutput>("config/projectstorage/get", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<SetProjectStorageConfigOutput>> SetProjectStorageConfigAsync(SetProjectStorageConfigInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<SetProjectStorageConfigInput, SetProjectStorageConfigOutput>("config/projectstorage/set", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<GetStructuredStorageConfigsOutput>> GetStructuredStorageConfigsAsync(GetStructuredStorageConfigsInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<GetStructuredStorageConfigsInput, GetStructuredStorageConfigsOutput>("config/structuredstorage/get", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<SetStructuredStorageConfigOutput>> SetStructuredStorageConfigAsync(SetStructuredStorageConfigInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<SetStructuredStorageConfigInput, SetStructuredStorageConfigOutput>("config/structuredstorage/set", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<GetCloudConfigOutput>> GetCloudConfigAsync(GetCloudConfigInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<GetCloudConfigInput, GetCloudConfigOutput>("config/cloud/get", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<SetCloudConfigOutput>> SetCloudConfigAsync(SetCloudConfigInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<SetCloudConfigInput, SetCloudConfigOutput>("config/cloud/set", input, m_DefaultCommonRequest, cancellationToken);
    }

    #endregion Config

    #region Info

    /// <summary>
    /// Read-only info routes under "info/", one for each of project storage, SCADA and domain.
    /// </summary>
    public async Task<OrchestratorMethodClientResult<GetProjectStorageInfoOutput>> GetProjectStorageInfoAsync(GetProjectStorageInfoInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<GetProjectStorageInfoInput, GetProjectStorageInfoOutput>("info/projectstorage", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<GetScadaInfoOutput>> GetScadaInfoAsync(GetScadaInfoInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<GetScadaInfoInput, GetScadaInfoOutput>("info/scada", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<GetDomainInfoOutput>> GetDomainInfoAsync(GetDomainInfoInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<GetDomainInfoInput, GetDomainInfoOutput>("info/domain", input, m_DefaultCommonRequest, cancellationToken);
    }

    #endregion Info

    #region Project

    /// <summary>
    /// Project calls map read, create, update and delete onto "project/&lt;action&gt;" routes; read
    /// takes a view input and returns a list type.
    /// </summary>
    public async Task<OrchestratorMethodClientResult<ProjectMessageListByOrchestrator>> ReadProjectsAsync(ReadProjectsViewInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<ReadProjectsViewInput, ProjectMessageListByOrchestrator>("project/read", input, m_DefaultCommonRequest, cancellationToken);
    }
    public async Task<OrchestratorMethodClientResult<CreateProjectByOrchestratorOutput>> CreateProjectAsync(CreateProjectByOrchestratorInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<CreateProjectByOrchestratorInput, CreateProjectByOrchestratorOutput>("project/create", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<UpdateProjectOutput>> UpdateProjectAsync(UpdateProjectInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<UpdateProjectInput, UpdateProjectOutput>("project/update", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<DeleteProjectOutput>> DeleteProjectAsync(DeleteProjectInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<DeleteProjectInput, DeleteProjectOutput>("project/delete", input, m_DefaultCommonRequest, cancellationToken);
    }

    #endregion Project

    #region File

    /// <summary>
    /// Sends the input to the "file/changes" route and returns the wrapped reply as is.
    /// </summary>
    public async Task<OrchestratorMethodClientResult<GetPSFileChangesOutput>> GetFileChangesAsync(GetPSFileChangesInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<GetPSFileChangesInput, GetPSFileChangesOutput>("file/changes", input, m_DefaultCommonRequest, cancellationToken);
    }

    #endregion File

    #region Quotas

    /// <summary>
    /// Quota calls share the "quota/" prefix, with routes for registering definitions, reading
    /// quotas, setting limits and updating a domain's current value.
    /// </summary>
    public async Task<OrchestratorMethodClientResult<RegisterQuotaDefinitionsOutput>> RegisterQuotaDefinitionsAsync(RegisterQuotaDefinitionsInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<RegisterQuotaDefinitionsInput, RegisterQuotaDefinitionsOutput>("quota/register", input, m_DefaultCommonRequest, cancellationToken);
    }
    
    public async Task<OrchestratorMethodClientResult<GetQuotasOutput>> GetQuotasAsync(GetQuotasInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<GetQuotasInput, GetQuotasOutput>("quota/get", input, m_DefaultCommonRequest, cancellationToken);
    }

    public async Task<OrchestratorMethodClientResult<SetQuotaLimitsOutput>> SetQuotaLimitsAsync(SetQuotaLimitsInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<SetQuotaLimitsInput, SetQuotaLimitsOutput>("quota/set/limit", input, m_DefaultCommonRequest, cancellationToken);
    }

    /// <summary>
    /// Uses the deepest route in this client, "quota/update/domain/current"; like the others, it
    /// adds nothing beyond the route and the default request.
    /// </summary>
    public async Task<OrchestratorMethodClientResult<UpdateDomainQuotaCurrentOutput>> UpdateDomainQuotaCurrentAsync(UpdateDomainQuotaCurrentInput input, CancellationToken cancellationToken = default)
    {
      return await CallAPIMethodAsync<UpdateDomainQuotaCurrentInput, UpdateDomainQuotaCurrentOutput>("quota/update/domain/current", input, m_DefaultCommonRequest, cancellationToken);
    }

    #endregion Quotas

  }
}
