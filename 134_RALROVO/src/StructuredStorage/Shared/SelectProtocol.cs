/*
 * Defines the select request and response for a structured-storage table: the table, the columns
 * to return, an optional filter and sort, and a page given by Offset and Count. SelectInput checks
 * names with SSVerification and adds key fields to the log scope; SelectOutput returns the rows
 * with a NextOffset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.StructuredStorage.Shared
{
    public class SelectInput : BaseInput, IRalrovoValidatable
    {
        #region Parameters

        /// <summary>
        /// Required on server side.
        /// </summary>
        public string Table;

        /// <summary>
        /// List of columns to return in \Rows.
        /// </summary>
        public string[] Columns;

        public SSFilter Filter;

        public SSSort Sort;

        /// <summary>
        /// The number of records to skip before returning rows.
        /// </summary>
        public int Offset;

        /// <summary>
        /// How many rows to return. >0 required on server side.
        /// </summary>
        public int Count;

        #endregion

        #region Output

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Table", Table);
            logItems.Add("Offset", Offset);
            logItems.Add("Count", Count);
            // Column names are joined with commas, so {"a","b"} is logged as "a,b".
            logItems.Add("Columns", String.Join(",", Columns));
        }

        #endregion

        #region Validation server side

        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
            SSVerification.AddValidators_SSColumns(ctx);
        }

        /// <summary>
        /// Each rule is passed to the context in turn without returning early, so one request can
        /// collect several messages, each under its own key such as columns[2].
        /// </summary>
        public override void Validate(RalrovoValidationContext ctx)
        {
            base.Validate(ctx);

            string error;
            bool isTableNameBad = !SSVerification.CheckTableName(Table, out error);
            ctx.ValidateValue("table", isTableNameBad, error);

            // A null Columns counts as zero, so it is reported as empty and the per-column loop is
            // skipped.
            int columnCount = (Columns == null) ? 0 : Columns.Length;
            ctx.ValidateValue("columns", columnCount == 0, "Columns cannot be empty");
            if (columnCount > 0)
            {
                string errorColumn;
                for (int i = 0; i < Columns.Length; i++)
                {
                    bool isColumnNameBad = !SSVerification.CheckColumnName(Columns[i], out errorColumn);
                    ctx.ValidateValue($"columns[{i}]", isColumnNameBad, errorColumn);
                }
            }

            // Only Count is checked for the page; Offset is not validated here.
            ctx.ValidateValue("count", Count <= 0, "Cannot be zero or less.");

            ctx.ValidateObject("filter", Filter, true);

            // Sort is optional; when present, each entry needs a valid column name and a defined
            // SSOrder, reported under sort[i].column and sort[i].order.
            if (Sort != null)
            {
                string error1;
                var columnOrders = Sort.ColumnOrderList;
                for (int i = 0; i < columnOrders.Count; i++)
                {
                    bool isColumnNameBad = !SSVerification.CheckColumnName(columnOrders[i].Column, out error1);
                    ctx.ValidateValue($"sort[{i}].column", isColumnNameBad, error1);
                    ctx.ValidateValue($"sort[{i}].order", !Enum.IsDefined(typeof(SSOrder), columnOrders[i].Order), $"Order type '{columnOrders[i].Order}' is not defined.");
                }
            }
        }

        #endregion
    }

    public class SelectOutput : BaseOutput
    {
        public int NextOffset;
        public SSRows Rows;

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("NextOffset", NextOffset);
            logItems.Add("RowsCount", Rows.RowCount);
        }
    }
}
