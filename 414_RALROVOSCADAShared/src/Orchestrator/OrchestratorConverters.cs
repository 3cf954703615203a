/*
 * Maps an orchestrator DomainServer onto a DomainWrapperClientConfig: it copies the URL, matches
 * the server type to the client enum by name, and copies the DS2 persistent-token settings field
 * by field into a new DS2 config.
 */
using System;
using RALROVO.DomainWrapper.Client;
using RALROVO.SCADA.Orchestrator.Shared;

namespace RALROVO.SCADA.Shared.Orchestrator
{
    public static class OrchestratorConverters
    {
        public static DomainWrapperClientConfig ConvertDomainConfig(DomainServer domainServer)
        {
            DomainWrapperClientConfig domainClientConfig = null;

            // A null server yields null, and a null DS2Config leaves the client's DS2Config null.
            if (domainServer != null)
            {
                domainClientConfig = new DomainWrapperClientConfig();

                domainClientConfig.DSUri = domainServer.Url;

                // Matching is by member name, ignoring case. If no name matches, the return value
                // is ignored and DSType gets the enum's default (zero) value.
                Enum.TryParse(domainServer.Type.ToString(), true, out DomainWrapperClient.DomainClientType domainClientType);
                domainClientConfig.DSType = domainClientType;

                domainClientConfig.DS2Config = (domainServer.DS2Config != null) ? new DomainWrapperClientDS2Config
                {
                    PersistentTokens = domainServer.DS2Config.PersistentTokens,
                    PersistentTokenMapping_IisFrontend = domainServer.DS2Config.PersistentTokenMappingIisFrontend,
                    PersistentTokenMapping_ShortUrl = domainServer.DS2Config.PersistentTokenMappingShortUrl,
                    PersistentTokenMapping_IisFrontendPassword = domainServer.DS2Config.PersistentTokenMappingIisFrontendPassword,
                    PersistentTokenMapping_ShortUrlPassword = domainServer.DS2Config.PersistentTokenMappingShortUrlPassword,
                } : null;
            }

            return domainClientConfig;
        }
    }
}
