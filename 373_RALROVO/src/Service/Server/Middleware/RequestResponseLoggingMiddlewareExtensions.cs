/*
 * Registers RequestResponseLoggingMiddleware in the ASP.NET Core pipeline through one
 * IApplicationBuilder extension call.
 */
using Microsoft.AspNetCore.Builder;

namespace RALROVO.Service.Server.Middleware
{
    public static class RequestResponseLoggingMiddlewareExtensions
    {
        public static IApplicationBuilder UseRequestResponseLogging(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<RequestResponseLoggingMiddleware>();
        }
    }
}
