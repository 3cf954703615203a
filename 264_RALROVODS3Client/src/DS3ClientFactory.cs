using RALROVO.DS3.Shared;
using RALROVO.Service.Client;
using RALROVO.Service.Shared;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Text.Json;

namespace RALROVO.DS3.Client
{
   /// <summary>
   /// Factory class which is used to conveniently create valid DS3 Client object.
   /// </summary>
   public class DS3ClientFactory : IDS3ClientFactory
   {
      private readonly ILoggerFactory m_LoggerFactory;
      private readonly IStatisticsService m_StatisticsService;
      private readonly IHttpClientFactory m_HttpClientFactory;

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="httpClientFactory">IHttpClientFactory instance.</param>
      /// <param name="loggerFactory">Logger Factory instance.</param>
      /// <param name="statisticsService">Stat Service instance.</param>
      public DS3ClientFactory(
         IHttpClientFactory httpClientFactory,
         ILoggerFactory loggerFactory,
         IStatisticsService statisticsService
         )
      {
         // Any of the three may be null; only the HTTP factory is null-checked here, the others
         // pass to the settings unchanged.
         m_HttpClientFactory = httpClientFactory;
         m_LoggerFactory = loggerFactory;
         m_StatisticsService = statisticsService;
      }

      /// <summary>
      /// Creates new client object for the DS3 Service with the given service Id using the HttpClient named "DS3[serviceId]" from the injected IHttpClientFactory instance.
      /// </summary>
      /// <param name="serviceId">Id of the DS3 Service to connect to.</param>
      /// <param name="serviceBaseUri">URI to the DS3 Service to connect to. May be specified instead of serviceId</param>
      /// <returns></returns>
      public IDS3Client CreateClient(
         string serviceId,
         string serviceBaseUri
         )
      {
         // The HttpClient name is "DS3" when serviceId is null or empty, else "DS3[id]", e.g.
         // "DS3[7]". Named-client configuration must use the same pattern. With no
         // IHttpClientFactory, CustomHttpClient stays null.
         IDS3Client client =
            new DS3Client(
               new DS3ClientSettings()
               {
                  ServiceId = serviceId,
                  ServiceBaseUri = serviceBaseUri,
                  LoggerFactory = m_LoggerFactory,
                  StatisticsService = m_StatisticsService,
                  CustomHttpClient = m_HttpClientFactory?.CreateClient(string.IsNullOrEmpty(serviceId) ? "DS3" : "DS3[" + serviceId + "]"),
                  DisposeCustomHttpClient = true
               }
               );

         return client;
      }
   }
}
