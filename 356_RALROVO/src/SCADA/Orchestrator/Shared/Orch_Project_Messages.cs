/*
 * Defines the orchestrator-side project status enums and the ProjectMessage record with its rights
 * entries, each with value equality. ProjectStatus holds the SCADA runtime state,
 * TargetProjectState the desired state, and ScadaProjectControlStatus the progress of a control
 * operation. ProjectMessage.Equals compares scalar fields first, then rights and metadata through
 * EqualsSorted, and returns at the first mismatch. ProjectMessageRights compares the member first
 * and then its permissions keyed by Name.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.SCADA.ProjectStorage.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    /// <summary>
    /// StringEnumConverter serializes these values by name, so renaming a member changes the wire
    /// format while reordering members does not.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProjectStatus
    {
        /// <summary>
        /// Unknown is value 0 and so the default for an unset ProjectStatus.
        /// </summary>
        Unknown,
        NotLoaded,
        Loading,
        Stopped,
        Starting,
        LocalRun,
        Stopping,
        AcceptingNewData,
        Unloading
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum TargetProjectState
    {
        Disabled,
        Stopped,
        LocalRun
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ScadaProjectControlStatus
    {
        /// <summary>
        /// Waiting is value 0 and so the default status of a newly created ProjectControlInfo.
        /// </summary>
        Waiting,
        // provádí se zastavení projektu
        Stopping,
        // uvolňují se prostředky projektu
        Unloading,
        // načítají se prostředky projektu
        Loading,

        // nepoužívané keodchytu
        ReloadingProperties,
        ReloadingData,
        // startovali jsme v Stopped a čekáme na potvrzení LocalRun
        Starting,
        // závěrečné stavy
        Failed,
        Done,
        DoneFailed,

        Suspended
    }

    /// <summary>
    /// Wraps the list so that it serializes as an object with a Projects property.
    /// </summary>
    public class ProjectMessageList
    {
        public List<ProjectMessage> Projects { get; set; }
    }

    public class ProjectMessage : ILogScopeItems, IEquatable<ProjectMessage>
    {
        // Id projektu - v rámci SCADA, která jím spravuje jedinečné
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid ProjectId { get; set; }

        //informace o stavu projektu z hlediska DBummu pro romhrty, nove v orchestratoru
        public TargetProjectState TargetProjectState { get; set; }

        //informace o stavu proejktu z hlediska SCADA, nově v orchestratoru
        public ProjectStatus ProjectStatus { get; set; }

        // kterému Scada serveru projekt patří
        public String ScadaServerExecId { get; set; }
        // doména (pro objekty a historii)
        public String Domain { get; set; }
        /// <summary>
        /// Nullable companion of Domain; Equals compares both of them.
        /// </summary>
        public Guid? DomainGuid { get; set; }
        // jméno projektu (pouze pro zobrazení uživateli)
        public String Name { get; set; }

        public String TimeZone { get; set; }
        // v jakých intervalech se vyhodnocuje ve dnech
        public TimeSpan SuggestedEvalPeriod { get; set; }
        // umístění (klíčové pro SCADA server)
        public ProjectMessageLocation Location { get; set; }
        // umístění ve stromu
        public List<String> Path { get; set; }
        // přístupová práva k místu ve stromu
        public List<ProjectMessageRights> Rights { get; set; }

        /// <summary>
        /// Equals passes the items themselves as sort keys to EqualsSorted.
        /// </summary>
        public List<ProjectMetadataItem> Metadata { get; set; }
        // posledni zmena na projektu ErrorOccured, vkladani, ....
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime LastChange { get; set; }

        /// <summary>
        /// Counts rather than contents are logged for Rights and Metadata, and Path is flattened
        /// into one semicolon-joined string, so null lists log as null. ProjectStatus,
        /// SuggestedEvalPeriod and LastChange are not logged.
        /// </summary>
        public virtual void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add(nameof(TargetProjectState), TargetProjectState, true, true);
            logItems.Add(nameof(this.ProjectId), this.ProjectId, true, true);
            logItems.Add(nameof(this.ScadaServerExecId), this.ScadaServerExecId, true, true);
            logItems.Add(nameof(this.Domain), this.Domain, false, false);
            logItems.Add(nameof(this.DomainGuid), this.DomainGuid, false, false);
            logItems.Add(nameof(this.Name), this.Name, true, true);
            logItems.Add(nameof(this.TimeZone), this.TimeZone, false, false);
            logItems.Add(nameof(this.Location), this.Location, false, false);
            logItems.Add(nameof(this.Rights) + ".Count", this.Rights?.Count, true, true);
            logItems.Add(nameof(this.Metadata) + ".Count", this.Metadata?.Count, true, true);
            logItems.Add(nameof(this.Path), this.Path == null ? null : String.Join(";", this.Path), false, false);
        }

        /// <summary>
        /// ProjectStatus, SuggestedEvalPeriod, Path and LastChange are left out, so two messages
        /// that differ only in those fields compare equal.
        /// </summary>
        public bool Equals(ProjectMessage other)
        {
            if (other == null)
                return false;

            // String fields use ==, which compares ordinally and treats two nulls as equal.
            var equal = this.TargetProjectState.Equals(other.TargetProjectState)
                        && this.ProjectId.EqualsPair(other.ProjectId) &&
                        this.Domain == other.Domain &&
                        this.DomainGuid == other.DomainGuid &&
                        this.ScadaServerExecId == other.ScadaServerExecId &&
                        this.Name == other.Name &&
                        this.TimeZone == other.TimeZone &&
                        this.Location.EqualsPair(other.Location);

            if (!equal)
                return false;

            // Rights are keyed by the entries themselves.
            equal = this.Rights.EqualsSorted(other?.Rights, o => o);
            if (!equal)
                return false;

            equal = this.Metadata.EqualsSorted(other?.Metadata, o => o);
            return equal;
        }
    }

    public class ProjectMessageRights : IEquatable<ProjectMessageRights>
    {
        public ProjectMessageOwner_Persistent MemberId { get; set; }
        public List<ProjectMessagePermission> Permissions { get; set; }

        public bool Equals(ProjectMessageRights other)
        {
            if (other == null)
                return false;

            // MemberId is compared through EqualsPair before the permissions; permissions are
            // keyed on Name, and a null permission gives a null key.
            var equal = this.MemberId.EqualsPair(other.MemberId);
            if (!equal)
                return false;

            equal = this.Permissions.EqualsSorted(other?.Permissions, o => o?.Name);
            return equal;
        }
    }

    public class UpdateProjectByOrchestratorOutput: BaseOutput, IEquatable<UpdateProjectByOrchestratorOutput>
    {
        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
        }

        /// <summary>
        /// The output has no fields beyond BaseOutput, so any two instances compare equal, null
        /// included.
        /// </summary>
        public bool Equals(UpdateProjectByOrchestratorOutput other)
        {
            return true;
        }
    }
}
