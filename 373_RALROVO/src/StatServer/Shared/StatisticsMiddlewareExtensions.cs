/*
 * Registration helpers for request statistics. AddStatistics uses a NullStatisticsService when no
 * stat server configuration is given and otherwise initialises a StatisticsService; either way it
 * registers that instance as a singleton. UseStatisticsMiddleware records the path prefix to strip
 * from call names and adds StatisticsMiddleware to the pipeline.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace RALROVO.StatServer.Shared
{
	public class StatisticsMiddlewareOptions
	{
		public string Uri { get; set; }
	}

	public static class StatisticsServicesExtensions
	{
		public static IStatisticsService AddStatistics(
			this Microsoft.Extensions.DependencyInjection.IServiceCollection services,
			Microsoft.Extensions.Configuration.IConfigurationSection statServerConfiguration,
			string dataSource,
			ILoggerFactory loggerFactory)
		{
			IStatisticsService statisticsService;
			if (statServerConfiguration == null)
				statisticsService = new NullStatisticsService();
			else
				statisticsService = StatisticsService.Init(statServerConfiguration, dataSource, loggerFactory);

			services.AddSingleton(statisticsService);			
			// The same instance is returned as well as registered, so the caller can use it
			// directly.
			return statisticsService;
		}
	}

	public static class StatisticsMiddlewareExtensions
	{
		public static IApplicationBuilder UseStatisticsMiddleware(this IApplicationBuilder builder, string requestPathBeginningToOmit)
		{
			// Set through a static field, so it applies to every StatisticsMiddleware instance
			// constructed afterwards.
			StatisticsMiddleware.RequestPathBeginningToOmit = requestPathBeginningToOmit;
			return builder.UseMiddleware<StatisticsMiddleware>();
		}
	}
}
