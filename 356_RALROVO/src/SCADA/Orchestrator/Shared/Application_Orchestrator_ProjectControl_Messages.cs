/*
 * Defines the request, response and record types for project control: applying project changes
 * with reload or deletion switches, and listing the control state of each project.
 * ApplyProjectChangesInput carries the three switches as separate booleans, while
 * ProjectControlInfo carries them combined in the ProjectControlEventOptions flags. The Get input
 * and output types pass logging and validation on to their base classes. ProjectControlSubCodes
 * lists numeric result codes and is declared in the Backend namespace.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Logging;
using RALROVO.Core2.Rest.Validation;
using RALROVO.SCADA.ProjectStorage.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    /// <summary>
    /// Values are powers of two so they can be OR-ed together; for example, ReloadData with
    /// DeleteDataxAlarms is 5, and StringEnumConverter writes that set as comma-separated names.
    /// </summary>
    [Flags]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProjectControlEventOptions
    {
        None = 0,
        ReloadData = 1,
        DeleteDatax = 2,
        DeleteDataxAlarms = 4
    }

    public class ApplyProjectChangesInput : IRalrovoValidatable, ILogScopeItems
    {
        public string Author { get; set; }
        public Guid ProjectId { get; set; }
        public bool ReloadData { get; set; }
        public bool DeleteDatax { get; set; }
        public bool DeleteDataxAlarms { get; set; }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

        public void Validate(RalrovoValidationContext ctx)
        {
        }

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // Author is added with both flags false, while the identifier and the three switches
            // use true; what the two flags mean is defined by LogScopeItems.
            logItems.Add(nameof(Author), Author, false, false);
            logItems.Add(nameof(ProjectId), ProjectId, true, true);
            logItems.Add(nameof(ReloadData), ReloadData, true, true);
            logItems.Add(nameof(DeleteDatax), DeleteDatax, true, true);
            logItems.Add(nameof(DeleteDataxAlarms), DeleteDataxAlarms, true, true);
        }
    }

    public class ApplyProjectChangesOutput : ILogScopeItems
    {
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
        }
    }

    public class GetProjectControlInput : BaseInput, IRalrovoValidatable
    {
        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
        }

        public override void Validate(RalrovoValidationContext ctx)
        {
            base.Validate(ctx);
        }

        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
        }
    }

    public class GetProjectControlOutput : BaseOutput
    {
        public List<ProjectControlInfo> Projects { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
        }
    }

    public class ProjectControlInfo
    {
        public string Author { get; set; }

        public string Event { get; set; }

        public ProjectControlEventOptions EventOptions { get; set; }

        public Guid ProjectId { get; set; }

        public string ProjectName { get; set; }

        /// <summary>
        /// Nullable, unlike ProjectId, so null means no domain Guid is set.
        /// </summary>
        public Guid? DomainGuid { get; set; }

        public string DomainName { get; set; }

        public string CurrentScadaServerId { get; set; }

        public string TargetScadaServerId { get; set; }

        public TargetProjectState TargetProjectState { get; set; }

        public ScadaProjectControlStatus ProjectControlStatus { get; set; }

        public string ProjectControlMessage { get; set; }

        /// <summary>
        /// Copies every property into a new instance; all of them are strings, Guids or enums, so
        /// the copy shares no mutable state with the original.
        /// </summary>
        public ProjectControlInfo Clone()
        {
            var pm = new ProjectControlInfo()
            {
                Author = this.Author,
                Event = this.Event,
                EventOptions = this.EventOptions,
                ProjectId = this.ProjectId,
                ProjectName = this.ProjectName,
                DomainGuid = this.DomainGuid,
                DomainName = this.DomainName,
                CurrentScadaServerId = this.CurrentScadaServerId,
                TargetScadaServerId = this.TargetScadaServerId,
                TargetProjectState = this.TargetProjectState,
                ProjectControlStatus = this.ProjectControlStatus,
                ProjectControlMessage = this.ProjectControlMessage
            };
            return pm;
        }
    }
}

namespace RALROVO.SCADA.Backend
{
    /// <summary>
    /// Without StringEnumConverter, Json.NET writes these values as integers, so the explicit
    /// numbers must stay stable wherever the codes are stored or sent.
    /// </summary>
    public enum ProjectControlSubCodes
    {
        None = 0,
        ProjectNotFoundOrDisabled = 1,
        ProjectNotLoaded = 2,
        ProjectNotStopped = 3,
        DataFileNotFound = 4,
        BadDataFileFormat = 5,
        DataFilesMergeConflict = 6
    }
}
