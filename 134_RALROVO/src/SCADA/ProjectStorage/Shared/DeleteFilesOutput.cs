/*
 * Result of a file deletion request, holding one count; two results are equal when their counts
 * match.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class DeleteFilesOutput : IEquatable<DeleteFilesOutput>
    {
        public int FoundAndDeletedCount { get; set; }

        public bool Equals(DeleteFilesOutput other) {
            // A null argument is never equal.
            if(other == null) { return false; }
            return Object.Equals(FoundAndDeletedCount, other.FoundAndDeletedCount);
        }
    }
}
