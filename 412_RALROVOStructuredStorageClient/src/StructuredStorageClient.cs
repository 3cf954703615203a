/*
 * Gives callers one StructuredStorage API that talks either to a remote server over HTTP or to an
 * in-process SQLite engine. The constructor picks the backend once, from the URL scheme. Each
 * public operation checks which backend exists: it sends the input to a REST path through
 * ClientBase, or wraps the matching SqliteStorage call in CallLocalEngineMethodAsync. That wrapper
 * runs a background cycle at most once per clock second, turns exceptions into result codes and
 * logs the start and end of the call. CheckStatus uses the private ping to report connection and
 * readiness, and can keep polling until the store is ready.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.StructuredStorage.Shared;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Logging;
using RALROVO.StructuredStorage.Engine.Sqlite;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.StructuredStorage.Engine;
using RALROVO.Core.Extensions;

namespace RALROVO.StructuredStorage.Client;

/// <summary>
/// Клиент работы с StructuredStorage.
/// </summary>
public class StructuredStorageClient : IStructuredStorageClient, IDisposable
{
    /// <summary>
    /// Shared time base for the retry wait in CheckStatus; every wait goes through this instance
    /// together with m_Sleeper.
    /// </summary>
    private AsyncSleep m_TimeBase50ms;
    private AsyncSleep.Sleeper m_Sleeper;
    private ILoggerFactory m_LoggerFactory;
    private ILogger m_Logger;
    private SSSchemaDef m_Schema;
    /// <summary>
    /// The constructor sets exactly one of m_HttpClientBase and m_LocalStorage, and every method
    /// dispatches on whether m_HttpClientBase is null; local mode is the fallback when it is null.
    /// </summary>
    private ClientBase? m_HttpClientBase;
    private SqliteStorage? m_LocalStorage;
    /// <summary>
    /// Holds the seconds component (0 to 59) of the UTC time of the last local background cycle; it
    /// starts at 0, so a first local call made during second 0 skips the cycle.
    /// </summary>
    private volatile int m_LastProcessCycleSeconds;

    /// <param name="schema">Schema parameters</param>
    /// <param name="serverBaseUrl">Url in form of 'scheme://host' or 'scheme://host/base' for client/server architecture or 'file:///full_path' path to local sqlite database for all-in-one architecture.</param>
    /// <param name="serverId">Application id used for access to StructuredStorage</param>
    /// <param name="timeoutInMiliseconds">Timeout value for HttpClient. If negative then HttpClient timeout will be infinite.</param>
    public StructuredStorageClient(SSSchemaDef schema, string serverBaseUrl, string serverId, ILoggerFactory loggerFactory, IStatisticsService statisticsService, bool logLocalStorageDetailsIfUsed = false, int timeoutInMiliseconds = 30_000)
    {
        m_Schema = schema;
        // Throws UriFormatException for a relative or malformed URL before any backend is chosen.
        var baseUri = new Uri(serverBaseUrl);
        //
        if (baseUri.Scheme == "http" || baseUri.Scheme == "https")
        {
            m_HttpClientBase = new ClientBase(baseUri.AbsoluteUri, serverId, loggerFactory, statisticsService, timeoutInMiliseconds);
        }
        else if (baseUri.Scheme == "file")
        {
            try
            {
                // The result is discarded; the call only checks that the local path can form a
                // FileInfo (a bad path format makes it throw), and the file does not need to exist
                // yet.
                new FileInfo(baseUri.LocalPath);
            }
            catch (Exception e)
            {
                throw new StructuredStorageException(e, "Valid and accessible file path of local filesystem sqlite database is expected.");
            }
            // Engine logging is switched off unless logLocalStorageDetailsIfUsed is true, while
            // this client still logs through its own logger; the connection string opens the
            // SQLite file in WAL journal mode.
            m_LocalStorage = new SqliteStorage($"Data Source={baseUri.LocalPath};Version=3;journal mode=WAL", logLocalStorageDetailsIfUsed ? loggerFactory : null, statisticsService,
                clientSideMode: true, maxConcurrentDML: null, tableLockInactivityTimeout: null, transactionInactivityTimeout: null, sendConcurrentDbConnectionsAction: null);
        }
        else
        {
            throw new StructuredStorageException("Unsupported scheme '{0}' in serverBaseUrl '{1}'.", baseUri.Scheme, serverBaseUrl);
        }
        //
        m_LoggerFactory = loggerFactory;
        // Created only after a backend was set up, so a constructor that throws never builds a
        // logger; loggerFactory may be null, and every later log call uses ?. to allow that.
        m_Logger = m_LoggerFactory?.CreateLogger<StructuredStorageClient>();
        m_TimeBase50ms = new(TimeSpan.FromMilliseconds(50));
        m_Sleeper = new AsyncSleep.Sleeper();
    }

    /// <summary>
    /// Sends a ready-check ping to whichever backend is active and turns the reply into a check
    /// result; only cancellation is caught here, and any other exception reaches CheckStatus.
    /// </summary>
    async Task<StructuredStorageCheckResult> PingAsync(bool log, CancellationToken cancellationToken)
    {
        var checkResult = new StructuredStorageCheckResult();

        try
        {
            var pingReq = new PingInput { ReadyCheck = true };
            var resp = m_HttpClientBase switch
            {
                not null => await m_HttpClientBase.CallAPIMethodAsync<PingInput, PingOutput>("ping", pingReq, cancellationToken),
                _ => await CallLocalEngineMethodAsync<PingInput, PingOutput>
                (
                    "StrStor", "PingAsync", pingReq, cancellationToken,
                    async scope => new PingOutput { CurrentTimeUTC = DateTime.UtcNow, IsReady = await m_LocalStorage!.PingAsync(cancellationToken, scope) }
                ),
            };

            // A nonzero code still counts as connected in remote mode when Source is Server,
            // because the server must have answered. In local mode the wrapper marks every failure
            // as Server, so only code 0 counts there.
            checkResult.IsConnected = resp.Result.StructuredStorageCode == 0 || (m_HttpClientBase != null && resp.Result.Source == StructuredStorageResultSource.Server);
            // Example: the server replies with code 5 and Data null, so IsConnected is true and
            // IsReady is false, and the short message becomes "Connected but not ready.".
            checkResult.IsReady = checkResult.IsConnected && resp.Data?.IsReady == true;
            checkResult.PingOutput = resp.Data;

            if (!checkResult.IsConnected)
            {
                checkResult.ErrorMessageShort = "Not connected.";
            }
            else if (!checkResult.IsReady)
            {
                checkResult.ErrorMessageShort = "Connected but not ready.";
            }

            // On code 0 the full message is just the short one; otherwise the source, code and
            // message of the reply are added, so the first warning in CheckStatus carries them.
            if (resp.Result.StructuredStorageCode == 0)
            {
                checkResult.ErrorMessageFull = checkResult.IsReady ? null : checkResult.ErrorMessageShort;
            }
            else
            {
                checkResult.ErrorMessageFull = checkResult.IsReady ? null : $"{checkResult.ErrorMessageShort} (Source:{resp.Result.Source}, Code:{resp.Result.StructuredStorageCode.ToString()}, Message:{resp.Result.ErrorMessage})";
            }
        }
        catch (Exception e) when (e.IsCanceledException())
        {
            // A fresh result is returned, so IsConnected and IsReady keep their defaults even if
            // the ping got far enough to set them.
            return new StructuredStorageCheckResult
            {
                ErrorMessageShort = "Cancelled.",
                ErrorMessageFull = e.ToString(),
            };
        }
        return checkResult;
    }

    /// <summary>
    /// With waitToReadiness false it makes one ping; otherwise it pings again after every
    /// checkInterval until the store is ready or the token is cancelled.
    /// </summary>
    public async Task<StructuredStorageCheckResult> CheckStatus(bool waitToReadiness, TimeSpan checkInterval, CancellationToken cancellationToken)
    {
        var structuredStorageCheckResult = new StructuredStorageCheckResult();
        try
        {
            // The first failure logs the detailed message, and later failures log only the short
            // one, so a long wait does not repeat the same details.
            bool log = true;
            bool retry;
            do
            {
                structuredStorageCheckResult = await PingAsync(log, cancellationToken);
                if (!structuredStorageCheckResult.IsReady)
                {
                    m_Logger?.LogWarning("Ping StructuredStorage -> {0}", log ? structuredStorageCheckResult.ErrorMessageFull : structuredStorageCheckResult.ErrorMessageShort);
                    log = false;
                }
                // The loop stops once cancellation is requested. A ping cancelled in remote mode
                // comes back as a "Cancelled." result, not an exception, so this check is what
                // ends the loop.
                retry = waitToReadiness && !structuredStorageCheckResult.IsReady && !cancellationToken.IsCancellationRequested;
                if (retry)
                {
                    // Waits for checkInterval between attempts using the shared 50 ms time base
                    // and this instance's sleeper.
                    await m_TimeBase50ms.Sleep(m_Sleeper, checkInterval);
                }
            }
            while (retry);
            if (structuredStorageCheckResult.IsReady)
            {
                m_Logger?.LogInformation("Ping StructuredStorage -> Ok, Ready");
            }
        }
        catch (Exception e)
        {
            // If a ping throws, the messages are written onto the last result held, or onto the
            // empty initial result when the first ping threw; its IsConnected and IsReady flags
            // keep their earlier values.
            structuredStorageCheckResult.ErrorMessageShort = "Internal exception.";
            structuredStorageCheckResult.ErrorMessageFull = e.ToString();
            m_Logger?.LogError("Ping StructuredStorage -> {0}", structuredStorageCheckResult.ErrorMessageFull);
        }
        return structuredStorageCheckResult;
    }

    /// <summary>
    /// Gives the local engine its periodic ProcessCycleAsync work on the back of normal calls, at
    /// most once per change in the clock's seconds value. Only the seconds field is compared: a
    /// call at 12:00:05.9 after one at 12:00:05.1 skips the cycle. A call at 12:01:05 whose only
    /// earlier call ran at 12:00:05 also skips it.
    /// </summary>
    async Task RunBackgroudProcessNowIfNeededAsync(CancellationToken cancellationToken)
    {
        var currentTimeSeconds = DateTime.UtcNow.Second;
        if (m_LastProcessCycleSeconds != currentTimeSeconds)
        {
            // The second is recorded before the cycle is awaited, so a cycle that throws is not
            // retried until the seconds value changes.
            m_LastProcessCycleSeconds = currentTimeSeconds;
            await m_LocalStorage!.ProcessCycleAsync(cancellationToken);
        }
    }

    public async Task<StructuredStorageMethodClientResult<TResp>> CallLocalEngineMethodAsync<TReq, TResp>(string moduleName, string mainMethodName, TReq input, CancellationToken cancellationToken, Func<LogScope, Task<TResp>> processMethod)
    {
        // Runs outside the try below, so an exception from the background cycle reaches the caller
        // instead of becoming a result code.
        await RunBackgroudProcessNowIfNeededAsync(cancellationToken);
        //
        Exception? lastCaughtException = default;
        var methodLogScope = new MethodLogScope(moduleName, mainMethodName);
        // Inputs that expose log scope items have them added to the scope as ",In(...)", so the
        // begin and end log lines name the request.
        if (input != null && input is ILogScopeItems logScopeItems)
        {
            methodLogScope.SetLogScopeItems(logScopeItems, ",In(", ")");
        }
        m_Logger?.ScopeLogDebug(methodLogScope, "begin");
        StructuredStorageMethodClientResult<TResp> resultMethod;
        try
        {
            var resultValue = await processMethod(methodLogScope);
            resultMethod = new StructuredStorageMethodClientResult<TResp>(resultValue);
        }
        catch (StructuredStorageServerException e)
        {
            // Every mapped failure is tagged with Source Server even though nothing left the
            // process; PingAsync relies on this only in remote mode.
            resultMethod = new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Server, e.ErrorCode, e.Message);
        }
        catch (StructuredStorageException e)
        {
            // Keeps the engine's own code and message from the exception's
            // StructuredStorageResult.
            resultMethod = new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Server, e.StructuredStorageResult.StructuredStorageCode, e.StructuredStorageResult.ErrorMessage);
        }
        catch (Exception e)
        {
            // Any other exception, including a cancellation raised inside the engine, becomes an
            // InternalError result. The exception is kept so that LogMethodEnd can log it in full.
            lastCaughtException = e;
            resultMethod = new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Server, StructuredStorageResultCode.InternalError, e.Message);
        }
        LogMethodEnd(methodLogScope, resultMethod, lastCaughtException);
        return resultMethod;
    }

    /// <summary>
    /// Picks the log level from the numeric result code: InternalError and unknown codes log as
    /// errors, Warning as a warning, and OK at debug level.
    /// </summary>
    void LogMethodEnd<TResp>(MethodLogScope logScope, StructuredStorageMethodClientResult<TResp>? response, Exception? ex)
    {
        if (response?.Result?.Code == (int)StructuredStorageResultCode.InternalError)
        {
            // An InternalError with no exception came back as a code, not from an unexpected
            // throw, so only its message is logged.
            if (ex == default)
            {
                m_Logger?.ScopeLogError(logScope, "end. Result: client error: {0}", response?.Result?.ErrorMessage);
            }
            else
            {
                m_Logger?.ScopeLogError(logScope, "end. Result: internal error:{0}{1}", Environment.NewLine, ex);
            }
        }
        else if (response?.Result?.Code == (int)StructuredStorageResultCode.OK)
        {
            // On success, output that carries log scope items is added as ",Out(...)" to the same
            // scope that already holds the input items.
            if (response != null && response.Data is ILogScopeItems logScopeItems)
            {
                logScope.SetLogScopeItems(logScopeItems, ",Out(", ")");
            }
            m_Logger?.ScopeLogDebug(logScope, "end. Result: Ok");
        }
        else if (response?.Result?.Code == (int)StructuredStorageResultCode.Warning)
        {
            m_Logger?.ScopeLogWarning(logScope, "end. Result: {0} ({1}) {2}", response?.Result?.Code, response?.Result?.CodeText, response?.Result?.ErrorMessage ?? string.Empty);
        }
        else
        {
            // Any code other than OK, Warning and InternalError lands here and is logged as an
            // error with its code text.
            m_Logger?.ScopeLogError(logScope, "end. Result: {0} ({1}) {2}", response?.Result?.Code, response?.Result?.CodeText, response?.Result?.ErrorMessage ?? string.Empty);
        }
    }

    #region IStructuredStorageClient

    /// <summary>
    /// Same dispatch as the private ping, but the raw method result goes back to the caller without
    /// any readiness interpretation or logging here.
    /// </summary>
    public async Task<StructuredStorageMethodClientResult<PingOutput>> PingAsync(PingInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<PingInput, PingOutput>("ping", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<PingInput, PingOutput>("StrStor", "PingAsync", input, cancellationToken, async scope => { return new PingOutput { CurrentTimeUTC = DateTime.UtcNow, IsReady = await m_LocalStorage!.PingAsync(cancellationToken, scope) }; });
    }

    /// <summary>
    /// Each of the operations below follows the same pattern: a REST path in remote mode, or the
    /// SqliteStorage method of the same name wrapped with module name "StrStor" in local mode.
    /// </summary>
    public async Task<StructuredStorageMethodClientResult<LockOutput>> LockAsync(LockInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<LockInput, LockOutput>("lock", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<LockInput, LockOutput>("StrStor", "LockAsync", input, cancellationToken, async scope => { return await m_LocalStorage!.LockAsync(input, cancellationToken, scope); });
    }

    public async Task<StructuredStorageMethodClientResult<UnlockOutput>> UnlockAsync(UnlockInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<UnlockInput, UnlockOutput>("unlock", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<UnlockInput, UnlockOutput>("StrStor", "UnlockAsync", input, cancellationToken, async scope => { return await m_LocalStorage!.UnlockAsync(input, cancellationToken, scope); });
    }

    /// <summary>
    /// The transaction and lock calls only pass their inputs on; any state that links begin, commit
    /// and rollback lives in the backend.
    /// </summary>
    public async Task<StructuredStorageMethodClientResult<BeginTransactionOutput>> BeginTransactionAsync(BeginTransactionInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<BeginTransactionInput, BeginTransactionOutput>("transaction/begin", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<BeginTransactionInput, BeginTransactionOutput>("StrStor", "BeginTransactionAsync", input, cancellationToken, async scope => { return await m_LocalStorage!.BeginTransactionAsync(input, cancellationToken, scope); });
    }

    public async Task<StructuredStorageMethodClientResult<CommitTransactionOutput>> CommitTransactionAsync(CommitTransactionInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<CommitTransactionInput, CommitTransactionOutput>("transaction/commit", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<CommitTransactionInput, CommitTransactionOutput>("StrStor", "CommitTransactionAsync", input, cancellationToken, async scope => { return await m_LocalStorage!.CommitTransactionAsync(input, cancellationToken, scope); });
    }

    public async Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>> RollbackTransactionAsync(RollbackTransactionInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<RollbackTransactionInput, RollbackTransactionOutput>("transaction/rollback", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<RollbackTransactionInput, RollbackTransactionOutput>("StrStor", "RollbackTransactionAsync", input, cancellationToken, async scope => { return await m_LocalStorage!.RollbackTransactionAsync(input, cancellationToken, scope); });
    }

    public async Task<StructuredStorageMethodClientResult<SetSchemaOutput>> SetSchemaAsync(SetSchemaInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<SetSchemaInput, SetSchemaOutput>("schema/set", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<SetSchemaInput, SetSchemaOutput>("StrStor", "SetSchemaAsync", input, cancellationToken, async scope => { return await m_LocalStorage!.SetSchemaAsync(input, cancellationToken, scope); });
    }

    public async Task<StructuredStorageMethodClientResult<SelectOutput>> SelectAsync(SelectInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<SelectInput, SelectOutput>("data/select", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<SelectInput, SelectOutput>("StrStor", "SelectAsync", input, cancellationToken, async scope => { return await m_LocalStorage!.SelectAsync(input, cancellationToken, scope); });
    }

    public async Task<StructuredStorageMethodClientResult<InsertOutput>> InsertAsync(InsertInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<InsertInput, InsertOutput>("data/insert", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<InsertInput, InsertOutput>("StrStor", "InsertAsync", input, cancellationToken, async scope => { return await m_LocalStorage!.InsertAsync(input, cancellationToken, scope); });
    }

    public async Task<StructuredStorageMethodClientResult<UpdateOutput>> UpdateAsync(UpdateInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<UpdateInput, UpdateOutput>("data/update", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<UpdateInput, UpdateOutput>("StrStor", "UpdateAsync", input, cancellationToken, async scope => { return await m_LocalStorage!.UpdateAsync(input, cancellationToken, scope); });
    }

    public async Task<StructuredStorageMethodClientResult<DeleteOutput>> DeleteAsync(DeleteInput input, CancellationToken cancellationToken)
    {
        if (m_HttpClientBase != null)
        {
            return await m_HttpClientBase.CallAPIMethodAsync<DeleteInput, DeleteOutput>("data/delete", input, cancellationToken);
        }
        return await CallLocalEngineMethodAsync<DeleteInput, DeleteOutput>("StrStor", "DeleteAsync", input, cancellationToken, async scope => { return await m_LocalStorage!.DeleteAsync(input, cancellationToken, scope); });
    }

    /// <summary>
    /// Releases whichever backend exists; nulling each field makes a second Dispose call do
    /// nothing.
    /// </summary>
    public void Dispose()
    {
        if (m_HttpClientBase != null)
        {
            m_HttpClientBase.Dispose();
            m_HttpClientBase = null;
        }
        if (m_LocalStorage != null)
        {
            m_LocalStorage.Dispose();
            m_LocalStorage = null;
        }
    }

    #endregion
}
