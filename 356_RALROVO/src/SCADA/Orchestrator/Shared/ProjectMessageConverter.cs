/*
 * Converts project messages and their rights between the orchestrator shape and the
 * project-storage shape, in both directions. Each project conversion calls the list conversion,
 * which calls the single-rights conversion once per item. The conversions are shallow: the Path,
 * Metadata and Permissions lists are assigned by reference, so the source and the result share
 * them. A null input gives a null output at every level, and null list entries are dropped.
 */
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.SCADA.ProjectStorage.Shared;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    public class ProjectMessageConverter
    {
        /// <summary>
        /// DomainGuid and ProjectStatus are not carried over.
        /// </summary>
        public static RALROVO.SCADA.ProjectStorage.Shared.ProjectMessage ShallowConvertOrchToPS_Project(Shared.ProjectMessage source, string targetSCADAId)
        {
            if (source is null)
                return null;

            var target = new RALROVO.SCADA.ProjectStorage.Shared.ProjectMessage();
            target.ProjectId = source.ProjectId;
            // Three states collapse into Enabled plus a run command: Disabled gives Enabled false;
            // LocalRun gives LocalStart; Stopped gives Enabled true with Stop.
            target.Enabled = source.TargetProjectState != TargetProjectState.Disabled;
            // The caller's targetSCADAId is used in place of source.ScadaServerExecId.
            target.ScadaServerExecId = targetSCADAId;
            target.Domain = source.Domain;
            target.Name = source.Name;
            target.TimeZone = source.TimeZone;
            target.SuggestedEvalPeriod = source.SuggestedEvalPeriod;
            target.Location = source.Location;
            // Owner is always cleared here; the Owner of each rights entry comes from MemberId
            // instead.
            target.Owner = null;
            target.StartupRunCommand = source.TargetProjectState == TargetProjectState.LocalRun ? ProjectMessageRunCommand.LocalStart : ProjectMessageRunCommand.Stop;
            target.Path = source.Path;
            target.Rights = ShallowConvertOrchToPS_RightList(source.Rights);
            target.Metadata = source.Metadata;
            target.LastChange = source.LastChange;
            return target;
        }

        public static List<RALROVO.SCADA.ProjectStorage.Shared.ProjectMessageRights> ShallowConvertOrchToPS_RightList(List<Shared.ProjectMessageRights> source)
        {
            if (source is null)
                return null;

            var target = new List<RALROVO.SCADA.ProjectStorage.Shared.ProjectMessageRights>();
            foreach (var item in source)
            {
                // Skipping nulls means the result can be shorter than the input: a list of a, null
                // and b gives two entries.
                if (item is null)
                    continue;

                var use = ShallowConvertOrchToPS_Rights(item);
                target.Add(use);
            }

            return target;
        }

        public static RALROVO.SCADA.ProjectStorage.Shared.ProjectMessageRights ShallowConvertOrchToPS_Rights(Shared.ProjectMessageRights source)
        {
            if (source is null)
                return null;

            var target = new RALROVO.SCADA.ProjectStorage.Shared.ProjectMessageRights();
            // The storage shape names this member Owner; the same object is assigned, not copied.
            target.Owner = source.MemberId;
            target.Permissions = source.Permissions;
            return target;
        }

        /// <summary>
        /// ProjectStatus and DomainGuid stay at their defaults, Unknown and null, and the
        /// storage-side Owner is not read.
        /// </summary>
        public static RALROVO.SCADA.Orchestrator.Shared.ProjectMessage ShallowConvertPSToOrch_Project(RALROVO.SCADA.ProjectStorage.Shared.ProjectMessage source)
        {
            if (source is null)
                return null;

            var target = new ProjectMessage();
            target.ProjectId = source.ProjectId;
            // Reverses the forward mapping: a disabled project gives Disabled whatever its run
            // command, and an enabled project with any command other than LocalStart gives
            // Stopped. A round trip from orchestrator to storage and back keeps
            // TargetProjectState, but a storage value with Enabled false and LocalStart comes back
            // with Stop.
            target.TargetProjectState = !source.Enabled ? TargetProjectState.Disabled : source.StartupRunCommand != ProjectMessageRunCommand.LocalStart ? TargetProjectState.Stopped : TargetProjectState.LocalRun;
            target.ScadaServerExecId = source.ScadaServerExecId;
            target.Domain = source.Domain;
            target.Name = source.Name;
            target.TimeZone = source.TimeZone;
            target.SuggestedEvalPeriod = source.SuggestedEvalPeriod;
            target.Location = source.Location;
            target.Path = source.Path;
            target.Rights = ShallowConvertPSToOrch_RightList(source.Rights);
            target.Metadata = source.Metadata;
            target.LastChange = source.LastChange;
            return target;
        }

        public static List<RALROVO.SCADA.Orchestrator.Shared.ProjectMessageRights> ShallowConvertPSToOrch_RightList(List<RALROVO.SCADA.ProjectStorage.Shared.ProjectMessageRights> source)
        {
            if (source is null)
                return null;

            var target = new List<RALROVO.SCADA.Orchestrator.Shared.ProjectMessageRights>();
            foreach (var item in source)
            {
                // Null entries are dropped, as in the forward list conversion.
                if (item is null)
                    continue;

                var use = ShallowConvertPSToOrch_Rights(item);
                target.Add(use);
            }

            return target;
        }

        public static RALROVO.SCADA.Orchestrator.Shared.ProjectMessageRights ShallowConvertPSToOrch_Rights(RALROVO.SCADA.ProjectStorage.Shared.ProjectMessageRights source)
        {
            if (source is null)
                return null;

            var target = new ProjectMessageRights();
            // Owner becomes MemberId by reference.
            target.MemberId = source.Owner;
            target.Permissions = source.Permissions;
            return target;
        }
    }
}
