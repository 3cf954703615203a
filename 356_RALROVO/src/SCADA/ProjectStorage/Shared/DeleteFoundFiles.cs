/*
 * Request and response for deleting an explicit list of file keys, with an author, a comment and
 * vacuum settings; FoundFile holds a record id. The output returns how many files were deleted.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class FoundFile
    {
        public string RecordId { get; set; }
    }

    public class DeleteFoundFilesInput : BaseInput
    {
        public List<FileKey> Files { get; set; }
        public string Author { get; set; }
        public VacuumParams VacuumParams { get; set; }
        public string Comment { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Author", this.Author, false, false);
            logItems.Add("Comment", this.Comment, false, false);
            logItems.AddSubItems("VacuumParams", this.VacuumParams, level, false, false);
            // Only the size of the list is logged, not the keys. The count is null when Files is
            // null.
            logItems.Add("Files.Count", this.Files?.Count);
        }
    }

    public class DeleteFoundFilesOutput : BaseOutput, IEquatable<DeleteFoundFilesOutput>
    {
        public int DeletedCount { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("DeletedCount", this.DeletedCount);
        }

        /// <summary>
        /// Equality rests on DeletedCount alone, and a null other is never equal.
        /// </summary>
        public bool Equals(DeleteFoundFilesOutput other)
        {
            if (other == null) return false;
            return Object.Equals(this.DeletedCount, other.DeletedCount);
        }
    }

}
