/*
 * Request and response shapes for creating a project. The input logs its author and project, then
 * validates the project using validators registered per type: ProjectMessage checks its name,
 * owner and rights, each right checks its owner and permissions, and each permission checks its
 * name. The generic type passed to each ValidateObject or ValidateList call matches one of the
 * registered validator types, which is how the checks descend from the project. The output carries
 * the new project's id and compares outputs by that id.
 */
using System;
using RALROVO.Core2.Rest.Validation;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class CreateProjectInput : BaseInput
    {
        /// <summary>
        /// The owner validator calls this each time it runs, so a derived input that returns true
        /// makes an empty owner domain a validation error. Here the domain is never required.
        /// </summary>
        protected virtual bool DomainNeeded() { return false; }

        public string Author { get; set; }
        public ProjectMessage Project { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Author", Author, false, false);
            logItems.AddSubItems("Project", this.Project, level, true, true);
        }

        public override void Validate(RalrovoValidationContext ctx)
        {
            base.Validate(ctx);
            ctx.ValidateObject("project", this.Project, false);
        }

        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
            ctx.RegisterValidator<ProjectMessage>((subctx, o) =>
            {
                // IsNullOrWhiteSpace rejects a name made only of spaces, while the owner name
                // check below uses IsNullOrEmpty and lets such a name pass.
                subctx.ValidateValue("name", String.IsNullOrWhiteSpace(o.Name), "Cannot be empty.");
                subctx.ValidateObject<ProjectMessageOwner_Persistent>("owner", o.Owner, true);
                subctx.ValidateList<ProjectMessageRights>("rights", o.Rights, true);
            });
            ctx.RegisterValidator<ProjectMessageOwner_Persistent>((subctx, o) =>
            {
                subctx.ValidateValue("type", !o.IsTypeOk, "Unknown type.");
                subctx.ValidateValue("name", String.IsNullOrEmpty(o.Name), "Cannot be empty.");
                subctx.ValidateValue("domain",  DomainNeeded() && String.IsNullOrEmpty(o.Domain), "Cannot be empty.");
            });
            ctx.RegisterValidator<ProjectMessageRights>((subctx, o) =>
            {
                subctx.ValidateObject<ProjectMessageOwner_Persistent>("owner", o.Owner, false);
                subctx.ValidateList<ProjectMessagePermission>("permissions", o.Permissions, true);
            });
            ctx.RegisterValidator<ProjectMessagePermission>((subctx, o) =>
            {
                subctx.ValidateValue("name", String.IsNullOrWhiteSpace(o.Name), "Cannot be empty.");
            });
        }
    }

    public class CreateProjectOutput : BaseOutput, IEquatable<CreateProjectOutput>
    {
        public Guid ProjectId;

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("ProjectId", this.ProjectId);
        }

        /// <summary>
        /// A null other is compared as if it held Guid.Empty.
        /// </summary>
        public bool Equals(CreateProjectOutput other) => this.ProjectId.EqualsPair(other?.ProjectId ?? Guid.Empty);
    }

}
