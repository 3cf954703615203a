/*
 * Search request made of a key filter, a variation filter and exactness flags, and a result
 * listing the matching keys with their variations.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class FindFilesInput
    {
        public FileKey KeyFilter { get; set; }
        public string VariationFilter { get; set; }
        public bool ExactParents { get; set; }
        public bool ExactVariation { get; set; }
    }

    public class FindFilesOutput : IEquatable<FindFilesOutput>
    {
        public IList<FileKeyAndVariation> FoundFiles { get; set; }

        public bool Equals(FindFilesOutput other) {
            // A null other is passed on to EqualsSorted, and items are keyed by their FileKey.
            return FoundFiles.EqualsSorted(other?.FoundFiles, o => o?.Key);
        }
    }
}
