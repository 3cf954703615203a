/*
 * Insert request carrying a target table and a block of rows that share one column set. Validate
 * runs the base database checks, then the table-name check, then requires at least one row and
 * validates the rows list. It ends by checking that every row has exactly one value per column.
 * RegisterValidators adds the SSVerification column validators so the rows' columns are checked
 * too.
 */
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// Inserts one or more rows into the specified table.
    /// </summary>
    public class InsertInput: BaseInput, IRalrovoValidatable
    {
        /// <summary>
        /// Name of the table to insert into.
        /// </summary>
        public string Table;

        /// <summary>
        /// Rows containing the values to be inserted. At least one row must be present.
        /// </summary>
        public SSRows Rows;

        #region Logging
        public override void AddLogScopeItems(RALROVO.Core.Logging.LogScopeLevel level, RALROVO.Core.Logging.LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);

            logItems.Add("Table", Table);
            // Logs a null count instead of reading RowCount from missing Rows.
            logItems.Add("RowsCount", this.Rows == null ? null : (int?)this.Rows.RowCount);
        }
        #endregion

        #region Input validation

        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
            SSVerification.AddValidators_SSColumns(ctx);
        }

        public override void Validate(RalrovoValidationContext ctx)
        {
            base.Validate(ctx);

            string error;
            var isTableValid = SSVerification.CheckTableName(this.Table, out error);
            ctx.ValidateValue("table", !isTableValid, error);

            // The column count is 0 when Rows or its Columns is null, so the per-row comparison
            // below would then accept only empty value arrays.
            int colCount = this.Rows == null || this.Rows.Columns == null ? 0 : this.Rows.Columns.Count;
            bool emptyRows = this.Rows == null || this.Rows.RowCount == 0;
            ctx.ValidateValue("rows", emptyRows, "Rows array cannot be empty.");            

            // The list and per-row checks run only when rows exist, so an empty input reports just
            // the "cannot be empty" error.
            if (emptyRows == false)
                ctx.ValidateList("rows", this.Rows);

            if (emptyRows == false)
            {
                bool rowCountOk = true;
                for (int i = 0; i < this.Rows.RowCount; i++)
                {
                    // The loop stops at the first mismatch, e.g. with 3 columns a row holding 2
                    // values (or null values) fails the whole input with a single error.
                    if (this.Rows[i].Values == null || this.Rows[i].Values.Length != colCount)
                    {
                        rowCountOk = false;
                        break;
                    }
                }

                ctx.ValidateValue("rows.values", !rowCountOk, "Count of values in all rows not match with count of columns.");
            }
        }

        #endregion

    }
}
