using System;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// Input for structured storage Delete method.
    /// </summary>
    /// <seealso cref="RALROVO.StructuredStorage.Shared.BaseInput"/>.
    /// <seealso cref="IRalrovoValidatable"/>.
    public class DeleteInput : BaseInput, IRalrovoValidatable
    {
        public String Table;
        
        public SSFilter Filter;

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
        }
        /// <summary>
        /// Registers validators.
        /// </summary>
        /// <param name="ctx">Context.</param>
        /// <seealso cref="RalrovoValidationContext"/>.
        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
        }
        /// <summary>
        /// Validates input arguments.
        /// </summary>
        /// <param name="ctx">Context.</param>
        /// <seealso cref="RalrovoValidationContext"/>.
        public override void Validate(RalrovoValidationContext ctx)
        {
            base.Validate(ctx);
            // Uses the same table-name rule as SSTableDef, with the message supplied by
            // CheckTableName.
            bool cond = SSVerification.CheckTableName(Table, out String msg);
            ctx.ValidateValue("table", !cond, msg);
            // The flag passed for the filter here is true, unlike the false used for the version
            // key in BaseInput.
            ctx.ValidateObject("filter", Filter, true);
        }
    }
    /// <summary>
    /// Output for structured storage Delete method.
    /// </summary>
    /// <seealso cref="RALROVO.StructuredStorage.Shared.BaseOutput"/>.
    public class DeleteOutput : BaseOutput
    {
        /// <summary>
        /// Reference to changed row.
        /// </summary>
        public SSRow Row;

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
            if (Row == null)
            {
                // A missing row is logged explicitly as null so that it stands apart from a row
                // with no columns.
                logItems.Add("Row", null);
            }
            else
            {
                foreach (SSColumn column in Row.Columns)
                {
                    // Values are read by each column's Index, which must have a value here, or
                    // .Value throws.
                    logItems.Add(column.Name, Row.Values[column.Index.Value]);
                }
            }
        }
    }
}
