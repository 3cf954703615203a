/*
 * Defines the update request and response for a structured-storage table. UpdateInput names the
 * table, the SSRow of columns and values to set and an optional filter, and its validation
 * requires as many values as columns; UpdateOutput logs each column of the returned row under the
 * column's name.
 */
using System;
using System.Linq;
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.StructuredStorage.Shared
{
    public class UpdateInput : BaseInput, IRalrovoValidatable
    {
        #region Parameters

        /// <summary>
        /// Required on server side.
        /// </summary>
        public string Table;

        /// <summary>
        /// Required on server side.
        /// </summary>
        public SSRow Set;

        public SSFilter Filter;

        #endregion

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Table", Table);
            // Writes "null" when Set or its columns are missing, so the column names are read only
            // when both exist.
            logItems.Add("Set.Columns", (Set == null || Set.Columns == null) ? "null" 
                : String.Join(",", Set.Columns.GetColumnNames()));
        }

        #region Validation

        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
            SSVerification.AddValidators_SSColumns(ctx);
        }

        public override void Validate(RalrovoValidationContext ctx)
        {
            base.Validate(ctx);

            string error;
            bool isTableNameBad = !SSVerification.CheckTableName(Table, out error);
            ctx.ValidateValue("table", isTableNameBad, error);

            ctx.ValidateObject("filter", Filter, true);
            ctx.ValidateValue("set", Set == null, "Cannot be null.");
            if (Set != null)
            {
                ctx.ValidateObject("set.columns", Set.Columns, false);
                ctx.ValidateValue("set.values", Set.Values == null, "Cannot be null.");
                if (Set.Values != null)
                {
                    // When Columns is null the expected count becomes -1, which no array length
                    // equals, so this mismatch is added next to the columns error; 3 columns with
                    // 2 values also fails.
                    ctx.ValidateValue("set.values", 
                        (Set.Values.Length != ((Set.Columns == null) ? -1 : Set.Columns.Count)),
                        "Count of values must match with count of columns.");
                }
            }
        }

        #endregion
    }

    public class UpdateOutput : BaseOutput
    {
        public SSRow Row;

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            if (Row == null)
            {
                logItems.Add("Row", null);
            }
            else
            {
                foreach (SSColumn column in Row.Columns)
                {
                    // Each column's Index picks its value in Values, so a column with Index 2 logs
                    // Values[2] under its name.
                    logItems.Add(column.Name, Row.Values[column.Index.Value]);
                }
            }
        }
    }
}
