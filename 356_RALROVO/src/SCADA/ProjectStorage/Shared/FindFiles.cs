/*
 * Request and response for searching files by key and variation filters, optionally including
 * deleted files. The output lists each match as a key paired with its variation.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class FindFilesInput : BaseInput
    {
        public FileKey KeyFilter { get; set; }
        public string VariationFilter { get; set; }

        public bool ExactParents { get; set; }
        public bool ExactVariation { get; set; }
        public bool FindAlsoDeletedFiles { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            // Logged in filter form, so null key parts show as "*".
            logItems.Add("KeyFilter", this.KeyFilter?.AsPath(asFilter: true), false, false);
            logItems.Add("VariationFilter", this.VariationFilter, false, false);
            logItems.Add("ExactParents", this.ExactParents);
            logItems.Add("ExactVariation", this.ExactVariation);
            logItems.Add("FindAlsoDeletedFiles", this.FindAlsoDeletedFiles);
        }
    }


    public class FindFilesOutput : BaseOutput, IEquatable<FindFilesOutput>
    {
        public IList<FileKeyAndVariation> FoundFiles { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("FoundFiles.Count", this.FoundFiles?.Count);
            if ((this.FoundFiles?.Count ?? 0) > 0)
            {
                // At Debug level every match is logged; at any other level only FoundFiles[0] is.
                // With five matches at a non-Debug level, one entry is written.
                for (int i = 0; i < (level == LogScopeLevel.Debug ? this.FoundFiles.Count : 1); i++)
                {
                    logItems.Add($"FoundFiles[{i}]", this.FoundFiles[i]);
                }
            }
        }

        /// <summary>
        /// The lists are compared with EqualsSorted, keyed on each item's Key. A null other passes
        /// a null list.
        /// </summary>
        public bool Equals(FindFilesOutput other) => this.FoundFiles.EqualsSorted(other?.FoundFiles, o => o?.Key);
    }

}
