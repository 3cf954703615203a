/*
 * Holds the request fields shared by structured-storage calls: the target database (name, token,
 * schema version key) and optional project, lock and transaction identifiers. Derived inputs call
 * base.AddLogScopeItems to put these fields into the log scope, and base.Validate to check them
 * before running their own checks. RegisterValidators is empty here, and subclasses override it
 * when they need more validators.
 */
using RALROVO.Core2.Rest.Validation;
using Newtonsoft.Json;
using System;

namespace RALROVO.StructuredStorage.Shared
{
    public class BaseInput: IRalrovoValidatable, RALROVO.Core.Logging.ILogScopeItems
    {
        public string DatabaseName;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid DatabaseToken;
        public SchemaVersionKey DatabaseVersionKey;
        public Guid? ProjectId;
        public string LockId;
        public string TransactionId;

        #region Logging

        public virtual void AddLogScopeItems(RALROVO.Core.Logging.LogScopeLevel level, RALROVO.Core.Logging.LogScopeItems logItems)
        {
            logItems.Add("Lock", LockId, true);
            logItems.Add("Tran", TransactionId, true);
            logItems.Add("Proj", ProjectId, true);
            logItems.Add("DB", DatabaseName, true);
            logItems.Add("Tok", DatabaseToken, true);
        }

        #endregion

        #region Input validation

        public virtual void RegisterValidators(RALROVO.Core2.Rest.Validation.RalrovoValidationContext ctx)
        {
        }

        public virtual void Validate(RALROVO.Core2.Rest.Validation.RalrovoValidationContext ctx)
        {
            ctx.ValidateValue("databaseName", string.IsNullOrWhiteSpace(DatabaseName), "Cannot be empty.");
            // Guid.Empty counts as missing, so an input whose token was never set fails here.
            ctx.ValidateValue("databaseToken", DatabaseToken == Guid.Empty, "Cannot be empty.");
            ctx.ValidateObject("databaseVersionKey", DatabaseVersionKey, false);
        }

        #endregion
    }
}
