/*
 * Request to store a project, with validators for the project, its rights and their permissions,
 * and an empty result.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class UpdateProjectInput : IRalrovoValidatable
    {
        public ProjectMessage Project { get; set; }

        public void Validate(RalrovoValidationContext ctx) {
            ctx.ValidateObject("project", Project);
        }

        public void RegisterValidators(RalrovoValidationContext ctx) {
            ctx.RegisterValidator((RalrovoValidationContext subctx, ProjectMessage o) => {
                // A project needs a non-empty id and a non-blank name; Rights may be null but not
                // an empty list.
                subctx.ValidateValue("projectId", o.ProjectId == Guid.Empty, $"Cannot be empty.");
                subctx.ValidateValue("name", String.IsNullOrWhiteSpace(o.Name), $"Cannot be empty.");
                subctx.ValidateList("rights", o.Rights, allowNull: true, allowEmptyList: false);
            });
            ctx.RegisterValidator((RalrovoValidationContext subctx, ProjectMessageRights o) => {
                // Each right must have an owner, and its Permissions list follows the same
                // null-or-non-empty rule.
                subctx.ValidateObject("owner", o.Owner);
                subctx.ValidateList("permissions", o.Permissions, allowNull: true, allowEmptyList: false);
            });
            ctx.RegisterValidator((RalrovoValidationContext subctx, ProjectMessagePermission o) => {
                // Each permission needs a non-blank name; Allow is not checked.
                subctx.ValidateValue("name", String.IsNullOrWhiteSpace(o.Name), $"Cannot be empty.");
            });
        }
    }
    public class UpdateProjectOutput : IEquatable<UpdateProjectOutput>
    {
        public bool Equals(UpdateProjectOutput other) {
            // No fields, so Equals returns true for any argument.
            return true;
        }
    }
}
