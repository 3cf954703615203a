/*
 * Defines the inputs and outputs for inserting rows and the input for locking tables. Each one
 * extends the shared base input or output and calls the base member first, so the common database
 * fields are always logged and validated before its own fields. Insert validation checks the table
 * name, then requires at least one row, then requires every row to carry exactly as many values as
 * there are columns. Lock validation accepts two optional arrays of table names, requires at least
 * one of them, and checks each name separately.
 */
using System;
using System.Linq;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// Input class for Insert method of Structured Storage.
    /// </summary>
    /// <seealso cref="RALROVO.StructuredStorage.Shared.BaseInput"/>.
    /// <seealso cref="RALROVO.Core.Rest.Validation.IRalrovoValidatable"/>.
    public class InsertInput : BaseInput, IRalrovoValidatable
    {
        /// <summary>
        /// Name of the target table; Validate checks it with SSVerification.CheckTableName and
        /// reports the returned message under "table".
        /// </summary>
        public String Table;
        /// <summary>
        /// Column definitions plus row values; every row's Values length must equal
        /// Rows.Columns.Count for validation to pass.
        /// </summary>
        public SSRows Rows;
        /// <summary>
        /// Adds log scope items of base input arguments.
        /// </summary>
        /// <param name="level">Level affecting amount of written data.</param>
        /// <param name="logItems">Collection of items.</param>.
        /// <seealso cref="RALROVO.Core.Logging.ILogScopeItems"/>.
        /// <seealso cref="RALROVO.Core.Logging.LogScopeLevel"/>.
        /// <seealso cref="RALROVO.Core.Logging.LogScopeItems"/>.
        public override void AddLogScopeItems(Core.Logging.LogScopeLevel level, Core.Logging.LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Table", Table);
            // Only the number of rows is logged, not the inserted values.
            logItems.Add("RowsCount", Rows.RowCount);
        }
        /// <summary>
        /// Registers validators.
        /// </summary>
        /// <param name="ctx">Context.</param>
        /// <seealso cref="RalrovoValidationContext"/>.
        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
            // Registers the SSColumns validators with the context, whereas DeleteInput registers
            // none.
            SSVerification.AddValidators_SSColumns(ctx);
        }
        /// <summary>
        /// Validates input arguments.
        /// </summary>
        /// <param name="ctx">Context.</param>
        /// <seealso cref="RalrovoValidationContext"/>.
        public override void Validate(RalrovoValidationContext ctx)
        {
            // Base checks of database name, token and version key run before the insert-specific
            // checks.
            base.Validate(ctx);
            bool cond = SSVerification.CheckTableName(Table, out String msg);
            ctx.ValidateValue("table", !cond, msg);
            // Expected value count per row; it becomes 0 when Rows or its column list is null, so
            // rows that still carry values then fail the length check below.
            int count = Rows == null || Rows.Columns == null ? 0 : Rows.Columns.Count;
            // A null Rows and a Rows with zero rows are treated the same and both report "Rows
            // array cannot be empty."
            bool nullOrEmpty = Rows == null || Rows.RowCount == 0;
            ctx.ValidateValue("rows", nullOrEmpty, "Rows array cannot be empty.");
            if (!nullOrEmpty)
            {
                // The list check runs only when there is at least one row.
                ctx.ValidateList("rows", Rows, false, false);
            }
            if (!nullOrEmpty)
            {
                bool isValid = true;
                for (int i = 0; i < Rows.RowCount; i++)
                {
                    // With 3 columns and rows holding 3, 3 and 2 values, the third row sets
                    // isValid to false and the loop stops; a row with null Values also counts as a
                    // mismatch.
                    if (Rows[i].Values == null || Rows[i].Values.Length != count)
                    {
                        isValid = false; 
                        break;
                    }
                }
                // Reported once for the whole set, without the index of the offending row.
                ctx.ValidateValue("rows.values", !isValid, "Count of values in all rows not match with count of columns.");
            }
        }
    }
    /// <summary>
    /// Output class for Insert method of Structured Storage.
    /// </summary>
    /// <seealso cref="RALROVO.StructuredStorage.Shared.BaseOutput"/>.
    public class InsertOutput : BaseOutput
    {
        /// <summary>
        /// Rows returned by the server; each row is read through its "count" and "startingId"
        /// columns.
        /// </summary>
        public SSRows Rows;
        /// <summary>
        /// Adds log scope items of base input arguments.
        /// </summary>
        /// <param name="level">Level affecting amount of written data.</param>
        /// <param name="logItems">Collection of items.</param>.
        /// <seealso cref="RALROVO.Core.Logging.ILogScopeItems"/>.
        /// <seealso cref="RALROVO.Core.Logging.LogScopeLevel"/>.
        /// <seealso cref="RALROVO.Core.Logging.LogScopeItems"/>.
        public override void AddLogScopeItems(Core.Logging.LogScopeLevel level, Core.Logging.LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            if (Rows == null)
            {
                logItems.Add("Rows", null);
            }
            else
            {
                foreach (SSRow row in Rows)
                {
                    // Each returned row describes a run of generated ids, so a row with count 5
                    // and startingId 100 logs "count:5, startingId:100".
                    logItems.Add("Id sequence", String.Format("count:{0}, startingId:{1}", row.GetInt32("count"), row.GetInt64("startingId")));
                }
            }

        }
    }
    /// <summary>
    /// Input naming the tables to lock in shared mode and in exclusive mode; either array may be
    /// null, but not both.
    /// </summary>
    public class LockInput : BaseInput, IRalrovoValidatable
    {
        public String[] TablesToSharedLock { get; set; }
        public String[] TablesToExclusiveLock { get; set; }
        public override void AddLogScopeItems(Core.Logging.LogScopeLevel level, Core.Logging.LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            // A null array is logged as null; otherwise the names are joined with commas, so
            // ["A","B"] is logged as "A,B".
            logItems.Add("TablesToSharedLock", TablesToSharedLock == null ? null : String.Join(",", TablesToSharedLock));
            logItems.Add("TablesToExclusiveLock", TablesToExclusiveLock == null ? null : String.Join(",", TablesToExclusiveLock));
        }
        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
        }
        public override void Validate(RalrovoValidationContext ctx)
        {
            base.Validate(ctx);

            ctx.ValidateList("tablesToSharedLock", TablesToSharedLock, true, false);
            ctx.ValidateList("tablesToExclusiveLock", TablesToExclusiveLock, true, false);
            // Fails only when both arrays are null; a non-null empty array does not trigger this
            // message.
            ctx.ValidateValue("tablesToSharedLock/tablesToExclusiveLock", TablesToSharedLock == null && TablesToExclusiveLock == null, "Both cannot be empty.");
            // Each name is checked on its own, and a failure is keyed by its position, for example
            // "tablesToSharedLock[2]".
            if (TablesToSharedLock != null && TablesToSharedLock.Length > 0)
                for (int i = 0; i < TablesToSharedLock.Length; i++)
                {
                    bool cond = SSVerification.CheckTableName(TablesToSharedLock[i], out String msg);
                    // Only failing names are recorded, by calling ValidateValue with a condition
                    // of true and the message returned by CheckTableName.
                    if (!cond)
                        ctx.ValidateValue(String.Format("tablesToSharedLock[{0}]", i), true, msg);
                }
            if (TablesToExclusiveLock != null && TablesToExclusiveLock.Length > 0)
                for (int i = 0; i < TablesToExclusiveLock.Length; i++)
                {
                    bool cond = SSVerification.CheckTableName(TablesToExclusiveLock[i], out String msg);
                    if (!cond)
                        ctx.ValidateValue(String.Format("tablesToExclusiveLock[{0}]", i), true, msg);
                }
        }
    }
}
