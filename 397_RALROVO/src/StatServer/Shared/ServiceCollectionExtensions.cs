/*
 * Wires statistics into an ASP.NET Core app. One extension registers an IStatisticsService
 * singleton and returns it. The other sets the path prefix to omit and adds StatisticsMiddleware
 * to the pipeline.
 */
using RALROVO.StatServer.Shared;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace RALROVO.StatServer.Shared
{
    /// <summary>
    /// Extension methods for the <see cref="StatisticsMiddleware"/> class.
    /// </summary>
    public static class StatisticsMiddlewareExtensions
    {
        public static IApplicationBuilder UseStatisticsMiddleware(this IApplicationBuilder builder, string requestPathBeginningToOmit)
        {
            // The prefix is a static field that the middleware constructor copies, so it must be
            // set before the middleware is built; changing it later does not affect an instance
            // that already exists.
            StatisticsMiddleware.RequestPathBeginningToOmit = requestPathBeginningToOmit;
            return builder.UseMiddleware<StatisticsMiddleware>();
        }
    }

    public static class StatisticsServicesExtensions
    {
        public static IStatisticsService AddStatistics(this IServiceCollection services, IConfigurationSection statServerConfiguration, string dataSource, ILoggerFactory loggerFactory)
        {
            IStatisticsService statService = null;
            // A null configuration section gives a NullStatisticsService, so the service is still
            // registered and can be resolved.
            if (statServerConfiguration == null)
            {
                statService = new NullStatisticsService();
            }
            else
            {
                statService = StatisticsService.Init(statServerConfiguration, dataSource, loggerFactory);
            }
            // The same instance is both registered and returned, so the caller can use it before
            // the container is built.
            services.AddSingleton<IStatisticsService>(statService);
            return statService;
        }
    }
}
