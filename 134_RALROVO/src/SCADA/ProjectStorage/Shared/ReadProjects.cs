using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    /// <summary>
    /// Project read request. Each filter that is null is not applied.
    /// </summary>
    public class ReadProjectsInput
    {
        /// <remarks>Can be null</remarks>
        public List<Guid> ProjectIdsFilter { get; set; }
        /// <remarks>Can be null</remarks>
        public Boolean? EnabledFilter { get; set; }
        /// <remarks>Can be null</remarks>
        public String ScadaServerExecIdFilter { get; set; }
        /// <summary>
        /// Condition is evaluated as followed:
        /// <example>
        /// if (IfNotModifiedLastChange == null)
        ///   fetch projects from db and return it;
        /// else
        ///   if (LastChange(project) > IfNotModifiedLastChange)
        ///     fetch projects from db; compare them with IfNotModifiedLastChange; and return only modified projects; 
        ///     if no modified project found
        ///       return NotModified
        /// </example>
        /// </summary>
        /// <remarks>Can be null</remarks>
        public DateTime? IfNotModifiedLastChange { get; set; }
    }
    /// <summary>
    /// When NotModified is set, the client can keep its cached list.
    /// </summary>
    public class ReadProjectsOutput : IEquatable<ReadProjectsOutput>
    {
        public bool NotModified { get; set; }
        public List<ProjectMessage> Projects { get; set; }
        public DateTime LastChange { get; set; }

        /// <summary>
        /// NotModified is not part of equality. Only LastChange and the projects, ordered by
        /// ProjectId, are compared.
        /// </summary>
        public bool Equals(ReadProjectsOutput other) {
            if (other == null) { return false; }
            if(!LastChange.Equals(other.LastChange)) { return false; }
            if(!Projects.EqualsSorted(other.Projects, o => o?.ProjectId)) { return false; }
            return true;
        }
    }
}
