/*
 * Wraps the rest of the ASP.NET Core pipeline and turns exceptions into JSON error bodies sent
 * with HTTP status 200. ResponseException and ApiExceptionV3 are serialized from the exception
 * itself. Any other exception goes through ExtractInternalErrorInfo, which either sets a status
 * and leaves the body empty (a null result) or returns a code and message for
 * BuildSerializedErrorResponse to render. The V3 subclass overrides only that rendering step. If
 * the response has already started, a fixed marker text is appended instead, because the status
 * and headers can no longer change. Extension methods register either variant.
 */
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace RALROVO.Core.Rest.Middleware {
    public class InternalErrorMiddlewareV3 : InternalErrorMiddleware {
        public InternalErrorMiddlewareV3(RequestDelegate next, ILogger<InternalErrorMiddleware> logger, IApplicationLifetime applicationLifetime) : base(next, logger, applicationLifetime) {
        }

        internal override string BuildSerializedErrorResponse(GlobalResultCode code, string desc) {
            // ERR_ABORTED maps to the V3 cancel code and every other code maps to the generic V3
            // error, with no data attached.
            return new ResponseV3<BaseResponseDataV3>(new ResultV3((code == GlobalResultCode.ERR_ABORTED ? (V3BaseResultCode)ResultCodeV3.ERR_CANCEL: (V3BaseResultCode)ResultCodeV3.ERR), desc), null).SerializeToString(null);
        }
    }

    /// <summary>
    /// Carries the result code as an int cast from GlobalResultCode, plus the description text for
    /// the response.
    /// </summary>
    public class InternalErrorInfo {
        public int Code;
        public string Message;
    }

    public class InternalErrorMiddleware {
        private ILogger m_Logger;
        private readonly RequestDelegate m_Next;
        private readonly IApplicationLifetime m_ApplicationLifetime;

        public InternalErrorMiddleware(RequestDelegate next, ILogger<InternalErrorMiddleware> logger, IApplicationLifetime applicationLifetime) {
            // Only next is required; the logger and the lifetime may be null and are used only
            // through null-conditional access.
            m_Next = next ?? throw new ArgumentNullException(nameof(next));
            m_Logger = logger;
            m_ApplicationLifetime = applicationLifetime;
        }

        public async Task Invoke(HttpContext httpContext) {
            try {
                await m_Next(httpContext);
            }
            catch (ResponseException rExc) {
                var globalResponse = ResponseException.ToGlobalResponse<string>(rExc);
                var message = Serialize(globalResponse);

                // Once headers are sent, the status code can no longer be set, so only the marker
                // text can be appended.
                if (httpContext.Response.HasStarted) {
                    m_Logger?.LogCritical("Error while sending response. Cannot send proper error response now. Writing '### UNEXPECTED SERVER ERROR ###' to already started output.");
                    await httpContext.Response.WriteAsync("\n\n### UNEXPECTED SERVER ERROR ###");
                }
                else {
                    // Failures are reported with HTTP 200; the result code inside the JSON body
                    // carries the error.
                    httpContext.Response.StatusCode = 200;
                    httpContext.Response.ContentType = "application/json";
                    await httpContext.Response.WriteAsync(message);
                }
            }
            catch(ApiExceptionV3 exc) {
                var globalResponse = new ResponseV3<string>(ApiExceptionV3.BuildMessageTree(exc), null);
                var message = Serialize(globalResponse);

                if (httpContext.Response.HasStarted) {
                    m_Logger?.LogCritical("Error while sending response. Cannot send proper error response now. Writing '### UNEXPECTED SERVER ERROR ###' to already started output.");
                    await httpContext.Response.WriteAsync("\n\n### UNEXPECTED SERVER ERROR ###");
                }
                else {
                    httpContext.Response.StatusCode = 200;
                    httpContext.Response.ContentType = "application/json";
                    await httpContext.Response.WriteAsync(message);
                }
            }
            catch (Exception ex) {
                var info = ExtractInternalErrorInfo(ex, httpContext, m_ApplicationLifetime, m_Logger);
                if (info == null) {
                    // A null result means the status has already been set and logged, so the
                    // response ends with no body.
                    return;
                }

                // Called virtually, so InternalErrorMiddlewareV3 produces its own response format
                // here.
                var message = BuildSerializedErrorResponse((GlobalResultCode)info.Code, info.Message);

                if (httpContext.Response.HasStarted) {
                    m_Logger?.LogCritical("Error while sending response. Cannot send proper error response now. Writing '### UNEXPECTED SERVER ERROR ###' to already started output.");
                    await httpContext.Response.WriteAsync("\n\n### UNEXPECTED SERVER ERROR ###");
                }
                else {
                    httpContext.Response.StatusCode = 200;
                    httpContext.Response.ContentType = "application/json";
                    await httpContext.Response.WriteAsync(message);
                }
            }
        }

        internal string Serialize(object o) {
            return o.SerializeToString(null);
        }

        /// <summary>
        /// The order of checks decides the outcome. A cancellation during application shutdown
        /// gives 503 with no body, even if the client also disconnected. A cancellation from a
        /// client abort gives 400 with no body. Any other cancellation becomes ERR_ABORTED.
        /// Example: a timeout token firing while the server is running and the client is still
        /// connected goes to the last branch.
        /// </summary>
        public static InternalErrorInfo ExtractInternalErrorInfo(Exception ex, HttpContext httpContext, IApplicationLifetime applicationLifetime, ILogger logger) {
            string desc;
            GlobalResultCode code;

            if (ex is System.OperationCanceledException) {
                if (applicationLifetime?.ApplicationStopping.IsCancellationRequested == true || applicationLifetime?.ApplicationStopped.IsCancellationRequested == true) {
                    httpContext.Response.StatusCode = 503; // service unavailable
                    logger?.LogWarning("OperationCanceledException. Server is shutting down. Returning http status {0}.", httpContext.Response.StatusCode);
                    return null;
                }

                if (httpContext.RequestAborted.IsCancellationRequested) {
                    httpContext.Response.StatusCode = 400; // bad request
                    logger?.LogWarning("OperationCanceledException. Request aborted by client.");
                    return null;
                }

                // When Invoke writes the body for this case, it replaces this 503 with 200.
                httpContext.Response.StatusCode = 503; // service unavailable
                logger?.LogWarning("OperationCanceledException. Internal operation cancelled. Returning http status {0}.", httpContext.Response.StatusCode);
                code = GlobalResultCode.ERR_ABORTED;
                desc = "Internal operation was cancelled or aborted.";
            }
            else if (ex.Source == "Microsoft.Extensions.Configuration.Binder") {
                // log bad configuration as error and return generic error as response
                desc = "Bad configuration";
                code = GlobalResultCode.ERR_INTERNAL;
                // Only the type, source and message are logged here, without the stack trace.
                logger?.LogError("Bad configuration ({0}, Source: {1}, Message: {2})", ex.GetType().Name, ex.Source, ex.Message);
            }
            else {
                // The client gets an empty description; the full exception, including its stack
                // trace, goes only to the log.
                desc = string.Empty;
                code = GlobalResultCode.ERR_INTERNAL;
                logger?.LogError("Unexpected error - stack trace:{0}{1}", Environment.NewLine, ex);
            }

            return new InternalErrorInfo {
                Code = (int)code,
                Message = desc
            };
        }

        internal virtual string BuildSerializedErrorResponse(GlobalResultCode code, string desc) {
            // Produces indented JSON with null data, unlike Serialize, which uses
            // SerializeToString.
            return JsonConvert.SerializeObject(new GlobalResponse<EmptyData>(new Result(code, desc), null), Formatting.Indented);
        }
    }

    public static class InternalErrorMiddlewareExtensions {
        public static IApplicationBuilder UseInternalErrorMiddleware(this IApplicationBuilder builder) {
            return builder.UseMiddleware<InternalErrorMiddleware>();
        }

        public static IApplicationBuilder UseInternalErrorMiddlewareV3(this IApplicationBuilder builder) {
            return builder.UseMiddleware<InternalErrorMiddlewareV3>();
        }
    }
}
