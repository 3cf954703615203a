/*
 * Request and response types for structured-storage operations: lock, unlock, select, schema
 * setting, transaction begin/commit/rollback and update. Each adds selected fields to a log scope,
 * usually after its base class's items. Inputs implementing IRalrovoValidatable report problems
 * through RalrovoValidationContext. ValidateValue is given a condition that is true when the value
 * is invalid, plus the message to record. Table and column names are checked with SSVerification.
 * SelectInput and UpdateInput register the shared column validators from SSVerification, while
 * SetSchemaInput registers its own per-type rules and passes only the schema to ValidateObject.
 */
using RALROVO.Core.Logging;
using RALROVO.Core2;
using RALROVO.Core2.Rest.Validation;
using System;
using System.Linq;

namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// Names the tables to lock in shared or exclusive mode; at least one of the two arrays must be
    /// given.
    /// </summary>
    public class LockInput : BaseInput, IRalrovoValidatable
    {

        public string[] TablesToSharedLock { get; set; }
        public string[] TablesToExclusiveLock { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            base.AddLogScopeItems(level, logItems);
            // Each array is logged as a single comma-joined string, or as null when absent.
            logItems.Add("TablesToSharedLock", TablesToSharedLock == null ? null : string.Join(",", TablesToSharedLock), true, true);
            logItems.Add("TablesToExclusiveLock", TablesToExclusiveLock == null ? null : string.Join(",", TablesToExclusiveLock), true, true);
        }

        /// <summary>
        /// Registers nothing; the table names are checked directly in Validate.
        /// </summary>
        public override void RegisterValidators(RalrovoValidationContext ctx) {
        }

        public override void Validate(RalrovoValidationContext ctx) {
            base.Validate(ctx);
            ctx.ValidateList("tablesToSharedLock", TablesToSharedLock, true);
            ctx.ValidateList("tablesToExclusiveLock", TablesToExclusiveLock, true);
            // This fails only when both arrays are null. An empty array passes, so shared = []
            // with exclusive = null is accepted here.
            ctx.ValidateValue("tablesToSharedLock/tablesToExclusiveLock", TablesToSharedLock == null && TablesToExclusiveLock == null, "Both cannot be empty.");
            // Each name that fails CheckTableName is reported under its own indexed key, such as
            // "tablesToSharedLock[2]", using the checker's message.
            if (TablesToSharedLock != null && TablesToSharedLock.Length >= 0) {
                for (int i = 0; i < TablesToSharedLock.Length; i++) {
                    if (!SSVerification.CheckTableName(TablesToSharedLock[i], out string error)) {
                        ctx.ValidateValue($"tablesToSharedLock[{i}]", true, error);                        
                    }
                }
            }
            if (TablesToExclusiveLock != null && TablesToExclusiveLock.Length >= 0) {
                for (int i = 0; i < TablesToExclusiveLock.Length; i++) {
                    if (!SSVerification.CheckTableName(TablesToExclusiveLock[i], out string error)) {
                        ctx.ValidateValue($"tablesToExclusiveLock[{i}]", true, error);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Carries the lock id and an optional inactivity timeout.
    /// </summary>
    public class LockOutput : BaseOutput
    {

        public string LockId { get; set; }
        public TimeSpan? InactivityTimeout { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("LockId", LockId, true, true);
            logItems.Add("InactivityTimeout", InactivityTimeout, true, true);
        }

    }

    /// <summary>
    /// Holds only the lock id and logs it; there is no validation.
    /// </summary>
    public class UnlockInput : ILogScopeItems
    {

        public string LockId;

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            logItems.Add("LockId", LockId, true, true);
        }

    }

    public class UnlockOutput : BaseOutput
    {
    }

    /// <summary>
    /// Offset defaults to 0 and is not validated, while Count must be positive.
    /// </summary>
    public class SelectInput : BaseInput, IRalrovoValidatable
    {

        public string Table;
        public string[] Columns;
        public SSFilter Filter;
        public SSSort Sort;
        public int Offset = 0;
        public int Count;

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Table", Table, true, true);
            logItems.Add("Offset", Offset, true, true);
            logItems.Add("Count", Count, true, true);
            logItems.Add("Columns", Columns != null ? string.Join(",", Columns) : null, true, true);
        }

        public override void RegisterValidators(RalrovoValidationContext ctx) {
            SSVerification.AddValidators_SSColumns(ctx);
        }

        public override void Validate(RalrovoValidationContext ctx) {
            base.Validate(ctx);
            {
                bool invalid = !SSVerification.CheckTableName(Table, out string error);
                ctx.ValidateValue("table", invalid, error);
            }
            // A null Columns counts as length 0, giving one "cannot be empty" error and skipping
            // the per-entry loop.
            int columnsLength = Columns == null ? 0 : Columns.Length;
            ctx.ValidateValue("columns", columnsLength == 0, "Columns cannot be empty");
            if (columnsLength > 0) {
                for (int i = 0; i < Columns.Length; i++) {
                    bool invalid = !SSVerification.CheckColumnName(Columns[i], out string error);
                    ctx.ValidateValue($"columns[{i}]", invalid, error);
                }
            }
            ctx.ValidateValue("count", Count <= 0, "Cannot be zero or less.");
            ctx.ValidateObject("filter", Filter, true);
            // Sort is optional. Each entry's column must pass the name rules, and its Order must
            // be a named SSOrder member, so a cast value such as (SSOrder)99 is rejected.
            if (Sort != null) {
                var columnOrders = Sort.ColumnOrderList;
                for (int i = 0; i < columnOrders.Count; i++) {
                    {
                        bool invalid = !SSVerification.CheckColumnName(columnOrders[i].Column, out string error);
                        ctx.ValidateValue($"sort[{i}].column", invalid, error);
                    }
                    ctx.ValidateValue($"sort[{i}].order", !Enum.IsDefined(typeof(SSOrder), columnOrders[i].Order), $"Order type '{columnOrders[i].Order}' is not defined.");
                }
            }
        }

    }

    /// <summary>
    /// Only the row count is logged, not the row data.
    /// </summary>
    public class SelectOutput : BaseOutput
    {

        public int NextOffset;
        public SSRows Rows;

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("NextOffset", NextOffset, true, true);
            logItems.Add("RowsCount", Rows?.RowCount, true, true);
        }

    }

    /// <summary>
    /// Unlike the other inputs, this type does not derive from BaseInput. It registers rules for
    /// the schema, version key, table definitions, columns and indexes.
    /// </summary>
    public class SetSchemaInput : IRalrovoValidatable, ILogScopeItems
    {

        public SSSchemaDef Schema;

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            // do not print table definition to log
        }

        public void RegisterValidators(RalrovoValidationContext ctx) {
            ctx.RegisterValidator<SSSchemaDef>((subctx, o) => {
                subctx.ValidateValue("name", string.IsNullOrWhiteSpace(o.Name), "Cannot be empty.");
                subctx.ValidateValue("token", o.Token == Guid.Empty, "Cannot be empty.");
                subctx.ValidateObject("versionKey", o.VersionKey);
                subctx.ValidateList("tablesDef", o.TableDefs);
            });
            ctx.RegisterValidator<SchemaVersionKey>((subctx, o) => {
                subctx.ValidateValue("autoVersion", string.IsNullOrWhiteSpace(o.AutoVersion), "Cannot be empty.");
            });
            // Limits each table to 500 columns and 50 indexes, each index to 15 columns, and each
            // index's estimated size to 3064 bytes.
            ctx.RegisterValidator<SSTableDef>((subctx, o) => {
                var columns = o.GetColumns();
                var indexes = o.GetIndexes();
                subctx.ValidateList("columns", columns);
                if (columns != null) {
                    const int cLimit = 500;
                    subctx.ValidateValue("columns", columns.Count > cLimit, $"Count of table columns ({columns.Count}) exceeded limitation ({cLimit}).");
                }
                subctx.ValidateList("indexes", indexes, true);
                if (indexes != null) {
                    const int cLimit = 50;
                    subctx.ValidateValue("indexes", indexes.Count > cLimit, $"Count of table indexes ({indexes.Count}) exceeded limitation ({cLimit}).");
                }
                if (indexes != null && columns != null) {
                    foreach (var i in indexes) {
                        if (i != null && i.Columns != null) {
                            subctx.ValidateValue("indexes", i.Columns.Length > 15, $"Count of columns in index ({i.Columns.Length}) exceeded limitation (15).");
                            // The estimated size adds 1 for Boolean, 36 for Guid, 4 ×
                            // MaxLengthForShortString for ShortString, 4 for the Int32 kinds and 8
                            // for Int64, Double, DateTime and TimeSpan; other types add 0.
                            // Example: Guid + ShortString(100) + Int64 = 36 + 400 + 8 = 444. A
                            // single ShortString of 766 gives exactly 3064 and passes; 767 gives
                            // 3068 and fails.
                            int len = 0;
                            foreach (string cname in i.Columns) {
                                // Null names are skipped. Unknown names are reported and add
                                // nothing to the size.
                                if (cname == null)
                                    continue;
                                if (!columns.TryGetValue(cname, out SSColumn c)) {
                                    subctx.AddInvalidMessage("indexes", $"Unknown column name '{cname}' in index.");
                                    continue;
                                }
                                switch (c.Type) {
                                    case SSColumnType.Boolean:
                                        len++;
                                        break;

                                    case SSColumnType.Guid:
                                        len += 36 * 1;
                                        break;

                                    case SSColumnType.ShortString:
                                        len += 4 * c.MaxLengthForShortString;
                                        break;

                                    case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                                    case SSColumnType.Int32:
                                        len += 4;
                                        break;

                                    case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                                    case SSColumnType.Int64:
                                    case SSColumnType.Double:
                                    case SSColumnType.DateTime:
                                    case SSColumnType.TimeSpan:
                                        len += 8;
                                        break;

                                    default:
                                        break;
                                }
                            }
                            if (len > 3064) {
                                subctx.AddInvalidMessage("indexes", $"Index size ({len} B) is greater than max index size ({3064} B).");
                            }
                        }
                    }
                }
            });
            // Every column, whatever its type, must have a non-blank name, a defined type and a
            // MaxLengthForShortString above zero.
            ctx.RegisterValidator<SSColumn>((subctx, o) => {
                subctx.ValidateValue("name", string.IsNullOrWhiteSpace(o.Name), "Cannot be empty.");
                subctx.ValidateValue("type", !Enum.IsDefined(typeof(SSColumnType), o.Type), $"Unknown column type '{o.Type}'.");
                subctx.ValidateValue("maxLengthForShortString", o.MaxLengthForShortString <= 0, "Cannot be zero or negative.");
            });
            ctx.RegisterValidator<SSIndex>((subctx, o) => {
                subctx.ValidateValue("columns", o.Columns == null, "Cannot be null.");
            });
        }

        /// <summary>
        /// All schema checks run through the validators registered above, starting from this single
        /// object.
        /// </summary>
        public void Validate(RalrovoValidationContext ctx) {
            ctx.ValidateObject("schema", Schema);
        }

    }

    /// <summary>
    /// AddedDifference is returned but not logged.
    /// </summary>
    public class SetSchemaOutput : ILogScopeItems
    {
        public bool NewSchemaJustCreated;
        public bool NewSchemaVersionJustCreated;
        public int NumberOfVersions;
        public SSSchemaDefDiff AddedDifference;

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            logItems.Add("SchemaJustCreated", NewSchemaJustCreated, true, true);
            logItems.Add("SchemaVersionJustCreated", NewSchemaVersionJustCreated, true, true);
            logItems.Add("NumberOfVersions", NumberOfVersions, true, true);
        }
    }

    public class BeginTransactionInput : BaseInput
    {
    }

    public class BeginTransactionOutput : BaseOutput
    {

        /// <summary>
        /// Logged under the key "TranId", as in the commit and rollback inputs.
        /// </summary>
        public string TransactionId { get; set; }
        public TimeSpan? InactivityTimeout { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("TranId", TransactionId, true, true);
            logItems.Add("InactivityTimeout", InactivityTimeout, true, true);
        }

    }

    /// <summary>
    /// Holds only the transaction id to commit; there is no validation.
    /// </summary>
    public class CommitTransactionInput : ILogScopeItems
    {

        public string TransactionId;

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            logItems.Add("TranId", TransactionId, true, true);
        }

    }

    public class CommitTransactionOutput : BaseOutput
    {
    }

    /// <summary>
    /// Holds only the transaction id to roll back; there is no validation.
    /// </summary>
    public class RollbackTransactionInput : ILogScopeItems
    {

        public string TransactionId;

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            logItems.Add("TranId", TransactionId, true, true);
        }

    }

    public class RollbackTransactionOutput : BaseOutput
    {
    }

    /// <summary>
    /// Updates rows of Table that match Filter, using the column/value pairs in Set.
    /// </summary>
    public class UpdateInput : BaseInput, IRalrovoValidatable
    {

        public string Table;
        public SSRow Set;
        public SSFilter Filter;

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Table", Table, true, true);
            // Logs the text "null", not a null value, when Set or its columns are missing.
            logItems.Add("Set.Columns", Set == null || Set.Columns == null ? "null" : string.Join(",", Set.Columns.GetColumnNames()), true, true);
        }

        public override void RegisterValidators(RalrovoValidationContext ctx) {
            SSVerification.AddValidators_SSColumns(ctx);
        }

        public override void Validate(RalrovoValidationContext ctx) {
            base.Validate(ctx);
            {
                bool invalid = !SSVerification.CheckTableName(Table, out string error);
                ctx.ValidateValue("table", invalid, error);
            }
            ctx.ValidateObject("filter", Filter, true);
            ctx.ValidateValue("set", Set == null, "Cannot be null.");
            if (Set != null) {
                ctx.ValidateObject("set.columns", Set.Columns);
                ctx.ValidateValue("set.values", Set.Values == null, "Cannot be null.");
                if (Set.Values != null) {
                    // A null Columns maps to -1, so any Values array is then flagged. Three
                    // columns with two values is flagged as well.
                    ctx.ValidateValue("set.values", !(Set.Values.Length == (Set.Columns == null ? -1 : Set.Columns.Count)), "Count of values must match with count of columns.");
                }
            }
        }

    }

    /// <summary>
    /// Logs each returned column under its name, with the value at that column's Index.
    /// </summary>
    public class UpdateOutput : BaseOutput
    {

        public SSRow Row;

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems) {
            base.AddLogScopeItems(level, logItems);
            if (Row == null) {
                logItems.Add("Row", null, true, true);
            } else {
                foreach (var c in Row.Columns) {
                    logItems.Add(c?.Name ?? "<noName>", Row?.Values[c.Index.Value], true, true);
                }
            }
        }

    }

}
