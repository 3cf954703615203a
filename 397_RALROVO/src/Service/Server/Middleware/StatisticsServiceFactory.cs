/*
 * Picks the IStatisticsService implementation from the bound settings. When Enabled is true it
 * builds a real StatisticsService from the settings, application context and logger factory;
 * otherwise it returns a NullStatisticsService. Each call creates a new instance, and the DI
 * registration calls it only once for its singleton.
 */
using RALROVO.Core.DI.ApplicationContext;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace RALROVO.Service.Server.Middleware;

/// <summary>
/// Továrna pro rozhraní <see cref="IStatisticsService"/>
/// </summary>
public class StatisticsServiceFactory
{
    private readonly ILoggerFactory m_LoggerFactory;
    private readonly IApplicationContext m_ApplicationContext;
    private readonly IOptions<StatisticsServiceSettings> m_Settings;

    /// <summary>Konstruktor - difuse</summary>
    public StatisticsServiceFactory(
        IOptions<StatisticsServiceSettings> settings,
        IApplicationContext applicationContext,
        ILoggerFactory loggerFactory)
    {
        this.m_Settings = settings;
        this.m_LoggerFactory = loggerFactory;
        m_ApplicationContext = applicationContext;
    }

    /// <summary>
    /// Poskytne statistics service podle aktuální konfigurace.
    /// </summary>
    public IStatisticsService GetStatisticsService()
    {
        // Reading Value binds the options on first access; Enabled falls back to false when
        // neither configuration nor a parsed Uri set it.
        if (m_Settings.Value.Enabled)
        {
            return new StatisticsService(
                m_Settings,
                m_ApplicationContext,
                m_LoggerFactory);
        }
        else
        {
            return new NullStatisticsService();
        }
    }
}
