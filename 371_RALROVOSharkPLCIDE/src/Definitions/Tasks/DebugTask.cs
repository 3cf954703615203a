/*
 * Runs incoming runtime-state fragments through a task-bundle pipeline. PushData starts
 * PushDataBundle, keyed by the filter phase, with no cancellation token. DataNoopFilter drops
 * fragments that have no value or whose variable has no type, and flattens each remaining fragment
 * into itself followed by its child fragments. The notification-phase task is declared after the
 * filter phase to receive that filtered list. DebugTaskMetadata marks the bundle as hidden in the
 * GUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using TaskExtensions = RALROVO.Core.Extensions.TaskExtensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class DebugTask
    {
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, Tuple<IEnumerable<RuntimeStateFragment>>> PushDataBundle = new TaskBundleDefinition<TaskBundleParameters, Tuple<IEnumerable<RuntimeStateFragment>>>(DebugDataFilterPhase);
        public const string DebugDataArrivalPhase = "RALROVO.SharkPLC.IDE.Definitions.DebugTask.DataArrival";
        public const string DebugDataFilterPhase = "RALROVO.SharkPLC.IDE.Definitions.DebugTask.DataFilter";
        public const string DebugDataNotificationPhase = "RALROVO.SharkPLC.IDE.Definitions.DebugTask.DataNotificationPhase";

        public static void PushData(IEnumerable<RuntimeStateFragment> roughdata)
        {
            PushDataBundle.Invoke(new TaskBundleParameters(CancellationToken.None), roughdata);
        }

        [Task(DebugDataFilterPhase)]
        static IEnumerable<RuntimeStateFragment> DataNoopFilter(IEnumerable<RuntimeStateFragment> roughdata)
        {
            // The result is built eagerly into a new list, so the returned sequence does not
            // enumerate roughdata again.
            var fragments = new List<RuntimeStateFragment>();
            foreach (var variablevalue in roughdata)
                if (variablevalue.Value != null && variablevalue.Variable.Type != null)
                    ExpandInto(fragments, variablevalue);
            return fragments;
        }

        private static Value[] m_EmptySubData = new Value[0];

        static void ExpandInto(List<RuntimeStateFragment> fragments, RuntimeStateFragment fragment)
        {
            fragments.Add(fragment);

            if (fragment.Variable.Count > 0)
            {
                // Children are paired with SubData by position, and Zip stops at the shorter side.
                // A variable with 3 child VariableModels and 2 values yields 2 child fragments,
                // and null SubData yields none. A null child value becomes InvalidValue. Children
                // are expanded without the null-value and type check applied to top-level
                // fragments. Each parent precedes its children in the list.
                foreach (var childFragment in fragment.Variable.Children.OfType<VariableModel>().Zip(fragment.Value.SubData ?? m_EmptySubData, (child, val) => new {child, val = val ?? VariableRuntimeInfo.InvalidValue }).Select(subitem => new RuntimeStateFragment(fragment.SourcePlc, subitem.child, subitem.val, fragment.Timestamp)))
                    ExpandInto(fragments, childFragment);
            }
        }

        [Task(DebugDataNotificationPhase, DebugDataFilterPhase)]
        static void DataVariableModelValuesUpdate(IEnumerable<RuntimeStateFragment> filtereddata)
        {
        }
    }

    public static class DebugTaskMetadata
    {
        [ItemDefinition]
        [Definition(typeof(object))]
        static readonly MetadataDefinition m_DebugTaskMetadata = MetadataDefinition.Create(DebugTask.PushDataBundle, MetadataProperties.HideInGui, true);
    }
}
