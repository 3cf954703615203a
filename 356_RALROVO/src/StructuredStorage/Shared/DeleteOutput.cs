namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// Server answer for a delete. Row carries the modifiedCount column.
    /// </summary>
    public class DeleteOutput : BaseOutput
    {
        /// <summary>
        /// Row containing column modifiedCount of type Int with count of rows modified.
        /// </summary>
        public SSRow Row;

        #region Logging

        public override void AddLogScopeItems(RALROVO.Core.Logging.LogScopeLevel level, RALROVO.Core.Logging.LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);

            if (this.Row == null)
                logItems.Add("Row", null);
            else
            {
                foreach (var column in this.Row.Columns)
                    logItems.Add(column.Name, this.Row.Values[column.Index.Value]);
            }
        }
        #endregion
    }
}
