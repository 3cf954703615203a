/*
 * Wires the statistics client into dependency injection and sends one start-up metric.
 * AddStatisticsService registers an IApplicationContext if none is present, binds
 * StatisticsServiceSettings from the given configuration section, and registers a singleton
 * StatisticsServiceFactory. The singleton IStatisticsService is then built through that factory.
 * SendStartServiceStatistics depends on that registration, so it must run on a provider built
 * after AddStatisticsService.
 */
using System;
using System.Linq;
using RALROVO.Core.DI.ApplicationContext;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace RALROVO.Service.Server.Middleware;

/// <summary>
/// Extension metody pro inicializaci StatisticsService služby.
/// </summary>
public static class StatisticsServiceExtensions
{
    /// <summary>
    /// Registruje StatisticsService v DI, včetně vstupních potřeb.
    /// </summary>
    public static IServiceCollection AddStatisticsService(this IServiceCollection services, IConfigurationSection configurationSection)
    {
        if (services == null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        // Register application context service (if not already registered)
        if (!services.Any(descriptor => descriptor.ServiceType == typeof(IApplicationContext)))
        {
            // Checking the existing descriptors first means an application context the host
            // registered earlier is not added a second time.
            services.AddApplicationContext();
        }

        // Options
        services.AddOptions<StatisticsServiceSettings>().Configure<IConfiguration>(
            (settings, configuration) => { configurationSection.Bind(settings); });

        // Services
        services.AddSingleton<StatisticsServiceFactory>();
        // The factory runs once, on the first request for IStatisticsService, so the Enabled value
        // seen at that moment decides the implementation for the provider's lifetime.
        services.AddSingleton<IStatisticsService>(
            serviceProvider => serviceProvider
                .GetService<StatisticsServiceFactory>()
                .GetStatisticsService());

        return services;
    }

    /// <summary>
    /// Poslání statistiky o startu service.
    /// </summary>
    public static void SendStartServiceStatistics(this IServiceProvider serviceProvider)
    {
        // GetRequiredService throws if AddStatisticsService was never applied to the collection
        // this provider came from.
        var statisticsService = serviceProvider.GetRequiredService<IStatisticsService>();
        var statisticsMessage = statisticsService.CreateNewMessage(true, null);
        statisticsMessage.MessageData.Add(statisticsService.CreateNewMessageData(true,
            "/core/startTotalCount", 1, 0, MessageOperation.INCREMENT, null));
        statisticsService.SendMessage(statisticsMessage, null);
    }
}
