using System;
using Newtonsoft.Json;
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// Base class for structured storage input arguments.
    /// </summary>
    /// <seealso cref="RALROVO.Core.Rest.Validation.IRalrovoValidatable"/>.
    /// <seealso cref="RALROVO.Core.Logging.ILogScopeItems"/>.
    public class BaseInput : IRalrovoValidatable, ILogScopeItems
    {
        public String DatabaseName;
        /// <summary>
        /// Guid is a non-nullable struct, so NullValueHandling.Ignore never applies and an empty
        /// Guid is still serialized.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid DatabaseToken;
        public SchemaVersionKey DatabaseVersionKey;
        public Guid? ProjectId;
        public String LockId;
        public String TransactionId;

        /// <summary>
        /// Adds log scope items of base input arguments.
        /// </summary>
        /// <param name="level">Level affecting amount of written data.</param>
        /// <param name="logItems">Collection of items.</param>.
        /// <seealso cref="RALROVO.Core.Logging.ILogScopeItems"/>.
        /// <seealso cref="RALROVO.Core.Logging.LogScopeLevel"/>.
        /// <seealso cref="RALROVO.Core.Logging.LogScopeItems"/>.
        public virtual void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("Lock", LockId);
            logItems.Add("Tran", TransactionId);
            logItems.Add("Proj", ProjectId);
            logItems.Add("DB", DatabaseName);
            logItems.Add("Tok", DatabaseToken);
        }
        /// <summary>
        /// Registers validators.
        /// </summary>
        /// <param name="ctx">Context.</param>
        /// <seealso cref="RalrovoValidationContext"/>.
        public virtual void RegisterValidators(RalrovoValidationContext ctx)
        {
        }
        /// <summary>
        /// Validates input arguments.
        /// </summary>
        /// <param name="ctx">Context.</param>
        /// <seealso cref="RalrovoValidationContext"/>.
        public virtual void Validate(RalrovoValidationContext ctx)
        {
            // Name and token are mandatory; an empty Guid token fails validation.
            ctx.ValidateValue("databaseName", String.IsNullOrWhiteSpace(DatabaseName), "Cannot be empty.");
            ctx.ValidateValue("databaseToken", DatabaseToken == Guid.Empty, "Cannot be empty.");
            // The false flag is passed through to ValidateObject for the version key.
            ctx.ValidateObject("databaseVersionKey", DatabaseVersionKey, false);
        }
    }
    /// <summary>
    /// Base class for structured storage output.
    /// </summary>
    /// <seealso cref="RALROVO.Core.Logging.ILogScopeItems"/>.
    public class BaseOutput : ILogScopeItems
    {
        /// <summary>
        /// Null unless the server reported a schema version higher than the client's.
        /// </summary>
        public UInt32? HigherServerSchemaVersion;

        /// <summary>
        /// Adds log scope items of base output.
        /// </summary>
        /// <param name="level">Level affecting amount of written data.</param>
        /// <param name="logItems">Collection of items.</param>.
        /// <seealso cref="RALROVO.Core.Logging.ILogScopeItems"/>.
        /// <seealso cref="RALROVO.Core.Logging.LogScopeLevel"/>.
        /// <seealso cref="RALROVO.Core.Logging.LogScopeItems"/>.
        public virtual void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            if (HigherServerSchemaVersion != null)
                logItems.Add("HiVersion", HigherServerSchemaVersion);
        }
        /// <summary>
        /// Records server schema version when it is higher than client schema version.
        /// </summary>
        /// <param name="serverMainVersion">Version for server schema.</param>
        /// <param name="clientMainVersion">Version for client schema</param>
        public void CheckSchemaVersion(UInt32 serverMainVersion, UInt32 clientMainVersion)
        {
            if (serverMainVersion > clientMainVersion)
            {
                HigherServerSchemaVersion = serverMainVersion;
            }
        }
    }
}
