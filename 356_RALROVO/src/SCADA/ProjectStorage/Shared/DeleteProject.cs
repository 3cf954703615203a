/*
 * Request and response for deleting one project by id, with an author and a Force flag. The
 * response can carry a warning text.
 */
using System;
using RALROVO.Core2.Rest.Validation;
using Newtonsoft.Json;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class DeleteProjectInput : BaseInput
    {
        public string Author { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid ProjectId { get; set; }
        public bool Force { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Author", this.Author, false, false);
            logItems.Add("ProjectId", this.ProjectId);
            logItems.Add("Force", this.Force);
        }

        public override void Validate(RalrovoValidationContext ctx)
        {
            // Rejects the default Guid value. This override does not call base.Validate, whose
            // body is empty.
            ctx.ValidateValue("ProjectId", this.ProjectId == Guid.Empty, "Cannot be empty.");
        }

        /// <summary>
        /// Left empty because this input validates no nested objects.
        /// </summary>
        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

    }

    public class DeleteProjectOutput : BaseOutput, IEquatable<DeleteProjectOutput>
    {
        public string Warning { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Warning", this.Warning);
        }

        /// <summary>
        /// String.Equals treats two null warnings as equal, so a null other equals an output whose
        /// Warning is null.
        /// </summary>
        public bool Equals(DeleteProjectOutput other) => String.Equals(this.Warning, other?.Warning);
    }

}
