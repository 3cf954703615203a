using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.DI.ApplicationContext;

/// <inheritdoc cref="IApplicationContext"/>
public class ApplicationContext : IApplicationContext
{
    private readonly object m_Lock = new(); // For Oject Locking
    private CancellationToken m_ApplicationFinishToken;
    private readonly Dictionary<string, string> m_DiagnosticsMetadata = new();

    /// <inheritdoc/>
    public CancellationToken ApplicationFinishToken
    {
        get
        {
            lock (m_Lock)
            {
                return m_ApplicationFinishToken;
            }
        }
    }

    /// <inheritdoc/>
    public Dictionary<string, string> DiagnosticsMetadata
    {
        get
        {
            lock (m_Lock)
            {
                // Returns a copy, so callers read and change it outside the lock without
                // touching the context's own dictionary.
                return new Dictionary<string, string>(m_DiagnosticsMetadata);
            }
        }
    }

    /// <inheritdoc/>
    public string ApplicationName
    {
        get
        {
            lock (m_Lock)
            {
                // Null when no name has been set or it was removed by passing null.
                m_DiagnosticsMetadata.TryGetValue(DiagnosticsMetadataConstants.SenderApplicationName, out string value);
                return value;
            }
        }
    }

    /// <inheritdoc/>
    public string ApplicationId
    {
        get
        {
            lock (m_Lock)
            {
                m_DiagnosticsMetadata.TryGetValue(DiagnosticsMetadataConstants.SenderApplicationId, out string value);
                return value;
            }
        }
    }

    /// <inheritdoc/>
    public IApplicationContext SetApplicationFinishToken(CancellationToken value)
    {
        lock (m_Lock)
        {
            m_ApplicationFinishToken = value;
            return this;
        }
    }

    /// <inheritdoc/>
    public IApplicationContext SetApplicationIdentification(string applicationName, string applicationId = null)
    {
        lock (m_Lock)
        {
            // A null argument removes the key, so the matching getter returns null again instead
            // of keeping an older value.
            if (applicationName is not null)
            {
                m_DiagnosticsMetadata[DiagnosticsMetadataConstants.SenderApplicationName] = applicationName;
            }
            else
            {
                m_DiagnosticsMetadata.Remove(DiagnosticsMetadataConstants.SenderApplicationName);
            }
            if (applicationId is not null)
            {
                m_DiagnosticsMetadata[DiagnosticsMetadataConstants.SenderApplicationId] = applicationId;
            }
            else
            {
                m_DiagnosticsMetadata.Remove(DiagnosticsMetadataConstants.SenderApplicationId);
            }
        }
        return this;
    }

    /// <inheritdoc/>
    public IApplicationContext AddDiagnosticsMetadata(Dictionary<string, string> value)
    {
        // Null input is ignored, and the instance is still returned for chaining.
        if (value is not null)
        {
            lock (m_Lock)
            {
                // These keys share the dictionary with the identification keys that
                // ApplicationName and ApplicationId read.
                m_DiagnosticsMetadata.AddRange(value);
            }
        }
        return this;
    }
}

/// <summary>
/// Provides extension methods for working with the ApplicationContext within the DI container.
/// </summary>
public static class ApplicationContextExtensions
{
    /// <summary>
    /// Adds an ApplicationContext to the specified IServiceCollection and returns the resulting ApplicationContext.
    /// </summary>
    /// <param name="services">The IServiceCollection to which the ApplicationContext is added.</param>
    /// <returns>The resulting ApplicationContext.</returns>
    public static IApplicationContext AddApplicationContext(this IServiceCollection services)
    {
        // Registered as a single instance and returned, so it can be configured before the
        // provider is built, and every resolution gets this same object.
        ApplicationContext result = new();
        services.AddSingleton<IApplicationContext>(result);
        return result;
    }

    /// <summary>
    /// Retrieves an instance of IApplicationContext from the specified IServiceProvider, or throws an exception if it cannot be resolved.
    /// </summary>
    /// <param name="serviceProvider">The IServiceProvider from which to retrieve the IApplicationContext instance.</param>
    /// <returns>An instance of IApplicationContext retrieved from the IServiceProvider.</returns>
    public static IApplicationContext GetApplicationContext(this IServiceProvider serviceProvider)
    {
        // Throws InvalidOperationException when AddApplicationContext was not called on the
        // service collection.
        return serviceProvider.GetRequiredService<IApplicationContext>();
    }
}
