/*
 * Sends structured-storage operations (ping, lock and unlock, transactions, schema, and
 * select/insert/update/delete) either to a remote server over HTTP(S) or to a local SQLite
 * database. The constructor picks one backend from the URL scheme and sets either m_HttpClientBase
 * or m_LocalStorage, never both. Each public operation branches on which one is set. HTTP calls go
 * to a named API path. Local calls pass through CallLocalEngineMethodAsync, which first triggers
 * the engine's periodic processing, then runs the engine call inside a log scope and turns
 * exceptions into result objects. CheckStatus pings repeatedly through the private PingAsync until
 * the backend is ready or cancellation is requested. Dispose releases whichever backend exists.
 */
using RALROVO.Core.Logging;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.StatServer.Shared;
using RALROVO.StructuredStorage.Engine;
using RALROVO.StructuredStorage.Engine.Sqlite;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Extensions;

namespace RALROVO.StructuredStorage.Client
{
    public class StructuredStorageClient : IStructuredStorageClient, IDisposable
    {
        /// <summary>
        /// Shared with m_Sleeper to wait between readiness checks in CheckStatus; it is built with
        /// a 50 ms time base.
        /// </summary>
        private AsyncSleep m_TimeBase50ms;
        private AsyncSleep.Sleeper m_Sleeper;
        private ILoggerFactory m_LoggerFactory;
        private ILogger m_Logger;
        private SSSchemaDef m_Schema;
        private ClientBase m_HttpClientBase;
        private SqliteStorage m_LocalStorage;
        /// <summary>
        /// UTC second-of-minute (0–59) at which the local engine last ran a process cycle. It
        /// starts at 0, so a first local call made during second 0 skips the cycle.
        /// </summary>
        private volatile int m_LastProcessCycleSeconds;


