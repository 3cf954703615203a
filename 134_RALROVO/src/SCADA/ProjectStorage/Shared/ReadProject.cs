/*
 * Request for one project by an id that must be non-empty, and a result carrying that project.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using Newtonsoft.Json;
using System;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class ReadProjectInput : IRalrovoValidatable
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid ProjectId { get; set; }

        public void Validate(RalrovoValidationContext ctx) {
            // This error is reported under "projectId", while DeleteProjectInput reports the same
            // rule as "ProjectId" through nameof.
            ctx.ValidateValue("projectId", ProjectId == Guid.Empty, $"Cannot be empty.");
        }

        public void RegisterValidators(RalrovoValidationContext ctx) {
        }
    }
    public class ReadProjectOutput : IEquatable<ReadProjectOutput>
    {
        public ProjectMessage Project { get; set; }

        public bool Equals(ReadProjectOutput other) {
            if (other == null) { return false; }
            // The null check covers only other; Project itself is passed to EqualsPair.
            return Project.EqualsPair(other.Project);
        }
    }
}
