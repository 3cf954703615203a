/*
 * Wraps the rest of the ASP.NET Core pipeline and turns any exception it throws into a JSON error
 * body. ResponseException.ToGlobalResponse picks the code and description, the error is logged,
 * and the virtual BuildSerializedErrorResponse produces the text that is written. The V3 subclass
 * overrides only that method to emit the V3 response shape. The extension methods register one
 * variant or the other.
 */
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core2.Rest;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace RALROVO.Core.Rest.Middleware
{
    /// <summary>
    /// Middleware for arresting exception from web application.
    /// </summary>
    public class InternalErrorMiddlewareV3  : InternalErrorMiddleware
    {
        public InternalErrorMiddlewareV3(RequestDelegate next, ILogger<InternalErrorMiddleware> logger, IApplicationLifetime applicationLifetime) : base(next, logger, applicationLifetime)
        {
        }

        /// <summary>
        /// Only Cancelled maps to the V3 Cancelled code. Every other code, including Ok, becomes V3
        /// InternalError. The data part is null and no serializer settings are passed.
        /// </summary>
        internal override string BuildSerializedErrorResponse(GlobalResultCode code, string desc)
        {
            return NewtonsoftHelper.SerializeToString(
                new ResponseV3<BaseResponseDataV3>(new ResultV3(GlobalResultCode.Cancelled == code ? V3BaseResultCode.Cancelled : V3BaseResultCode.InternalError, desc), null), 
                null);
        }
    }


    /// <summary>
    /// Middleware for arresting exception from web application.
    /// </summary>
    public class InternalErrorMiddleware
    {
        private ILogger m_Logger;
        private readonly RequestDelegate m_Next;
        private readonly IApplicationLifetime m_ApplicationLifetime;

        public InternalErrorMiddleware(RequestDelegate next, ILogger<InternalErrorMiddleware> logger, IApplicationLifetime applicationLifetime)
        {
            // The next delegate is required. The logger and lifetime are stored as given.
            m_Next = next ?? throw new ArgumentNullException(nameof(next));

            m_Logger = logger;
            m_ApplicationLifetime = applicationLifetime;
        }

        public async Task Invoke(HttpContext httpContext)
        {
            try
            {
                // If the downstream pipeline completes without throwing, the response is left
                // untouched.
                await m_Next(httpContext);

                return;
            }
            catch (Exception ex)
            {
                // The code and description come from the first recognized exception in the chain,
                // as computed by ToGlobalResponse.
                GlobalResponse<EmptyData> response = ResponseException.ToGlobalResponse<EmptyData>(ex);

                var code = response.Result?.Code;
                string desc = response.Result?.Desc;

                // Only the content type is set here. The status code is left as it already was.
                httpContext.Response.ContentType = "application/json";

                m_Logger.LogError(ex, $"Internal Exception Middleware caught exception with code '{code}': '{desc}'.");

                // A missing Result would be reported as Ok. Otherwise the stored int is cast back
                // to GlobalResultCode.
                var responseBody = BuildSerializedErrorResponse(response.Result == null ? GlobalResultCode.Ok : (GlobalResultCode)response.Result.Code, desc);

                await httpContext.Response.WriteAsync(responseBody);                              
                
                return;
            }
        }

        internal virtual string BuildSerializedErrorResponse(GlobalResultCode code, string desc)
        {
            // Indented JSON in the GlobalResponse shape, with null data.
            return JsonConvert.SerializeObject(new GlobalResponse<EmptyData>(new Result(code, desc), null), Newtonsoft.Json.Formatting.Indented);
        }
    }

    // Extension method used to add the middleware to the HTTP request pipeline.
    public static class InternalErrorMiddlewareExtensions
    {
        public static IApplicationBuilder UseInternalErrorMiddleware(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<InternalErrorMiddleware>();
        }

        public static IApplicationBuilder UseInternalErrorMiddlewareV3(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<RALROVO.Core.Rest.Middleware.InternalErrorMiddlewareV3>();
        }
    }
}
