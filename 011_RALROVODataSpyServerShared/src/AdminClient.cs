/*
 * Posts channel credential checks to the Data Spy admin API and returns whether the server
 * accepted them. The private constructor receives the HTTP client, base URL and admin login that
 * the public constructors pass in, and every call reuses them. CheckChannelCredentials puts the
 * admin login and the caller's channel credentials into a CheckChannelCredentialsInputMessage. It
 * wraps that message under a "msg" key and posts it as JSON. It then reads the ValidCredentials
 * flag from the CheckChannelCredentialsOutputMessage that comes back.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace RALROVO.DataSpy.Server.Shared
{
    public class AdminClient
    {
        /// <summary>
        /// Base address stored without a trailing slash; request URLs are built by appending "/"
        /// and the operation name.
        /// </summary>
        private readonly Uri m_BaseUrl;
        private readonly ILogger? m_Logger;
        private readonly HttpClient m_HttpClient;
        /// <summary>
        /// Admin login sent as the Credentials of every admin request, separate from the channel
        /// credentials being checked.
        /// </summary>
        private readonly string m_AdminUser;
        private readonly string m_AdminPassword;

        /// <inheritdoc cref="AdminClient(ILoggerFactory, string,string,string)"/>
        public AdminClient(ILoggerFactory loggerFactory, string baseUrl, string adminUser, string adminPassword)
            : this(loggerFactory, new HttpClient(), baseUrl, adminUser, adminPassword)
        {
        }

        /// <inheritdoc cref="AdminClient(ILoggerFactory, string,string,string)"/>
        public AdminClient(ILoggerFactory loggerFactory, IHttpClientFactory httpClientFactory)
            : this(
                loggerFactory,
                httpClientFactory.CreateClient(),
                "todo from config",
                "todo from config",
                "todo from config")
        {
        }

        /// <summary>
        /// Create a client to communicate with
        /// Data Spy admin API
        /// </summary>
        /// <param name="httpClient">the htp client</param>
        /// <param name="baseUrl">base url of the server (ex: http://server/) </param>
        /// <param name="adminUser">admin user</param>
        /// <param name="adminPassword">admin password </param>
        private AdminClient(ILoggerFactory loggerFactory, HttpClient httpClient, string baseUrl, string adminUser, string adminPassword)
        {
            m_BaseUrl = new Uri(baseUrl.TrimEnd('/'));
            // The null-conditional operator allows a null factory, which leaves the logger null.
            m_Logger = loggerFactory?.CreateLogger<AdminClient>();
            m_HttpClient = httpClient;
            m_AdminUser = adminUser;
            m_AdminPassword = adminPassword;
        }

        public async Task<bool> CheckChannelCredentials(string channeId, string user, string password)
        {
            var requestUrl = m_BaseUrl.AbsoluteUri.TrimEnd('/') + "/" + "CheckChannelCredentials";

            var msg = new CheckChannelCredentialsInputMessage
            {
                Credentials = new AdminCredentials
                {
                    User = m_AdminUser,
                    Password = m_AdminPassword
                },
                ChannelIdAndCredentials = new ChannelIdAndCredentials
                {
                    ChannelId = channeId,
                    Credentials = new ChannelCredentials
                    {
                        User = user,
                        Password = password
                    }
                }
            };

            var msgSerialized = JsonSerializer.Serialize(msg);

            // The serialized message is wrapped by hand in the {"msg": ...} shape that
            // AdminMessageInputWarpper describes.
            var json = "{\"msg\":" + msgSerialized + "}";


            using var content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            using var httpResp = await m_HttpClient.PostAsync(requestUrl, content);

            var respStr = await httpResp.Content.ReadAsStringAsync();

            // Default serializer options are used, so only the JsonPropertyName attributes on the
            // message classes map the JSON keys.
            var result = JsonSerializer.Deserialize<CheckChannelCredentialsOutputMessage>(respStr);

            return result!.ValidCredentials;
        }
    }
}
