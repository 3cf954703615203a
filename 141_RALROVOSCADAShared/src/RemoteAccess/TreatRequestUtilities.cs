/*
 * Runs V3 REST calls end to end. It checks that the response format is JSON, deserializes the
 * request body, enforces and converts credentials, calls the supplied response creator and writes
 * the result as JSON into the response stream. Failures are logged and turned into a ResultV3 with
 * a matching code instead of propagating. The stream-returning overload wraps this in a result
 * stream from WebServerUtilities and reports size, credentials and duration to a statistics
 * callback.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Configuration;
using RALROVO.Core.Extensions;
using RALROVO.Core2.Rest;
using RALROVO.SCADA.Shared.RemoteAccess;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.ServiceModel.Web;
using RALROVO.Core.RemoteAccess;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public static class TreatRequestUtilities
    {
        public static string GetMethodNameForStatictics(WebOperationContext webContext)
        {
            // For example, the relative segments api, v3 and items yield "api/v3/items"; the same
            // name labels error log entries.
            return string.Join("/",webContext.IncomingRequest.UriTemplateMatch.RelativePathSegments);
        }

        public static async Task<Stream> TreatRequestV3<Tres, Treq>(
            WebOperationContext webOpContext, string text, Stream requestStream,
            string format, Func<RequestV3<Treq>, Task<ResponseV3<Tres>>> responseCreator,
            Action<long, ServerCredentials, TimeSpan> statisticsRateAction, bool credentialsRequired = true) where Tres : BaseResponseDataV3, new()
            where Treq : BaseRequestDataV3, new()
        {
            DateTime startDateTime = DateTime.UtcNow;
            Stream responseStream = WebServerUtilities.CreateWebRequestResultStream();
            // The inner overload catches errors raised while handling the request, so statistics
            // are still reported for failed calls, with default credentials if conversion never
            // ran.
            var serverCreditals =  await TreatRequestV3<Tres, Treq>(webOpContext, text, requestStream, responseStream, format, responseCreator, credentialsRequired);
            Stream resultStream = WebServerUtilities.FinishWebRequestResultStream(webOpContext, responseStream);
            statisticsRateAction?.Invoke(resultStream.Length, serverCreditals, DateTime.UtcNow - startDateTime);
            return resultStream;
        }

        public static async Task<ServerCredentials> TreatRequestV3<Tres, Treq>(
            WebOperationContext webOpContext,string text, Stream requestStream, Stream responseStream,
            string format, Func<RequestV3<Treq>, Task<ResponseV3<Tres>>> responseCreator, bool credentialsRequired= true
            ) where Tres : BaseResponseDataV3, new()
            where Treq : BaseRequestDataV3, new()
        {
            DateTime startDateTime = DateTime.UtcNow;
            
            ResponseV3<Tres> response = null;
            DataTransmissionFormat responseFormatEnum = DataTransmissionFormat.Json;
            ServerCredentials serverCredentials = default(ServerCredentials);
            // Records whether the format check passed; the catch block uses it to report format
            // errors with their own message.
            bool formatOK = false;
            try
            {
                RestUtils.CheckReqParamsV3(requestStream, format, out responseFormatEnum);
                formatOK = true;

                var reader = new StreamReader(requestStream);
                var body = reader.ReadToEnd();
                // When credentials are required, they are rejected only if token, name and
                // password are all empty, so any one of them is enough to pass.
                var request = JsonConvert.DeserializeObject<RequestV3<Treq>>(body);

                //throw when credentials required and there isnt anything
                if (credentialsRequired &&
                   string.IsNullOrEmpty(request.CredentialsV3.Token) &&
                   string.IsNullOrEmpty(request.CredentialsV3.Name) &&
                   string.IsNullOrEmpty(request.CredentialsV3.Password))
                {
                    throw new InvalidCredentialException("Credentials is required");
                }

                //user must be connected or at least wants to connect
                if (credentialsRequired || request.CredentialsV3 != null)
                {
                    // When credentials are optional but the client sent some, they are still
                    // converted and returned.
                    serverCredentials = ConvertV3Credentials(request);
                }
                // If the creator returns null, that response is later replaced by an InternalError
                // result.
                response = await responseCreator(request);
            }
            catch (Exception ex)
            {
                // With LogFullStackTraceOnAPIError set, the whole exception is logged. Otherwise
                // only its messages and a limited number of stack lines, set by
                // MaxLoggedRALROVOLinesFromStackTraceOnAPIError, are logged.
                if (AppSettingsGetter.GetBool("LogFullStackTraceOnAPIError", false)) {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "API CALL ({0})\r\n{1}", GetMethodNameForStatictics(webOpContext), ex);
                } else {
                    var maxLoggedRALROVOLines = AppSettingsGetter.GetInt32("MaxLoggedRALROVOLinesFromStackTraceOnAPIError", 3, -1, 100);
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "API CALL (" + GetMethodNameForStatictics(webOpContext) + ")\r\n" + ex.GetMessages(true) + "\r\n" + ex.SelectRALROVOLinesFromStackTrace(maxLoggedRALROVOLines));
                }
                // Format and null-stream failures keep their exception message, a
                // SerializationException gets a fixed message, and credential and access errors
                // map to InvalidCredentials. Any other exception leaves response null and ends as
                // InternalError below.
                if (!formatOK)
                {
                    response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.Fail, ex.Message));
                }
                else if (ex is SerializationException)
                {
                    response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.Fail, "Deserialization of request body failed."));
                }
                else if (ex is InvalidCredentialException)
                {
                    response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InvalidCredentials, ex.Message));
                }
                else if (ex is UnauthorizedAccessException)
                {
                    response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InvalidCredentials, ex.Message));
                }
            }
            finally
            {
                // The duration is logged as verbose in finally, so it is recorded on success and
                // on failure.
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Duration of {0}: {1}s", text, (DateTime.UtcNow - startDateTime).TotalSeconds);
            }
            if (response == null)
            {
                response = new ResponseV3<Tres>(new ResultV3(V3BaseResultCode.InternalError, "Building proper response body failed."));
            }
            string contentTypeFormat = "application/json";
            NewtonsoftHelper.SerializeToStream(response, responseStream);
            WebServerUtilities.SetWebResponseMime(webOpContext, contentTypeFormat);
            // Returns default credentials when the call failed before conversion, or when
            // credentials were neither required nor sent.
            return serverCredentials;
        }

        public static ServerCredentials ConvertV3Credentials<Treq>(RequestV3<Treq> request) where Treq : BaseRequestDataV3
        {
            // A token takes precedence over name and password. Without a token, the password is
            // wrapped as an unencrypted entry together with the name and domain.
            if (string.IsNullOrEmpty(request.CredentialsV3.Token))
            {
                return new ServerCredentials(request.CredentialsV3.Name, new PasswordEntry(PasswordEncoding.Unencrypted, request.CredentialsV3.Password),
                    request.CredentialsV3.Domain);
            }

            return new ServerCredentials(request.CredentialsV3.Token); 
        }


    }
}
