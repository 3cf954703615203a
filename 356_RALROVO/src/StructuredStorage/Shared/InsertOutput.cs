/*
 * Insert response that logs one id-sequence entry per returned row, built from its count and
 * startingId columns, or a single null Rows entry when no rows came back.
 */
namespace RALROVO.StructuredStorage.Shared
{ 
    public class InsertOutput: BaseOutput
    {
        public SSRows Rows;

        #region Logging

        public override void AddLogScopeItems(RALROVO.Core.Logging.LogScopeLevel level, RALROVO.Core.Logging.LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);

            if (this.Rows == null)
                logItems.Add("Rows", null);
            else
            {
                foreach (var row in this.Rows)
                    logItems.Add("Id sequence", $"count:{row.GetInt32("count")}, startingId:{row.GetInt64("startingId")}");
            }
        }
        #endregion
    }
}
