/*
 * Maps an orchestrator DomainServer description onto the domain wrapper's client configuration,
 * returning null for a null server.
 */
using RALROVO.DomainWrapper.Client;
using RALROVO.SCADA.Orchestrator.Shared;
using System;

namespace RALROVO.SCADA.Shared.Orchestrator
{
  public static class OrchestratorConverters
  {
    public static DomainWrapperClientConfig ConvertDomainConfig(DomainServer domainServer)
    {
      DomainWrapperClientConfig clientConfig = null;
      if (domainServer != null)
      {
        clientConfig = new DomainWrapperClientConfig();
        clientConfig.DSUri = domainServer.Url;
        // Matches the enum name of domainServer.Type against the DSType names, ignoring case. If
        // no name matches, TryParse leaves DSType at the enum's default value instead of failing.
        Enum.TryParse(domainServer.Type.ToString(), true, out clientConfig.DSType);

        // A null DS2Config stays null. Otherwise its token settings are copied field by field.
        clientConfig.DS2Config = domainServer.DS2Config == null ? null : new DomainWrapperClientDS2Config()
        {
          PersistentTokens = domainServer.DS2Config.PersistentTokens,
          PersistentTokenMapping_IisFrontend = domainServer.DS2Config.PersistentTokenMappingIisFrontend,
          PersistentTokenMapping_ShortUrl = domainServer.DS2Config.PersistentTokenMappingShortUrl,
          PersistentTokenMapping_IisFrontendPassword = domainServer.DS2Config.PersistentTokenMappingIisFrontendPassword,
          PersistentTokenMapping_ShortUrlPassword = domainServer.DS2Config.PersistentTokenMappingShortUrlPassword
        };
      }

      return clientConfig;
    }
  }
}
