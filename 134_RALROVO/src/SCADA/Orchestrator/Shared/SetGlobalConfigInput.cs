using Newtonsoft.Json;

using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;


namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class SetGlobalConfigInput : IRalrovoValidatable
    {
        /// <summary>
        /// Global configuration
        /// </summary>
        public GlobalConfig Config { get; set; }

        /// <summary>
        /// Set operation options
        /// </summary>
        public SetOptions Options { get; set; }

        #region IRalrovoValidatable impl
        /// <summary>
        /// Config is optional; Options is required so the set mode is always known.
        /// </summary>
        public void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateObject("config", Config, isRequired: false);
            ctx.ValidateObject("options", Options, isRequired: true);
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            ctx.RegisterValidator<GlobalConfig>((subctx, o) =>
            {
                // DomainServer, AuditServers and ScadaDefaultConfig must all be present; null
                // parts of a global config are rejected.
                subctx.ValidateObject("domainServer", o.DomainServer, isRequired: true);
                subctx.ValidateList("auditServers", o.AuditServers, isRequired: true);
                subctx.ValidateObject("scadaDefaultConfig", o.ScadaDefaultConfig, isRequired: true);
            });
            ctx.RegisterValidator<DomainServer>((subctx, o) =>
            {
                // Whitespace-only URLs count as empty.
                subctx.ValidateValue("url", System.String.IsNullOrWhiteSpace(o.Url), "Cannot be empty.");
            }); 
            // Only Type is required for an audit entry; Url may be empty.
            ctx.RegisterValidator<Audit>((subctx, o) =>
            {
                subctx.ValidateValue("type", System.String.IsNullOrWhiteSpace(o.Type), "Cannot be empty.");
            });
            ctx.RegisterValidator<ScadaDefaultConfig>((subctx, o) =>
            {
                // The providers list is required, but its items have no registered validator, so
                // empty ids pass.
                subctx.ValidateList("defaultHistoryValuesProviders", o.DefaultHistoryValuesProviders, isRequired: true);
            });
            ctx.RegisterValidator<SetOptions>((subctx, o) =>
            {
                subctx.ValidateValue("mode", !System.Enum.IsDefined(typeof(SetMode), o.Mode), "Unknown value.");
            });
        }
        #endregion
    }

    #endregion 

    #region Response

    /// <summary>
    /// Output parameters for API result
    /// </summary>
    public class SetGlobalConfigOutput : System.IEquatable<SetGlobalConfigOutput>
    {
        #region System.IEquatable impl
        /// <summary>
        /// Carries no data; always equal, even to null.
        /// </summary>
        public bool Equals(SetGlobalConfigOutput other)
        {
            return true;
        }
        #endregion
    }
    #endregion

    #region Configuration entities

    /// <summary>
    /// Global configurations
    /// </summary>
    public class GlobalConfig : System.IEquatable<GlobalConfig>
    {
        /// <summary>
        /// URL of domain server
        /// </summary>
        public DomainServer DomainServer { get; set; }

        /// <summary>
        /// Auditing servers
        /// </summary>
        public System.Collections.Generic.List<Audit> AuditServers { get; set; }

        /// <summary>
        /// Default config values for new scada
        /// </summary>
        public ScadaDefaultConfig ScadaDefaultConfig { get; set; }

        #region System.IEquatable impl
        public bool Equals(GlobalConfig other)
        {
            // Audit servers compare order-independently, sorted by Url; two lists differing only
            // in order are equal.
            return
                this.DomainServer.EqualsPair(other?.DomainServer) &&
                AuditServers.EqualsSorted(other?.AuditServers, o => o?.Url) &&
                ScadaDefaultConfig.EqualsPair(other?.ScadaDefaultConfig);
        }
        #endregion
    }

    /// <summary>
    /// Config values for new scada
    /// </summary>
    public class ScadaDefaultConfig : System.IEquatable<ScadaDefaultConfig>
    {
        /// <summary>
        /// Default history values providers for new scada
        /// </summary>
        public System.Collections.Generic.List<HistoryValuesProviderIdentification> DefaultHistoryValuesProviders { get; set; }

        #region System.IEquatable impl
        public bool Equals(ScadaDefaultConfig other)
        {
            // Providers compare as an unordered multiset using
            // HistoryValuesProviderIdentification.Equals.
            return this.DefaultHistoryValuesProviders.EqualsUnsorted(other?.DefaultHistoryValuesProviders);
        }
        #endregion
    }

    /// <summary>
    /// History values provider identification
    /// </summary>
    public class HistoryValuesProviderIdentification : System.IEquatable<HistoryValuesProviderIdentification>
    {
        /// <summary>
        /// Provider identity (guid)
        /// </summary>
        public System.Guid Id { get; set; }

        /// <summary>
        /// Comment about provider
        /// </summary>
        public string Comment { get; set; }

        #region System.IEquatable impl
        public bool Equals(HistoryValuesProviderIdentification other)
        {
            // Guard needed since Id is a value type and would otherwise be read from a null other.
            if (other == null)
                return false;

            // Comment is part of identity: the same Id with a different comment is unequal.
            return Id.EqualsPair(other.Id) && System.String.Equals(Comment, other?.Comment);
        }
        #endregion

    }

    /// <summary>
    /// URL of domain server
    /// </summary>
    public class DomainServer : System.IEquatable<DomainServer>
    {
        /// <summary>
        /// URL of domain server
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Type of target domain server
        /// </summary>
        public DomainServerType Type { get; set; }

        /// <summary>
        /// DS2 configs
        /// </summary>
        public DomainServerDS2Config DS2Config { get; set; }

        #region System.IEquatable impl
        public bool Equals(DomainServer other)
        {
            // The null check sits before Type because the enum is read directly; Url is compared
            // first, which already fails for a null other unless Url is null.
            return 
                System.String.Equals(Url, other?.Url) && 
                other != null && Type.Equals(other.Type) &&
                DS2Config.EqualsPair(other?.DS2Config);
        }
        #endregion
    }

    /// <summary>
    /// DS2 configs
    /// </summary>
    public class DomainServerDS2Config : System.IEquatable<DomainServerDS2Config>
    {
        /// <summary>
        /// Persistent tokens URL
        /// </summary>
        public string PersistentTokens { get; set; }

        /// <summary>
        /// Persistent token mapping iisfrontend files location
        /// </summary>
        public string PersistentTokenMappingIisFrontend { get; set; }

        /// <summary>
        /// Persistent token mapping short url location
        /// </summary>
        public string PersistentTokenMappingShortUrl { get; set; }

        /// <summary>
        /// Password for iisfrontend files
        /// </summary>
        public string PersistentTokenMappingIisFrontendPassword { get; set; }

        /// <summary>
        /// Password for short url file
        /// </summary>
        public string PersistentTokenMappingShortUrlPassword { get; set; }

        #region System.IEquatable impl
        /// <summary>
        /// All five fields compared ordinally, passwords included.
        /// </summary>
        public bool Equals(DomainServerDS2Config other)
        {
            return
                System.String.Equals(PersistentTokens, other?.PersistentTokens) &&
                System.String.Equals(PersistentTokenMappingShortUrlPassword, other?.PersistentTokenMappingShortUrlPassword) &&
                System.String.Equals(PersistentTokenMappingShortUrl, other?.PersistentTokenMappingShortUrl) &&
                System.String.Equals(PersistentTokenMappingIisFrontendPassword, other?.PersistentTokenMappingIisFrontendPassword) &&
                System.String.Equals(PersistentTokenMappingIisFrontend, other?.PersistentTokenMappingIisFrontend);
        }
        #endregion
    }

    /// <summary>
    /// Auditing server
    /// </summary>
    public class Audit : System.IEquatable<Audit>
    {
        /// <summary>
        /// Type of audit
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// URL of audit server
        /// </summary>
        public string Url { get; set; }

        #region System.IEquatable impl
        /// <summary>
        /// Both Type and Url must match; null equals null.
        /// </summary>
        public bool Equals(Audit other)
        {
            return System.String.Equals(Type, other?.Type) && System.String.Equals(Url, other?.Url);
        }
        #endregion
    }
    #endregion

    #region Helpers

    /// <summary>
    /// Typeof domain server
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum DomainServerType
    {
        /// <summary>DS1</summary>
        DS1 = 0,
        /// <summary>DS2</summary>
        DS2,
    }
    #endregion
}
