using RALROVO.Service.Client;
using RALROVO.Service.Shared;
using RALROVO.StatServer.Shared;
using System.Net.Http;
using Microsoft.Extensions.Logging;

namespace RALROVO.DS3.Client
{
   /// <summary>
   /// Settings class used to initialize a new instance of the DS3Client to connect to the DS3 Service via its Service Id.
   /// </summary>
   public class DS3ClientSettings
   {
      /// <summary>
      /// Id of the DS3 Service.
      /// </summary>
      public string ServiceId;

      /// <summary>
      /// Base URI for making API calls on the DS3 Service.
      /// </summary>
      public string ServiceBaseUri;

      /// <summary>
      /// Optional, custom HTTP Client instance.
      /// </summary>
      public HttpClient CustomHttpClient;

      /// <summary>
      /// Optional. ILoggerFactory instance.
      /// </summary>
      public ILoggerFactory LoggerFactory;

      /// <summary>
      /// Optional. IStatisticsService instance.
      /// </summary>
      public IStatisticsService StatisticsService;

      /// <summary>
      /// Optional. True to have the DS3Client also dispose the custom HTTP Client on dispose.
      /// </summary>
      public bool DisposeCustomHttpClient;
   }
}
