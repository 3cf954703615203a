/*
 * Defines the request and response bodies for creating a project and the parameters for deleting
 * files. CreateProjectInput validates its project through rules it registers for ProjectMessage,
 * its rights and their permissions, and CreateProjectOutput compares outputs by project id.
 */
using System;
using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class CreateProjectInput : IRalrovoValidatable
    {
        public ProjectMessage Project { get; set; }

        public void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateObject("project", Project, false);
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            // Each validator covers one nested type; a name passes only if it has a non-whitespace
            // character, so " " fails.
            ctx.RegisterValidator<ProjectMessage>(
                (subctx, o) =>
                {
                    subctx.ValidateValue("name", String.IsNullOrWhiteSpace(o.Name), "Cannot be empty.");
                    subctx.ValidateList("rights", o.Rights, true, false);
                });
            ctx.RegisterValidator<ProjectMessageRights>(
                (subctx, o) =>
                {
                    subctx.ValidateObject("owner", o.Owner, false);
                    subctx.ValidateList("permissions", o.Permissions, true, false);
                });
            ctx.RegisterValidator<ProjectMessagePermission>(
                (subctx, o) =>
                {
                    subctx.ValidateValue("name", String.IsNullOrWhiteSpace(o.Name), "Cannot be empty.");
                });
        }
    }

    public class CreateProjectOutput : IEquatable<CreateProjectOutput>
    {
        public Guid ProjectId;

        public bool Equals(CreateProjectOutput other)
        {
            // A null other is replaced by Guid.Empty before the comparison with EqualsPair.
            return ProjectId.EqualsPair(other?.ProjectId ?? Guid.Empty);
        }
    }

    public class DeleteFilesInput
    {
        public FileKey KeyFilter { get; set; }
        public string VariationFilter { get; set; }
        public bool ExactParents { get; set; }
        public bool ExactVariation { get; set; }
        public string Author { get; set; }
        public VacuumParams VacuumParams { get; set; }
        public string Comment { get; set; }
    }
}
