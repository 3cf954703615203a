/*
 * Request and result types for deleting found project files. The input carries file keys, author,
 * comment and vacuum parameters. Both input and output add their own log scope items on top of the
 * empty base hooks.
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
            logItems.Add("Author", Author, false, false);
            logItems.Add("Comment", Comment, false, false);
            // Vacuum parameters are logged as nested sub-items at the same scope level.
            logItems.AddSubItems("VacuumParams", VacuumParams, level, false, false);
            // Logs only the number of files, not the keys; Files?.Count yields null when no list
            // was sent.
            logItems.Add("Files.Count", Files?.Count, true, true);
        }
    }

    public class DeleteFoundFilesOutput : BaseOutput, IEquatable<DeleteFoundFilesOutput>
    {
        public int DeletedCount { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);

            logItems.Add("DeletedCount", DeletedCount, true, true);
        }

        /// <summary>
        /// Two outputs are equal when their deleted counts match; a null other gives false.
        /// </summary>
        public bool Equals(DeleteFoundFilesOutput other)
        {
            if (other == null)
                return false;

            return Equals(DeletedCount, other.DeletedCount);
        }
    }
}