        /// <summary>
        /// The scheme of serverBaseUrl picks the backend: http or https gives the remote client,
        /// file gives a local SQLite file, and anything else throws. The logger and sleep helpers
        /// are created only after this succeeds.
        /// </summary>
        public StructuredStorageClient(SSSchemaDef schema, string serverBaseUrl, string serverId, ILoggerFactory loggerFactory, IStatisticsService statisticsService, bool logLocalStorageDetailsIfUsed = false)
        {
            m_Schema = schema;

            // Throws UriFormatException for a relative or malformed string before any backend is
            // created.
            Uri serverBaseUri = new Uri(serverBaseUrl);

            if (serverBaseUri.Scheme == "http" || serverBaseUri.Scheme == "https")
            {
                // AbsoluteUri is the normalized form of the URL, so the remote client gets a
                // canonical base address rather than the raw input string.
                m_HttpClientBase = new ClientBase(serverBaseUri.AbsoluteUri, serverId, loggerFactory, statisticsService);
            }
            else if (serverBaseUri.Scheme == "file")
            {
                // Constructing FileInfo only checks that the path is syntactically usable; the
                // file need not exist. The object is discarded, and any failure is rethrown as a
                // StructuredStorageException with a clearer message.
                try
                {
                    FileInfo fileInfo = new FileInfo(serverBaseUri.LocalPath);
                }
                catch (Exception ex)
                {
                    throw new StructuredStorageException(ex, "Valid and accessible file path of local filesystem sqlite database is expected.");
                }

                // LocalPath becomes the SQLite data source in write-ahead-log mode. The logger
                // factory reaches the engine only when logLocalStorageDetailsIfUsed is true, so
                // engine-level logging is off by default.
                m_LocalStorage = new SqliteStorage($"Data Source={serverBaseUri.LocalPath};Version=3;journal mode=WAL", logLocalStorageDetailsIfUsed ? loggerFactory : null, statisticsService);

            }
            else
            {
                throw new StructuredStorageException("Unsupported scheme '{0}' in serverBaseUrl '{1}'.", serverBaseUri.Scheme, serverBaseUrl);
            }


            m_LoggerFactory = loggerFactory;
            // A null factory leaves m_Logger null, and every log call in this class uses ?. so
            // logging is then skipped.
            m_Logger = m_LoggerFactory?.CreateLogger<StructuredStorageClient>();

            m_TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));
            m_Sleeper = new AsyncSleep.Sleeper();
        }

        // Private methods

        private async Task<StructuredStorageCheckResult> PingAsync(bool log, CancellationToken cancellationToken)
        {
            // Turns one ping into a connected/ready verdict plus short and full messages.
            // Cancellation produces a result instead of an exception; any other exception is
            // rethrown for CheckStatus to catch.
            StructuredStorageCheckResult checkResult = new StructuredStorageCheckResult();

            try
            {
                // ReadyCheck asks the backend to report readiness, not just reachability.
                PingInput input = new PingInput() { ReadyCheck = true };

                StructuredStorageMethodClientResult<PingOutput> response; 
                
                if (m_HttpClientBase != null)
                {
                    response = await m_HttpClientBase.CallAPIMethodAsync<PingInput, PingOutput>("ping", input, cancellationToken);
                }
                else
                {
                    // The local path builds the ping output itself: the current UTC time, plus the
                    // engine's own readiness answer.
                    response = await CallLocalEngineMethodAsync<PingInput, PingOutput>("StrStor", "PingAsync", input, cancellationToken, async (scope) =>
                    {
                        PingOutput output = new PingOutput()
                        {
                            CurrentTimeUTC = DateTime.UtcNow,
                            IsReady = await m_LocalStorage.PingAsync(cancellationToken, scope) 
                        };
                        return output;
                    });
                }

                // A remote server that answered with an error code still counts as connected,
                // because the error came from the server. CallLocalEngineMethodAsync tags every
                // local failure with source Server too, so the m_HttpClientBase check keeps local
                // errors from counting as connected.
                checkResult.IsConnected = response.Result.StructuredStorageCode == StructuredStorageResultCode.Ok || (m_HttpClientBase != null && response.Result.Source == StructuredStorageResultSource.Server);
                // Null Data, as on a failed call, makes the comparison false, so IsReady is false.
                checkResult.IsReady = checkResult.IsConnected && response.Data?.IsReady == true;
                checkResult.PingOutput = response.Data;


                if (!checkResult.IsConnected)
                {
                    checkResult.ErrorMessageShort = "Not connected.";                    
                }
                else if (!checkResult.IsReady)
                {
                    checkResult.ErrorMessageShort = "Connected but not ready.";
                }
                
                // Only a non-Ok code adds the source, code and message to the full text. For
                // example, an Ok ping whose engine reports not ready yields just "Connected but
                // not ready.".
                if (response.Result.StructuredStorageCode == StructuredStorageResultCode.Ok)
                {
                    checkResult.ErrorMessageFull = checkResult.IsReady ? null : checkResult.ErrorMessageShort;
                }
                else
                {
                    checkResult.ErrorMessageFull = checkResult.IsReady ? null : string.Format("{0} (Source:{1}, Code:{2}, Message:{3})", checkResult.ErrorMessageShort, response.Result.Source, response.Result.StructuredStorageCode.ToString(), response.Result.ErrorMessage);
                }
                
            }
            catch (Exception ex)
            {
                // The returned result is a new one carrying only the cancellation messages, not
                // the partial results of this ping.
                if (ex.IsCanceledException())
                {
                    // Cancelled

                    return new StructuredStorageCheckResult() { ErrorMessageShort = "Cancelled.", ErrorMessageFull = ex.ToString() };
                }
                
                // Rethrowing hands the exception to CheckStatus, which converts it into an
                // "Internal exception." result.
                throw;
            }

            return checkResult;
        }

        // Interface IStructuredStorageClient

        public async Task<StructuredStorageCheckResult> CheckStatus(bool waitToReadiness, TimeSpan checkInterval, CancellationToken cancellationToken)
        {
            // Returns the last ping's result. With waitToReadiness false it pings exactly once;
            // otherwise it keeps pinging, checkInterval apart, until the backend is ready or
            // cancellation is requested.
            StructuredStorageCheckResult checkResult = new StructuredStorageCheckResult();
            
            try
            {
                // Only the first failing ping logs the full message; later failures log the short
                // one, so waiting does not repeat long error details.
                bool firstCheck = true;
                bool checkAgain = true;
                do
                {
                    // check now

                    checkResult = await PingAsync(firstCheck, cancellationToken);
                    if (!checkResult.IsReady)
                    {
                        m_Logger?.LogWarning("Ping StructuredStorage -> {0}", firstCheck ? checkResult.ErrorMessageFull : checkResult.ErrorMessageShort);
                        firstCheck = false;
                    } 
                    
                    // try again shere

                    checkAgain = waitToReadiness && !checkResult.IsReady && !cancellationToken.IsCancellationRequested;
                    // The interval is cast to whole milliseconds, so 1500.7 ms becomes 1500. A
                    // cancellation thrown while sleeping is caught by the handler below.
                    if (checkAgain)
                        await m_TimeBase50ms.Sleep(m_Sleeper, (int)checkInterval.TotalMilliseconds);

                } while (checkAgain);
                
                if (checkResult.IsReady)
                    m_Logger?.LogInformation("Ping StructuredStorage -> Ok, Ready");
            }
            catch (Exception ex)
            {
                // The result keeps the readiness values of the last completed ping, or the
                // defaults if none completed, and only the messages are replaced.
                checkResult.ErrorMessageShort = "Internal exception.";
                checkResult.ErrorMessageFull = ex.ToString();
                m_Logger?.LogError("Ping StructuredStorage -> {0}", checkResult.ErrorMessageFull);
            }

            return checkResult;
        }

        /// <summary>
        /// Runs the engine's process cycle when the current second-of-minute differs from the
        /// stored one. For example, with stored 17, a call at second 17 skips and a call at second
        /// 18 runs and stores 18. A call exactly one minute later, again at second 17, also skips.
        /// </summary>
        private async Task RunBackgroudProcessNowIfNeededAsync(CancellationToken cancellationToken)
        {
            int secondNow = DateTime.UtcNow.Second;
            if (m_LastProcessCycleSeconds != secondNow)
            {
                m_LastProcessCycleSeconds = secondNow;
                await m_LocalStorage.ProcessCycleAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Used for every local operation. The background cycle runs first and lies outside the try
        /// block, so its exceptions reach the caller unwrapped. Exceptions from processMethod
        /// become a result whose source is always Server.
        /// </summary>
        public async Task<StructuredStorageMethodClientResult<TResp>> CallLocalEngineMethodAsync<TReq,TResp>(string moduleName, string mainMethodName, TReq input, CancellationToken cancellationToken, Func<LogScope, Task<TResp>> processMethod)
        {
            await RunBackgroudProcessNowIfNeededAsync(cancellationToken);

            Exception exError = null;
            // The scope gets a default token rather than the caller's cancellationToken.
            MethodLogScope logScope = new MethodLogScope(moduleName, mainMethodName, default(CancellationToken));
            // Inputs that carry log items appear in the scope text between ",In(" and ")".
            if (input != null && input is ILogScopeItems)
                logScope.SetLogScopeItems((ILogScopeItems)input, ",In(", ")");

            m_Logger?.ScopeLogDebug(logScope, "begin");

            StructuredStorageMethodClientResult<TResp> response;

            try
            {
                response = new StructuredStorageMethodClientResult<TResp>(await processMethod(logScope));
            }
            catch (StructuredStorageServerException ex)
            {
                // A server exception keeps its own error code and message.
                response = new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Server, ex.ErrorCode, ex.Message);
            }
            catch (StructuredStorageException ex)
            {
                // Other storage exceptions copy the code and message from the result they carry.
                response = new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Server, ex.StructuredStorageResult.StructuredStorageCode, ex.StructuredStorageResult.ErrorMessage);
            }
            catch (Exception ex)
            {
                // Any other exception, including an OperationCanceledException from the engine,
                // becomes IntError. The exception is kept so LogMethodEnd can log its full
                // details.
                exError = ex;
                response = new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Server, StructuredStorageResultCode.IntError, ex.Message);
            }

            LogMethodEnd(logScope, response, exError);

            return response;
        }

        /// <summary>
        /// End log scope for management calls
        /// </summary>
        /// <param name="logScope">MethodLogScope</param>
        private void LogMethodEnd<TResp>(MethodLogScope logScope, StructuredStorageMethodClientResult<TResp> response, Exception ex)
        {
            // Picks the log level from the result code. IntError logs as an error, with the
            // exception text when one was captured. Ok logs as debug, after appending any output
            // log items. NotReady logs as a warning. Every other code, and a null response, logs
            // as an error.
            if (response != null && response.Result?.Code == (int)StructuredStorageResultCode.IntError)
            {
                //api method returns not zero resultcode and has Result filled in
                if (ex == null)
                {
                    m_Logger?.ScopeLogError(logScope, "end. Result: client error: {0}", response?.Result?.ErrorMessage);
                }
                else
                {
                    m_Logger?.ScopeLogError(logScope, "end. Result: internal error:{0}{1}", Environment.NewLine, ex);
                }
            }
            else if (response != null && response.Result?.Code == (int)StructuredStorageResultCode.Ok)
            {
                if (response != null && response.Data is ILogScopeItems)
                    logScope.SetLogScopeItems((ILogScopeItems)response.Data, ",Out(", ")");

                m_Logger?.ScopeLogDebug(logScope, "end. Result: Ok");
            }
            else if (response != null && response.Result?.Code == (int)StructuredStorageResultCode.NotReady)
            {
                m_Logger?.ScopeLogWarning(logScope, "end. Result: {0} ({1}) {2}", response?.Result?.Code, response?.Result?.CodeText, response?.Result?.ErrorMessage ?? string.Empty);
            }
            else
            {
                m_Logger?.ScopeLogError(logScope, "end. Result: {0} ({1}) {2}", response?.Result?.Code, response?.Result?.CodeText, response?.Result?.ErrorMessage ?? string.Empty);
            }

        }


        /// <summary>
        /// Unlike the private PingAsync, this returns the raw response without judging connection
        /// or readiness.
        /// </summary>
        public async Task<StructuredStorageMethodClientResult<PingOutput>> PingAsync(PingInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                return await m_HttpClientBase.CallAPIMethodAsync<PingInput, PingOutput>("ping", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<PingInput, PingOutput>("StrStor", "PingAsync", input, cancellationToken, async (scope) =>
                {
                    PingOutput output = new PingOutput()
                    {
                        CurrentTimeUTC = DateTime.UtcNow,
                        IsReady = await m_LocalStorage.PingAsync(cancellationToken, scope)
                    };
                    return output;
                });
            }

        }

        /// <summary>
        /// Each operation below follows the same pattern: the remote client posts to an API path
        /// such as "lock", while the local path runs the matching SqliteStorage method through
        /// CallLocalEngineMethodAsync with module name "StrStor".
        /// </summary>
        public async Task<StructuredStorageMethodClientResult<LockOutput>> LockAsync(LockInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                return await m_HttpClientBase.CallAPIMethodAsync<LockInput, LockOutput>("lock", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<LockInput, LockOutput>("StrStor", "LockAsync", input, cancellationToken, async (scope) =>
                {
                    return await m_LocalStorage.LockAsync(input, cancellationToken, scope);
                });
            }
        }

        public async Task<StructuredStorageMethodClientResult<UnlockOutput>> UnlockAsync(UnlockInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                return await m_HttpClientBase.CallAPIMethodAsync<UnlockInput, UnlockOutput>("unlock", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<UnlockInput, UnlockOutput>("StrStor", "UnlockAsync", input, cancellationToken, async (scope) =>
                {
                    return await m_LocalStorage.UnlockAsync(input, cancellationToken, scope);
                });
            }
        }

        public async Task<StructuredStorageMethodClientResult<BeginTransactionOutput>> BeginTransactionAsync(BeginTransactionInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                // Transaction operations map to the "transaction/begin", "transaction/commit" and
                // "transaction/rollback" API paths.
                return await m_HttpClientBase.CallAPIMethodAsync<BeginTransactionInput, BeginTransactionOutput>("transaction/begin", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<BeginTransactionInput, BeginTransactionOutput>("StrStor", "BeginTransactionAsync", input, cancellationToken, async (scope) =>
                {
                    return await m_LocalStorage.BeginTransactionAsync(input, cancellationToken, scope);
                });
            }
        }

        public async Task<StructuredStorageMethodClientResult<CommitTransactionOutput>> CommitTransactionAsync(CommitTransactionInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                return await m_HttpClientBase.CallAPIMethodAsync<CommitTransactionInput, CommitTransactionOutput>("transaction/commit", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<CommitTransactionInput, CommitTransactionOutput>("StrStor", "CommitTransactionAsync", input, cancellationToken, async (scope) =>
                {
                    return await m_LocalStorage.CommitTransactionAsync(input, cancellationToken, scope);
                });
            }
        }

        public async Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>> RollbackTransactionAsync(RollbackTransactionInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                return await m_HttpClientBase.CallAPIMethodAsync<RollbackTransactionInput, RollbackTransactionOutput>("transaction/rollback", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<RollbackTransactionInput, RollbackTransactionOutput>("StrStor", "RollbackTransactionAsync", input, cancellationToken, async (scope) =>
                {
                    return await m_LocalStorage.RollbackTransactionAsync(input, cancellationToken, scope);
                });
            }
        }

        public async Task<StructuredStorageMethodClientResult<SetSchemaOutput>> SetSchemaAsync(SetSchemaInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                return await m_HttpClientBase.CallAPIMethodAsync<SetSchemaInput, SetSchemaOutput>("schema/set", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<SetSchemaInput, SetSchemaOutput>("StrStor", "SetSchemaAsync", input, cancellationToken, async (scope) =>
                {
                    return await m_LocalStorage.SetSchemaAsync(input, cancellationToken, scope);
                });
            }
        }

        public async Task<StructuredStorageMethodClientResult<SelectOutput>> SelectAsync(SelectInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                // Data operations map to the "data/..." API paths.
                return await m_HttpClientBase.CallAPIMethodAsync<SelectInput, SelectOutput>("data/select", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<SelectInput, SelectOutput>("StrStor", "SelectAsync", input, cancellationToken, async (scope) =>
                {
                    return await m_LocalStorage.SelectAsync(input, cancellationToken, scope);
                });
            }
        }

        public async Task<StructuredStorageMethodClientResult<InsertOutput>> InsertAsync(InsertInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                return await m_HttpClientBase.CallAPIMethodAsync<InsertInput, InsertOutput>("data/insert", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<InsertInput, InsertOutput>("StrStor", "InsertAsync", input, cancellationToken, async (scope) =>
                {
                    return await m_LocalStorage.InsertAsync(input, cancellationToken, scope);
                });
            }
        }

        public async Task<StructuredStorageMethodClientResult<UpdateOutput>> UpdateAsync(UpdateInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                return await m_HttpClientBase.CallAPIMethodAsync<UpdateInput, UpdateOutput>("data/update", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<UpdateInput, UpdateOutput>("StrStor", "UpdateAsync", input, cancellationToken, async (scope) =>
                {
                    return await m_LocalStorage.UpdateAsync(input, cancellationToken, scope);
                });
            }
        }

        public async Task<StructuredStorageMethodClientResult<DeleteOutput>> DeleteAsync(DeleteInput input, CancellationToken cancellationToken)
        {
            if (m_HttpClientBase != null)
            {
                return await m_HttpClientBase.CallAPIMethodAsync<DeleteInput, DeleteOutput>("data/delete", input, cancellationToken);
            }
            else
            {
                return await CallLocalEngineMethodAsync<DeleteInput, DeleteOutput>("StrStor", "DeleteAsync", input, cancellationToken, async (scope) =>
                {
                    return await m_LocalStorage.DeleteAsync(input, cancellationToken, scope);
                });
            }
        }

        /// <summary>
        /// Each field is set to null after disposal, so a second Dispose call does nothing.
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
    }
}
