using RALROVO.Core2.Rest.Validation;

namespace RALROVO.StructuredStorage.Shared
{     
    /// <summary>
    /// Deletes rows in the specified table using the specified filter.
    /// Note: Filter cannot contain conditions applied on columns with 'LongString' or 'Binary' data type.
    /// </summary>
    public class DeleteInput: BaseInput, IRalrovoValidatable
    {
        /// <summary>
        /// Name of the table for which to delete rows.
        /// </summary>
        public string Table;

        /// <summary>
        /// Filter to filter one or more rows to delete.
        /// Note: Not to be set, to delete all rows
        /// </summary>
        public SSFilter Filter;

        #region Logging

        public override void AddLogScopeItems(RALROVO.Core.Logging.LogScopeLevel level, RALROVO.Core.Logging.LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);

            logItems.Add("Table", Table);
        }

        #endregion

        #region Input validation

        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

        public override void Validate(RalrovoValidationContext ctx)
        {
            base.Validate(ctx);

            string error;
            var isTableValid = SSVerification.CheckTableName(this.Table, out error);
            ctx.ValidateValue("table", !isTableValid, error);

            // The true flag appears to let Filter be null, matching the rule that it may be left
            // unset.
            ctx.ValidateObject("filter", Filter, true);
        }

        #endregion
    }
}
