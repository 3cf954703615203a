/*
 * Builds configuration from appsettings.json in the executable's directory, with command-line
 * arguments added last so a key given as an argument overrides the file. It then builds the web
 * host from that configuration and forces the engine singleton into existence before Run starts
 * listening.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Engine;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DebugDiagnostic;

namespace RALROVO.NetCore.Domain2.Host
{
    /// <summary>
    /// The start of the ASP.NET Core Domain2 server, which no part holds. It binds 410's options from
    /// appsettings.json (one section each), creates the engine (which starts the store on MariaDB and the auth
    /// provider) and serves 406's controllers with Kestrel at Urls (127.0.0.1).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            IConfiguration config = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .AddCommandLine(args)
                .Build();

            IWebHost host = BuildWebHost(config);
            // Resolving the singleton constructs it now, so its construction and any failure in it
            // happen before the server accepts requests, not on the first request that needs it.
            host.Services.GetRequiredService<Domain2ApiImpl>();
            host.Run();
        }

        public static IWebHost BuildWebHost(IConfiguration config)
        {
            return new WebHostBuilder()
                .UseKestrel()
                .UseConfiguration(config)
                .UseUrls(config["Urls"])
                .ConfigureLogging(logging => logging.AddConfiguration(config.GetSection("Logging")).AddConsole())
                .ConfigureServices(services =>
                {
                    // Each Configure binds one section to an options type for IOptions injection.
                    // A missing section leaves that type's defaults and raises no error.
                    services.Configure<AuthConfig>(config.GetSection("Auth"));
                    services.Configure<AuthModulesConfig>(config.GetSection("AuthModules"));
                    services.Configure<CacheConfig>(config.GetSection("Cache"));
                    services.Configure<SmtpConfig>(config.GetSection("Smtp"));
                    services.Configure<StoreConfig>(config.GetSection("Store"));
                    services.Configure<StoreModulesConfig>(config.GetSection("StoreModules"));
                    services.Configure<EngineConfig>(config.GetSection("Engine"));
                    services.Configure<TimePerfVer2Config>(config.GetSection("TimePerfVer2"));
                    services.Configure<CallIdentifierConfig>(config.GetSection("CallIdentifier"));
                    // One instance serves the whole process: the same one Main resolves before
                    // Run.
                    services.AddSingleton<Domain2ApiImpl>();
                    services.AddMvc();
                })
                .Configure(app => app.UseMvc())
                .Build();
        }
    }
}
