/*
 * Vacuum request that selects files by key filter, variation filter and parent exactness, and
 * carries an author, a comment and retention settings; the result counts the affected files.
 * VacuumParams holds the two optional retention limits.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class VacuumFilesInput
    {
        /// <remarks>Can be null.</remarks>
        public FileKey KeyFilter { get; set; }
        /// <remarks>Can be null.</remarks>
        public string VariationFilter { get; set; }
        public bool ExactParents { get; set; }
        /// <remarks>Can be null.</remarks>
        public string Author { get; set; }
        /// <summary>
        /// VacuumParams is a struct, so it is never null; when no values are given, both limits
        /// stay null.
        /// </summary>
        public VacuumParams VacuumParams { get; set; }
        /// <remarks>Can be null.</remarks>
        public String Comment { get; set; }
    }
    public class VacuumFilesOutput : IEquatable<VacuumFilesOutput>
    {
        public int FoundAndVacuumedCount { get; set; }

        public bool Equals(VacuumFilesOutput other) {
            if(other == null) { return false; }
            return Object.Equals(FoundAndVacuumedCount, other.FoundAndVacuumedCount);
        }
    }
    public struct VacuumParams : IEquatable<VacuumParams>
    {
        /// <remarks>Nullable</remarks>
        public int? KeepNumber { get; set; }
        /// <remarks>Nullable</remarks>
        public DateTime? KeepFromDate { get; set; }
        public bool Equals(VacuumParams other) {
            // Object.Equals treats two nulls as equal and null against a value as unequal, for
            // both limits.
            return Object.Equals(KeepNumber, other.KeepNumber) &&
                   Object.Equals(KeepFromDate, other.KeepFromDate);
        }
    }
}
