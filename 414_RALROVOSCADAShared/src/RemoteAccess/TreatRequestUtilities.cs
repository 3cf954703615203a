/*
 * Runs version-3 JSON API calls through one shared path: read the request, check credentials, call
 * the endpoint's handler, map failures to result codes, log failed results and write a JSON
 * ResponseV3. The stream-returning overloads create a response stream from a WCF OperationContext
 * or an ASP.NET Core HttpContext. They run the credentials-returning overload for that context,
 * finish the stream and pass its length, the credentials and the elapsed time to a statistics
 * callback. The context overloads bind the method-name lookup and the MIME setter as delegates and
 * call the context-free core. A separate variant handles GET calls, which have no request body.
 */
using System;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using System.ServiceModel;
using NewtonsoftHelper = RALROVO.Core2.Rest.NewtonsoftHelper;
using RALROVO.Core2.Rest.RemoteData;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System.Security.Authentication;
using System.Threading.Tasks;
using RALROVO.Core2.Rest.Utils;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public static class TreatRequestUtilities
    {
        /// <summary>
        /// Under WCF the name used in error logs is a relative path from WebServerUtilities. Under
        /// ASP.NET Core it is the raw request path.
        /// </summary>
        public static string GetMethodNameForStatictics(OperationContext context)
        {
            return WebServerUtilities.GetRelativePath(context, 1);
        }
        
        public static string GetMethodNameForStatictics(HttpContext context)
        {
            return context.Request.Path;
        }

        /// <summary>
        /// Timing starts before the stream exists and stops after it is finished, so the reported
        /// duration includes serialization. The reported length is that of the stream
        /// FinishWebRequestResultStream returns, which replaces the local reference.
        /// </summary>
        public static async Task<System.IO.Stream> TreatRequestV3<Tres, Treq>(OperationContext context, string text, System.IO.Stream requestStream,
            string format,
            Func<RequestV3<Treq>, Task<ResponseV3<Tres>>> responseCreator,
            Action<long, ServerCredentials, TimeSpan> statisticsRateAction,
            TreatRequestLoggingConfig treatRequestLoggingConfig,
            ILogger logger, bool credentialsRequired = true) where Tres : BaseResponseDataV3, new() where Treq : BaseRequestDataV3, new()
        {
            DateTime began = DateTime.UtcNow;
            System.IO.Stream responseStream = WebServerUtilities.CreateWebRequestResultStream(context);
            ServerCredentials inv = await TreatRequestV3<Tres, Treq>(context, text, requestStream, responseStream, format, responseCreator, treatRequestLoggingConfig, logger, credentialsRequired);
            responseStream = WebServerUtilities.FinishWebRequestResultStream(context, responseStream);
            // inv is default(ServerCredentials) when the call failed before credentials were
            // converted.
            statisticsRateAction?.Invoke(responseStream.Length, inv, DateTime.UtcNow - began);
            return responseStream;
        }

        /// <summary>
        /// Same flow as the OperationContext overload, for ASP.NET Core requests.
        /// </summary>
        public static async Task<System.IO.Stream> TreatRequestV3<Tres, Treq>(HttpContext httpContext, string text, System.IO.Stream requestStream,
            string format,
            Func<RequestV3<Treq>, Task<ResponseV3<Tres>>> responseCreator,
            Action<long, ServerCredentials, TimeSpan> statisticsRateAction,
            TreatRequestLoggingConfig treatRequestLoggingConfig,
            ILogger logger, bool credentialsRequired = true) where Tres : BaseResponseDataV3, new() where Treq : BaseRequestDataV3, new()
        {
            DateTime began = DateTime.UtcNow;
            System.IO.Stream responseStream = WebServerUtilities.CreateWebRequestResultStream(httpContext);
            ServerCredentials inv = await TreatRequestV3<Tres, Treq>(httpContext, text, requestStream, responseStream, format, responseCreator, treatRequestLoggingConfig, logger, credentialsRequired);
            responseStream = WebServerUtilities.FinishWebRequestResultStream(httpContext, responseStream);
            statisticsRateAction?.Invoke(responseStream.Length, inv, DateTime.UtcNow - began);
            return responseStream;
        }
        
        /// <summary>
        /// Binds the WCF context into the two callbacks the core needs: the method name for error
        /// logs, and the MIME setter called after the body is written.
        /// </summary>
        public static async Task<ServerCredentials> TreatRequestV3<Tres, Treq>(OperationContext context, string text, System.IO.Stream requestStream, System.IO.Stream responseStream,
            string format,
            Func<RequestV3<Treq>, Task<ResponseV3<Tres>>> responseCreator,
            TreatRequestLoggingConfig treatRequestLoggingConfig,
            ILogger logger, bool credentialsRequired = true) where Tres : BaseResponseDataV3, new() where Treq : BaseRequestDataV3, new()
        {
            return await TreatRequestV3<Tres, Treq>(text, requestStream, responseStream, format, () =>
            {
                return GetMethodNameForStatictics(context);
            }, (mimeText) =>
            {
                WebServerUtilities.SetWebResponseMime(context, mimeText);
            }, responseCreator, treatRequestLoggingConfig, logger, credentialsRequired);
        }

        public static async Task<ServerCredentials> TreatRequestV3<Tres, Treq>(HttpContext context, string text, System.IO.Stream requestStream, System.IO.Stream responseStream,
            string format,
            Func<RequestV3<Treq>, Task<ResponseV3<Tres>>> responseCreator,
            TreatRequestLoggingConfig treatRequestLoggingConfig,
            ILogger logger, bool credentialsRequired = true) where Tres : BaseResponseDataV3, new() where Treq : BaseRequestDataV3, new()
        {
            return await TreatRequestV3<Tres, Treq>(text, requestStream, responseStream, format, () =>
            {
                return GetMethodNameForStatictics(context);
            }, (mimeText) =>
            {
                WebServerUtilities.SetWebResponseMime(context, mimeText);
            }, responseCreator, treatRequestLoggingConfig, logger, credentialsRequired);
        }
        
        /// <summary>
        /// Writes the response only to responseStream and returns the credentials taken from the
        /// request. The result is default when parsing failed, or when credentials are optional and
        /// the request has none.
        /// </summary>
        public static async Task<ServerCredentials> TreatRequestV3<Tres, Treq>(string text, System.IO.Stream requestStream, System.IO.Stream responseStream,
            string format, Func<string> getMethodNameForStatistics,
            Action<string> setWebResponseMime,
            Func<RequestV3<Treq>, Task<ResponseV3<Tres>>> responseCreator,
            TreatRequestLoggingConfig treatRequestLoggingConfig,
            ILogger logger, bool credentialsRequired = true) where Tres : BaseResponseDataV3, new() where Treq : BaseRequestDataV3, new()
        {
            DataTransmissionFormat dataFormat = DataTransmissionFormat.Json;
            ServerCredentials serverCredentials = default(ServerCredentials);
            RequestV3<Treq> request = null;
            ResponseV3<Tres> response = null;
            Exception exception = null;

            // A null config falls back to the defaults of a new TreatRequestLoggingConfig, so the
            // logging code below can read it without null checks.
            if (treatRequestLoggingConfig == null)
                treatRequestLoggingConfig = new TreatRequestLoggingConfig();
    
            DateTime timeStamp = DateTime.UtcNow;
            try
            {
                string reasonDeserializeFailed;
                // The stream and format are validated before anything is read, and the reason for
                // a failed check becomes the input-error message.
                if (!RestUtils.CheckReqParamsV3(requestStream, format, out dataFormat, out reasonDeserializeFailed))
                    throw ApiExceptionV3.CreateInputErrorException(reasonDeserializeFailed);
                try
                {
                    var requestJson = new System.IO.StreamReader(requestStream).ReadToEnd();
                    request = JsonConvert.DeserializeObject<RequestV3<Treq>>(requestJson);
                }
                catch (Exception ex)
                {
                    exception = ex;
                    throw ApiExceptionV3.CreateInputErrorException("Unexpected json format or data.");
                }

                // Newtonsoft returns null for an empty body or a literal null, and that is treated
                // like malformed JSON.
                if (request == null)
                    throw ApiExceptionV3.CreateInputErrorException("Unexpected json format or data.");
                // When this response is set, the handler below is skipped and it reaches the
                // client unless conversion throws.
                if (credentialsRequired &&
                    string.IsNullOrEmpty(request.CredentialsV3.Token) &&
                    string.IsNullOrEmpty(request.CredentialsV3.Name) &&
                    string.IsNullOrEmpty(request.CredentialsV3.Password))
                    response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InputError, "Missing credentials."));

                // Credentials are still converted when the missing-credentials response is already
                // set, so the caller gets name-and-password credentials with empty fields. When
                // credentials are optional and absent, serverCredentials stays default.
                if (credentialsRequired || request.CredentialsV3 != null)
                    serverCredentials = ConvertV3Credentials(request);
                
                try
                {
                    // The handler runs only if the credential check left response null. The
                    // duration trace is logged whether the handler returns or throws.
                    if (response == null)
                        response = await responseCreator(request);
                }
                finally
                {
                    logger?.LogTrace("Duration of {0}: {1}s", text, (DateTime.UtcNow - timeStamp).TotalSeconds);
                }
            }
            catch (ResponseExceptionV3 ex)
            {
                // the exception processed on level above and message was logged
                response = new ResponseV3<Tres>(new ResultV3(ex.ErrorCode, ex.Message));
            }
            catch (Exception ex)
            {
                // Only this catch records the exception, so results from ResponseExceptionV3 are
                // logged without stack text. ApiExceptionV3 keeps its message tree, and credential
                // or access errors pass ex.Message under InvalidCredentials. Any other exception
                // gets InternalError with no message, so internal details stay out of the
                // response.
                exception = ex;

                if (ex is ApiExceptionV3)
                    response = new ResponseV3<Tres>(ApiExceptionV3.BuildMessageTree(ex));
                else if (ex is InvalidCredentialException || ex is UnauthorizedAccessException)
                    response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InvalidCredentials, ex.Message));
                else
                    response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InternalError));
            }

            String logResponseStackTraceText2 = null;
            if (exception != null)
            {
                // The log text is either the full exception text, or its messages followed by the
                // stack-trace lines SelectRALROVOLinesFromStackTrace picks, capped by
                // MaxLoggedRALROVOLinesFromStackTraceOnAPIError.
                if (treatRequestLoggingConfig.LogFullStackTraceOnAPIError)
                {
                    logResponseStackTraceText2 = exception.ToString();
                }
                else
                {
                    int maxLoggedRALROVOLinesFromStackTraceOnAPIError = treatRequestLoggingConfig.MaxLoggedRALROVOLinesFromStackTraceOnAPIError;
                    logResponseStackTraceText2 =
                        exception.GetMessages(true) + "\r\n" + exception.SelectRALROVOLinesFromStackTrace(maxLoggedRALROVOLinesFromStackTraceOnAPIError);
                }
                // The leading line break puts the exception text on its own line after the logged
                // result message.
                logResponseStackTraceText2 = "\r\n" + logResponseStackTraceText2;
            }
            // Logging runs before the null fallback below, so a handler that returns null is not
            // logged. Example: the handler returns null and nothing throws, so nothing is logged
            // and the client gets InternalError with "Building proper response body failed.".
            LogResponseIfNotOk(response, logger, getMethodNameForStatistics(), logResponseStackTraceText2);
                    
            // If an exception had been recorded, its log text is appended to this message and sent
            // to the client.
            if(response == null)
                response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InternalError, "Building proper response body failed." + logResponseStackTraceText2));

            var mimeType2 = "application/json";
            // The body is always JSON, whatever the requested format, and the MIME type is set
            // only after the body has been written.
            NewtonsoftHelper.SerializeToStream(response, responseStream, null);
            setWebResponseMime(mimeType2);
            
            return serverCredentials;
        }
        
        private static void LogResponseIfNotOk<Tres>(ResponseV3<Tres> response, ILogger logger,
            string methodName, String exLogText)
        {
            // Ok and NoDataChange count as success. Every other code is logged as an error when a
            // logger is given, including the InputError for missing credentials.
            if (response != null && response.Result != null && response.Result.Code != (int) V3BaseResultCode.Ok &&
                response.Result.Code != (int) V3BaseResultCode.NoDataChange &&
                logger != null)
            {
                logger.LogError("API CALL ({0}) - Code:{1} ({2}), Message:{3}{4}",
                    methodName, response.Result.Code,
                    (V3BaseResultCode) response.Result.Code, response.Result.Message,
                    exLogText);
            }
        }

        /// <summary>
        /// Expects CredentialsV3 to be non-null. A non-empty token wins even when a name is also
        /// set. Without a token, the name and domain are passed with the password wrapped as clear
        /// text.
        /// </summary>
        public static ServerCredentials ConvertV3Credentials<Treq>(RequestV3<Treq> request)
            where Treq : BaseRequestDataV3
        {
            if (String.IsNullOrEmpty(request.CredentialsV3.Token))
                return new ServerCredentials(
                    request.CredentialsV3.Name, 
                    new PasswordEntry(PasswordEncoding.ClearText,
                        request.CredentialsV3.Password),
                    request.CredentialsV3.Domain);
            return new ServerCredentials(request.CredentialsV3.Token);
        }

        /// <summary>
        /// GET variant with no request body, format check, credential conversion or statistics.
        /// ApiExceptionV3 has no branch of its own here, unlike in the core overload.
        /// </summary>
        public static async Task TreatRequestV3ForHttpGetMethod<Tres>(OperationContext context, string text,
            System.IO.Stream responseStream,
            Func<Task<ResponseV3<Tres>>> responseCreator,
            TreatRequestLoggingConfig treatRequestLoggingConfig,
            ILogger logger) where Tres : BaseResponseDataV3, new()
        {
            Exception exception = null;
            ResponseV3<Tres> response = null;

            if (treatRequestLoggingConfig == null)
                treatRequestLoggingConfig = new TreatRequestLoggingConfig();
            DateTime timeStamp = DateTime.UtcNow;
            try
            {
                try
                {
                    response = await responseCreator();
                    
                    // A null handler result is replaced inside the try, so unlike in the core it
                    // reaches the log as InternalError.
                    if (response == null)
                        response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InternalError));
                }
                finally
                {
                    logger?.LogTrace("Duration of {0}: {1}s", text, (DateTime.UtcNow - timeStamp).TotalSeconds);
                }
            }
            catch (ResponseExceptionV3 ex)
            {
                // the exception processed on level above and message was logged
                response = new ResponseV3<Tres>(new ResultV3(ex.ErrorCode, ex.Message));
            }
            catch (Exception ex)
            {
                exception = ex;

                if (ex is InvalidCredentialException || ex is UnauthorizedAccessException)
                    response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InvalidCredentials, ex.Message));
                else
                    response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InternalError));
            }
            String logResponseStackTraceText2 = null;
            if (exception != null)
            {
                if (treatRequestLoggingConfig.LogFullStackTraceOnAPIError)
                {
                    logResponseStackTraceText2 = exception.ToString();
                }
                else
                {
                    int maxLoggedRALROVOLinesFromStackTraceOnAPIError = treatRequestLoggingConfig.MaxLoggedRALROVOLinesFromStackTraceOnAPIError;
                    logResponseStackTraceText2 =
                        exception.GetMessages(true) + "\r\n" + exception.SelectRALROVOLinesFromStackTrace(maxLoggedRALROVOLinesFromStackTraceOnAPIError);
                }
                logResponseStackTraceText2 = "\r\n" + logResponseStackTraceText2;
            }
            // The method name comes straight from the WCF context, since this variant takes no
            // delegate for it.
            LogResponseIfNotOk(response, logger, GetMethodNameForStatictics(context), logResponseStackTraceText2);
                   
            if(response == null)
                response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InternalError, "Building proper response body failed." + logResponseStackTraceText2));

            var mimeType2 = "application/json";
            NewtonsoftHelper.SerializeToStream(response, responseStream, null);
            WebServerUtilities.SetWebResponseMime(context, mimeType2);
        }
    }
}
