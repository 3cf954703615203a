/*
 * Registers the DS3 client in a dependency injection container by passing its interface,
 * implementation and settings types to the shared AddClient helper.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using RALROVO.Service.Client.BaseClient;

namespace RALROVO.DS3.Client
{
    public static class DS3ClientExtensions
    {
        /// <summary>
        /// The configuration section, init options and interceptor are passed through unchanged.
        /// </summary>
        public static IServiceCollection AddDS3Client(this IServiceCollection services, IConfigurationSection clientConfigurationSection, ClientInitOptions initOptions = null, Action<DS3ClientSettings> settingsInterceptor = null)
        {
            return services.AddClient<IDS3Client, DS3Client, DS3ClientSettings>(clientConfigurationSection, initOptions, settingsInterceptor);
        }
    }
}
