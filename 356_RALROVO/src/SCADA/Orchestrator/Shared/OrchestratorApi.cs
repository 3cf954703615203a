/*
 * Request and response message types for orchestrator operations: cloud and global configuration,
 * project creation, config deletion, domain listing, cache invalidation and project storage
 * configs, plus a helper that turns result codes into display text. Inputs that implement
 * IRalrovoValidatable split their checks in two. RegisterValidators registers one rule per nested
 * type on the context, and Validate starts from the top-level members under their wire names. Each
 * ValidateValue call flags an error when the condition passed to it is true. Outputs and config
 * types implement IEquatable by comparing members one by one through the Collections helpers, and
 * the types with no members compare equal to any argument.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    public static class OrchestratorResultCodeHelper
    {
        /// <summary>
        /// Maps each listed result code to a fixed English sentence; the text for ErrorByMessage
        /// only points the reader to a message carried elsewhere.
        /// </summary>
        public static string CodeToMessage(OrchestratorResultCode errorCode)
        {
            switch (errorCode)
            {
                case OrchestratorResultCode.OK: return "OK.";
                case OrchestratorResultCode.None: return "None.";
                case OrchestratorResultCode.InternalError: return "Internal error.";
                case OrchestratorResultCode.Cancelled: return "Operation cancelled.";
                case OrchestratorResultCode.TemporarilyUnavailable: return "Operation is temporarily unavailable.";
                case OrchestratorResultCode.InvalidParameters: return "Invalid parameters.";
                case OrchestratorResultCode.Storage_WrongRecordId: return "Bad format of record ID.";
                case OrchestratorResultCode.Storage_RecordNotFound: return "Record not found.";
                case OrchestratorResultCode.Storage_RecordAlreadyExists: return "Record already exists.";
                case OrchestratorResultCode.Storage_RecordIsAmbiguous: return "Record is ambiguous.";
                case OrchestratorResultCode.ErrorByMessage: return "See message.";
                // A defined member that is not listed above prints as its enum name followed by a
                // dot. An undefined value such as 99 cast into the enum prints its number instead
                // and gives "Unknown OrchestratorResultCode (99).".
                default: return Enum.IsDefined(typeof(OrchestratorResultCode), errorCode) ? $"{errorCode}." : $"Unknown OrchestratorResultCode ({errorCode}).";
            }
        }
    }

    public class GetCloudConfigInput
    {
    }

    public class GetCloudConfigOutput : IEquatable<GetCloudConfigOutput>
    {
        public CloudConfig Config { get; set; }

        /// <summary>
        /// Passing other?.Config hands a null argument to EqualsPair as a null config instead of
        /// dereferencing it here.
        /// </summary>
        public bool Equals(GetCloudConfigOutput other)
        {
            return Collections.EqualsPair(Config, other?.Config);
        }
    }

    public class SetCloudConfigInput : IRalrovoValidatable
    {
        public CloudConfig Config { get; set; }
        public SetOptions Options { get; set; }

        /// <summary>
        /// Config is validated with an extra false argument that Options does not get, so the two
        /// members are checked under different ValidateObject settings.
        /// </summary>
        public void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateObject("config", Config, false);
            ctx.ValidateObject("options", Options);
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            // CloudConfig has no members, so its registered rule performs no checks; it is
            // registered next to the SetOptions rule all the same.
            ctx.RegisterValidator<CloudConfig>((subctx, o) => {});
            ctx.RegisterValidator<SetOptions>((subctx, o) =>
            {
                // Rejects a Mode that is not a named SetMode value, such as a number cast into the
                // enum that matches no member.
                subctx.ValidateValue("mode", !Enum.IsDefined(typeof(SetMode), o.Mode), $"Unknown value.");
            });
        }
    }

    public class SetCloudConfigOutput : IEquatable<SetCloudConfigOutput>
    {
        /// <summary>
        /// SetCloudConfigOutput carries no data, so every comparison returns true, including one
        /// against null.
        /// </summary>
        public bool Equals(SetCloudConfigOutput other)
        {
            return true;
        }
    }

    public class CloudConfig : IEquatable<CloudConfig>
    {
        /// <summary>
        /// With no members to compare, any two CloudConfig values, and a null argument, count as
        /// equal.
        /// </summary>
        public bool Equals(CloudConfig other)
        {
            return true;
        }
    }

    public class CreateProjectByOrchestratorInput : ProjectStorage.Shared.CreateProjectInput
    {
        public bool UseFirstRecommendedTargets;

        /// <summary> Zadaný cíl CloudProjectStorage či null pro ignoraci. </summary>
        /// <remarks>Pokud je na vstupu = null, pak je nutné na výstup uvést <see cref="CreateProjectByOrchestratorOutput.PossibleProjectStorageIds"/>. </remarks>
        public string TargetProjectStorageId;

        /// <summary>
        /// Overrides the base hook with true; in UpdateProjectInput the same virtual hook decides
        /// whether an owner's Domain must be non-empty.
        /// </summary>
        protected override bool DomainNeeded()
        {
            return true;
        }
    }

    public class CreateProjectByOrchestratorOutput : ProjectStorage.Shared.CreateProjectOutput
    {
        public CreateProjectByOrchestratorPhase Phase;
        /// <summary> Doplňková zpráva (jako mj. <see cref="Phase"/>,<see cref="ResultCode"/>). </summary>
        public string Message;
        /// <summary> Následná nabídka až 3 vhodných úložišť projektů. </summary>
        /// <remarks> Nemusí se předávat. </remarks>
        public string[] PossibleProjectStorageIds;
        /// <summary> Následná nabídka až 3 vhodných tech serverů. </summary>
        /// <remarks> Nemusí se předávat. </remarks>
        public string[] PossibleScadaInstanceIds;
        public string UsedScadaServerExecId;
        public string UsedProjectStorageId;
    }

    public class DeleteConfigInput : IRalrovoValidatable
    {
        public ConfigType ConfigType { get; set; }
        public string ConfigId { get; set; }

        /// <summary>
        /// No nested objects need rules, so nothing is registered.
        /// </summary>
        public void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

        public void Validate(RalrovoValidationContext ctx)
        {
            // Only the enum range of ConfigType is checked here; an undefined value such as 42 is
            // reported under configType as "Unknown ConfigType '42'.".
            ctx.ValidateValue("configType", !Enum.IsDefined(typeof(ConfigType), ConfigType), $"Unknown ConfigType '{ConfigType}'.");
        }
    }

    public class DeleteConfigOutput : IEquatable<DeleteConfigOutput>
    {
        public bool Equals(DeleteConfigOutput other)
        {
            return true;
        }
    }

    public class GetDomainInfoInput
    {
    }

    public class GetDomainInfoOutput
    {
        public List<DomainInfo> List { get; set; }
    }

    public class DomainInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// Celkový počet projektů.
        /// </summary>
        public int ProjectCount { get; set; }
    }

    /// <summary>
    /// A payload with no members; Equals returns true for any argument, so any two empty messages
    /// compare equal.
    /// </summary>
    public class EmptyMessage : IEquatable<EmptyMessage>
    {
        public bool Equals(EmptyMessage other)
        {
            return true;
        }
    }

    public class GetGlobalConfigInput
    {
    }

    public class GetGlobalConfigOutput : IEquatable<GetGlobalConfigOutput>
    {
        public GlobalConfig Config { get; set; }

        public bool Equals(GetGlobalConfigOutput other)
        {
            return Collections.EqualsPair(Config, other?.Config);
        }
    }

    public class SetGlobalConfigInput : IRalrovoValidatable
    {
        public GlobalConfig Config { get; set; }
        public SetOptions Options { get; set; }

        public void Validate(RalrovoValidationContext ctx)
        {
            // Config is handed to ValidateObject, and the GlobalConfig rule registered below names
            // its nested members: the domain server, the audit list and the default SCADA config.
            ctx.ValidateObject("config", Config, false);
            ctx.ValidateObject("options", Options);
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            ctx.RegisterValidator<GlobalConfig>((subctx, o) =>
            {
                subctx.ValidateObject("domainServer", o.DomainServer);
                // Audit entries are subject to the Audit rule registered below, which requires a
                // non-blank Type.
                subctx.ValidateList("auditServers", o.AuditServers, true);
                subctx.ValidateObject("scadaDefaultConfig", o.ScadaDefaultConfig);
            });
            ctx.RegisterValidator<DomainServer>((subctx, o) =>
            {
                // A whitespace-only URL such as "  " fails as empty, because IsNullOrWhiteSpace is
                // the test.
                subctx.ValidateValue("url", string.IsNullOrWhiteSpace(o.Url), "Cannot be empty.");
            });
            ctx.RegisterValidator<Audit>((subctx, o) =>
            {
                subctx.ValidateValue("type", string.IsNullOrWhiteSpace(o.Type), "Cannot be empty.");
            });
            ctx.RegisterValidator<ScadaDefaultConfig>((subctx, o) =>
            {
                subctx.ValidateList("defaultHistoryValuesProviders", o.DefaultHistoryValuesProviders, true);
            });
            ctx.RegisterValidator<SetOptions>((subctx, o) =>
            {
                subctx.ValidateValue("mode", !Enum.IsDefined(typeof(SetMode), o.Mode), $"Unknown value.");
            });
        }
    }

    public class SetGlobalConfigOutput : IEquatable<SetGlobalConfigOutput>
    {
        public bool Equals(SetGlobalConfigOutput other)
        {
            return true;
        }
    }

    public class GlobalConfig : IEquatable<GlobalConfig>
    {
        /// <summary> Podpora aplikační domény (platí pro PP i SS). </summary>
        public DomainServer DomainServer { get; set; }

        /// <summary> Podpora auditu. </summary>
        public List<Audit> AuditServers { get; set; }

        /// <summary> Doporučené historicaly na SS. </summary>
        public ScadaDefaultConfig ScadaDefaultConfig { get; set; }

        /// <summary>
        /// Compares the three parts in order and stops at the first mismatch. Audit servers go
        /// through EqualsSorted with Url as the key, while the two single objects go through
        /// EqualsPair.
        /// </summary>
        public bool Equals(GlobalConfig other)
        {
            if (!Collections.EqualsPair(DomainServer, other?.DomainServer)) return false;
            if (!Collections.EqualsSorted(AuditServers, other?.AuditServers, (o) => o?.Url)) return false;
            return Collections.EqualsPair(ScadaDefaultConfig, other?.ScadaDefaultConfig);
        }
    }

    public class HistoryValuesProviderIdentification : IEquatable<HistoryValuesProviderIdentification>
    {
        public Guid Id { get; set; }

        public string Comment { get; set; }

        public bool Equals(HistoryValuesProviderIdentification other)
        {
            // A null other is unequal. Otherwise Id and Comment must both match, and Comment is
            // compared ordinally, so "a" and "A" differ.
            if (other == null) return false;
            if (!Collections.EqualsPair(Id, other.Id)) return false;
            return string.Equals(Comment, other?.Comment);
        }
    }

    public class ScadaDefaultConfig : IEquatable<ScadaDefaultConfig>
    {
        public List<HistoryValuesProviderIdentification> DefaultHistoryValuesProviders { get; set; }

        public bool Equals(ScadaDefaultConfig other)
        {
            // Provider lists are compared with EqualsUnsorted and no key selector, unlike the
            // keyed EqualsSorted calls used for audit servers and storage configs.
            return Collections.EqualsUnsorted(DefaultHistoryValuesProviders, other?.DefaultHistoryValuesProviders);
        }
    }

    /// <summary> Config tokenů pro služby, jež s nimi umí pracovat. </summary>
    public class DomainServer : IEquatable<DomainServer>
    {
        /// <summary> Adresa serveru. </summary>
        public string Url { get; set; }

        /// <summary> Typ DS. </summary>
        public DomainServerType Type { get; set; }

        /// <summary> Konfigurace je-li <see cref="DomainServerType.DS2"/>. </summary>
        public DomainServerDS2Config DS2Config { get; set; }

        /// <summary> Konfigurace je-li <see cref="DomainServerType.DS3"/>. </summary>
        public DomainServerDS3Config DS3Config { get; set; }

        public bool Equals(DomainServer other)
        {
            // Url is compared first. A null other still fails at the next step even when both Urls
            // are null, because other == null is tested before Type.
            if (!string.Equals(Url, other?.Url)) return false;
            if (other == null || !Type.Equals(other.Type)) return false;
            // DS2Config and DS3Config are both compared whatever Type says, so two servers of the
            // same type still differ if the config for the other type differs.
            if (!Collections.EqualsPair(DS2Config, other?.DS2Config)) return false;
            if (!Collections.EqualsPair(DS3Config, other?.DS3Config)) return false;
            return true;
        }
    }

    public class DomainServerDS2Config : IEquatable<DomainServerDS2Config>
    {
        /// <summary> Adresář obsahující kolekci tokenů DS2. </summary>
        public string PersistentTokens { get; set; }

        public string PersistentTokenMappingIisFrontend { get; set; }

        public string PersistentTokenMappingShortUrl { get; set; }

        /// <summary> Heslo k přístupu. </summary>
        public string PersistentTokenMappingIisFrontendPassword { get; set; }

        /// <summary> Heslo k přístupu. </summary>
        public string PersistentTokenMappingShortUrlPassword { get; set; }

        /// <summary>
        /// All five strings, both passwords included, must match ordinally; the first mismatch
        /// returns false.
        /// </summary>
        public bool Equals(DomainServerDS2Config other)
        {
            if (!string.Equals(PersistentTokens, other?.PersistentTokens)) return false;
            if (!string.Equals(PersistentTokenMappingShortUrlPassword, other?.PersistentTokenMappingShortUrlPassword)) return false;
            if (!string.Equals(PersistentTokenMappingShortUrl, other?.PersistentTokenMappingShortUrl)) return false;
            if (!string.Equals(PersistentTokenMappingIisFrontendPassword, other?.PersistentTokenMappingIisFrontendPassword)) return false;
            if (!string.Equals(PersistentTokenMappingIisFrontend, other?.PersistentTokenMappingIisFrontend)) return false;
            return true;
        }

    }

    public class DomainServerDS3Config : IEquatable<DomainServerDS3Config>
    {
        public string PersistentTokenMappingIisFrontend { get; set; }

        public string PersistentTokenMappingShortUrl { get; set; }

        /// <summary> Heslo k přístupu. </summary>
        public string PersistentTokenMappingIisFrontendPassword { get; set; }

        /// <summary> Heslo k přístupu. </summary>
        public string PersistentTokenMappingShortUrlPassword { get; set; }

        public bool Equals(DomainServerDS3Config other)
        {
            if (!string.Equals(PersistentTokenMappingShortUrlPassword, other?.PersistentTokenMappingShortUrlPassword)) return false;
            if (!string.Equals(PersistentTokenMappingShortUrl, other?.PersistentTokenMappingShortUrl)) return false;
            if (!string.Equals(PersistentTokenMappingIisFrontendPassword, other?.PersistentTokenMappingIisFrontendPassword)) return false;
            if (!string.Equals(PersistentTokenMappingIisFrontend, other?.PersistentTokenMappingIisFrontend)) return false;
            return true;
        }
    }

    /// <summary> Config auditu. </summary>
    public class Audit : IEquatable<Audit>
    {
        /// <summary> Typ auditu. </summary>
        public string Type { get; set; }
        /// <summary> Adresa auditu. </summary>
        public string Url { get; set; }

        /// <summary>
        /// Type and Url are both compared ordinally, so case differences count.
        /// </summary>
        public bool Equals(Audit other)
        {
            if (!string.Equals(Type, other?.Type)) return false;
            if (!string.Equals(Url, other?.Url)) return false;
            return true;
        }
    }

    public class InvalidateCacheInput : ILogScopeItems
    {
        public bool InvalidateAuthToken { get; set; }
        public bool InvalidateProjectCache { get; set; }
        public bool InvalidateScadaCache { get; set; }
        public bool InvalidateScadaProjectCache { get; set; }

        /// <summary>
        /// Writes all four flags on every call whatever the scope level; the two true arguments are
        /// options of LogScopeItems.Add.
        /// </summary>
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("invalidateAuthToken", InvalidateAuthToken, true, true);
            logItems.Add("invalidateProjectCache", InvalidateProjectCache, true, true);
            logItems.Add("invalidateScadaCache", InvalidateScadaCache, true, true);
            logItems.Add("invalidateScadaProjectCache", InvalidateScadaProjectCache, true, true);
        }
    }

    public class InvalidateCacheOutput
    {
    }

    public class GetProjectStorageConfigsInput
    {
        public string IdFilter { get; set; }
    }

    public class GetProjectStorageConfigsOutput : IEquatable<GetProjectStorageConfigsOutput>
    {
        public List<ProjectStorageConfig> Configs { get; set; }

        public bool Equals(GetProjectStorageConfigsOutput other)
        {
            // Storage config lists are compared through EqualsSorted keyed by each config's Id; a
            // null element yields a null key through o?.Id.
            return Collections.EqualsSorted(Configs, other?.Configs, (o) => o?.Id);
        }
    }
}
