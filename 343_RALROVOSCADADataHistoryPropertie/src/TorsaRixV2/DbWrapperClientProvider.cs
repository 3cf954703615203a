/*
 * Builds wrappers per TorsaRix profile from settings read once at construction. Each GetClient
 * call creates a new TorsaRix client, while JSON and raw clients are cached per profile URL and
 * shared by every wrapper for that URL. A raw client is attached only after a ping reports
 * support, and that answer is cached per URL too. Service URLs for the JSON and raw clients come
 * from the profile URL by string replacement.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using RALROVO.Db.ServerAccess;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.Server.Shared.RawApi.Client;
using RALROVO.Db.V3.Client;
using Microsoft.Extensions.Configuration;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    internal class DbWrapperClientProvider
    {
        private readonly DbWrapperClientConfiguration m_Configuration;
        /// <summary>
        /// Keyed by the profile URL string exactly, so two spellings of one server get separate
        /// clients.
        /// </summary>
        private readonly ConcurrentDictionary<string, RawApiClient> m_RawApiDbClients = new();
        private readonly ConcurrentDictionary<string, DbClient> m_JsonApiDbClients = new();
        /// <summary>
        /// False results are cached as well, so a URL that failed the ping is not probed again for
        /// this provider's lifetime.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> m_RawApiSupported = new();

        public DbWrapperClientProvider(IConfiguration configuration)
        {
            m_Configuration = new();
            // Keys missing from the section keep their defaults; with no section, every flag is
            // false and all calls use the TorsaRix client.
            configuration.GetSection("Server:DbWrapperClient").Bind(m_Configuration);
        }

        public async ValueTask<DbWrapperClient> GetClient(TorsaRixProfile profile)
        {
            // A fresh JalmeDor client is created on every call and is owned by the returned wrapper.
            var torsaRixClient = CreateTorsaRixClient(profile.Url, profile.UserName, profile.Password.Text);
            RawApiClient rawApiDbClient = null;
            DbClient jsonApiDbClient = null;

            if (m_Configuration.JsonApi.Enabled)
                jsonApiDbClient = m_JsonApiDbClients.GetOrAdd(profile.Url, CreateJsonApiDbClient);

            // Short-circuits, so no ping is sent unless a raw flag is set.
            if (m_Configuration.RawApi.Enabled && await IsRawApiSupported(profile.Url, profile.UserName, profile.Password.Text))
                rawApiDbClient = m_RawApiDbClients.GetOrAdd(profile.Url, CreateRawApiClient);

                return new DbWrapperClient(m_Configuration, new Credentials(profile.UserName, profile.Password.Text), torsaRixClient,
                    rawApiDbClient, jsonApiDbClient);
        }

        private static DbClient CreateJsonApiDbClient(string url)
        {
            var sockets = GetHandler();
            // The second argument makes the client dispose the handler when it is disposed.
            var client = new HttpClient(sockets, true);
            var settings = new DbClientSettings { Uri = GetJsonApiUrl(url) };

            return new DbClient(settings, null, client, null, null);
        }

        private static RawApiClient CreateRawApiClient(string url)
        {
            var sockets = GetHandler();
            var client = new HttpClient(sockets, true);
            var dao = new RawApiDao(client, GetRawApiUrl(url));
            var clientMapper = new RawApiPayloadMapper();
            return new RawApiClient(dao, clientMapper, compression: TransportCompression.Gzip);
        }

        private static TorsaRixClient CreateTorsaRixClient(string url, string username, string password)
        {
            var address = new Uri(url);
            TorsaRixClient torsaRixClient;
            // Picks the endpoint configuration name by scheme; Uri reports the scheme in lower
            // case.
            if (address.Scheme == "https")
                torsaRixClient = new TorsaRixClient(false, "TorsaRixHttpsAccess", address);
            else
                torsaRixClient = new TorsaRixClient(false, "TorsaRixAccess", address);

            torsaRixClient.Credentials = new Credentials(username, password);
            return torsaRixClient;
        }

        private async ValueTask<bool> IsRawApiSupported(string url, string username, string password)
        {
            if (m_RawApiSupported.TryGetValue(url, out var supported))
                return supported;

            // A throwaway client only for the ping, disposed in finally; if the ping throws,
            // nothing is cached and the next call tries again.
            var jsonApiDbClient = CreateRawApiClient(url);
            try
            {
                var ping = await jsonApiDbClient.Ping(new Credentials(username, password), "");
                // If two calls race for a new URL, both ping and the first stored answer stays.
                m_RawApiSupported.TryAdd(url, ping);
                return ping;
            }
            finally
            {
                jsonApiDbClient?.Dispose();
            }
        }

        private static string GetJsonApiUrl(string url)
        {
            return url.Replace("/TorsaRixAccess", "");
        }

        private static string GetRawApiUrl(string url)
        {
            return url.Replace("/TorsaRixAccess", "/api-db/raw");
        }

        /// <summary>
        /// Connections older than 60 minutes are not reused, so long-lived cached clients open new
        /// ones and pick up DNS changes.
        /// </summary>
        private static HttpMessageHandler GetHandler()
            => new SocketsHttpHandler() { PooledConnectionLifetime = TimeSpan.FromMinutes(60) };
    }
}
