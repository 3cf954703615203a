/*
 * Request and response for deleting every file that matches a key filter and an optional variation
 * filter, with flags for exact parent and variation matching, plus an author, a comment and vacuum
 * settings. The output reports how many files were found and deleted and lists their keys.
 */
using System;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class DeleteFilesInput : BaseInput
    {
        public FileKey KeyFilter { get; set; }
        public string VariationFilter { get; set; }

        public bool ExactParents { get; set; }
        public bool ExactVariation { get; set; }

        public string Author { get; set; }
        public VacuumParams VacuumParams { get; set; }
        public string Comment { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            // The key is logged in filter form, so null key parts appear as "*". A null filter is
            // logged as null.
            logItems.Add("KeyFilter", this.KeyFilter?.AsPath(asFilter: true), false, false);
            logItems.Add("VariationFilter", this.VariationFilter, false, false);
            logItems.Add("ExactParents", this.ExactParents, false, false);
            logItems.Add("ExactVariation", this.ExactVariation, false, false);
            logItems.AddSubItems("VacuumParams", this.VacuumParams, level, false, false);
            logItems.Add("Author", this.Author, false, false);
            logItems.Add("Comment", this.Comment, false, false);
        }
    }

    public class DeleteFilesOutput : BaseOutput, IEquatable<DeleteFilesOutput>
    {
        public int FoundAndDeletedCount { get; set; }
        public FileKey[] DeletedFileKeys { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("FoundAndDeletedCount", this.FoundAndDeletedCount);
        }

        /// <summary>
        /// Only FoundAndDeletedCount is compared, so two outputs with equal counts but different
        /// DeletedFileKeys are equal.
        /// </summary>
        public bool Equals(DeleteFilesOutput other)
        {
            if (other == null) return false;
            return Object.Equals(this.FoundAndDeletedCount, other.FoundAndDeletedCount);
        }
    }

}
