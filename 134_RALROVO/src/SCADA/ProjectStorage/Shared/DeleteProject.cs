/*
 * Delete request that must carry a non-empty project id, and a result type with no fields.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class DeleteProjectInput : IRalrovoValidatable
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid ProjectId { get; set; }

        public void Validate(RalrovoValidationContext ctx) {
            // A missing projectId deserializes to Guid.Empty, so this rejects requests without an
            // id.
            ctx.ValidateValue(nameof(ProjectId), ProjectId == Guid.Empty, $"Cannot be empty.");
        }

        public void RegisterValidators(RalrovoValidationContext ctx) {
        }
    }
    
    public class DeleteProjectOutput : IEquatable<DeleteProjectOutput>
    {
        public bool Equals(DeleteProjectOutput other) {
            // No fields to compare, so Equals returns true for any argument.
            return true;
        }
    }
}
