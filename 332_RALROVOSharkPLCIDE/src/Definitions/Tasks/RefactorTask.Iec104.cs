/*
 * Keeps IEC 60870-5-104 server data points consistent with variable refactoring. PerformChanges
 * collects every data point under the devices of channels that use the IEC104 server protocol. It
 * maps each referenced variable to the data-point property slots that hold it. It first rewrites
 * slots whose variable was renamed. For a project rename or a module rename, it then rebuilds the
 * references that are still left in the map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal class RefactorTaskIec104
    {
        /// <summary>
        /// createdItems is never read, and every path returns an empty array, so the only effect of
        /// this step is the Set calls on data point parameters.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask", 21, "")]
        private static IEnumerable<Item> PerformChanges(IEnumerable<Item> createdItems, RefactorChunk change)
        {
            // Exit if already failed or no change

            if (TaskInstance.Current.SomeFailed() || change == null)
                return Array.Empty<Item>();

            // Perform change to IEC104 server devices pointing to variable.

            // Collect all devices.

            var devices = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem<object>("hw.server.channel").OfType<Item>().Where(ch => ChannelProperties.CommunicationProtocol.Get(ch) == Hw.Iec608705104ServerProtocol.Key).SelectMany(ch => ch.Children).WhereIsItem<object>("hw.server.device").OfType<Item>().ToList();
            // With no IEC104 server devices in the solution there is nothing to rewrite, and the
            // step returns early.
            if (devices.Count == 0)
                return Array.Empty<Item>();

            // Collect mappings of all variables

            var map = new Dictionary<VariableModelReference, List<(DataPointParameters dataPointParameters, PropertyDefinitionBase<VariableModelReference> variableProperty)>>();

            // One variable can be referenced by several data points, and by more than one of the
            // four properties of a single data point. Each (parameters, property) pair is recorded
            // so that the right slot can be set later. For example, if variable V is the mapped
            // value of data point A and the timestamp of B, then map[V] is [(A, MappedVariable),
            // (B, TimestampVariable)].
            for (var i = 0; i < devices.Count; i++)
            {
                var device = devices[i];

                for (var j = 0; j < device.Children.Count; j++)
                {
                    // Children that are not items, or that are not tagged as data points, are
                    // skipped.
                    if (device.Children[j] is not Item dataPoint || !dataPoint.IsItem("hw.server.datapoint"))
                        continue;

                    var dataPointParameters = DataPointProperties.DataPointParameters.Get(dataPoint);

                    var variableReference = Iec608705104DataPointParameters.MappedVariableProperty.Get(dataPointParameters);
                    var timestampVariableReference = Iec608705104DataPointParameters.TimestampVariableProperty.Get(dataPointParameters);
                    var commErrorVariableReference = Iec608705104DataPointParameters.CommErrorVariableProperty.Get(dataPointParameters);
                    var flagsVariableReference = Iec608705104DataPointParameters.FlagsVariableProperty.Get(dataPointParameters);

                    if (variableReference != null)
                    {
                        map.GetCreate(variableReference, () => new()).Add((dataPointParameters, Iec608705104DataPointParameters.MappedVariableProperty));
                    }
                    if (timestampVariableReference != null)
                    {
                        map.GetCreate(timestampVariableReference, () => new()).Add((dataPointParameters, Iec608705104DataPointParameters.TimestampVariableProperty));
                    }
                    if (commErrorVariableReference != null)
                    {
                        map.GetCreate(commErrorVariableReference, () => new()).Add((dataPointParameters, Iec608705104DataPointParameters.CommErrorVariableProperty));
                    }
                    if (flagsVariableReference != null)
                    {
                        map.GetCreate(flagsVariableReference, () => new()).Add((dataPointParameters, Iec608705104DataPointParameters.FlagsVariableProperty));
                    }
                }
            }

            // If mapping found

            if (map.Count > 0)
            {
                // Walks nested chunks and keeps only variable chunks whose original and refactored
                // values are both present and different.
                foreach (var child in change.DescendantsAndSelf().OfType<VariableRefactorChunk>().Where(rc => rc.Original != null && rc.Refactored != null && !rc.Original.Equals(rc.Refactored)))
                {
                    foreach (var occurrence in child.InstanceChunks.SelectMany(c => c.DescendantsAndSelf().OfType<VariableInstanceRefactorChunk>()))
                    {
                        var oldVariableReference = occurrence.Original;
                        var newVariableReference = occurrence.Refactored;

                        // The lookup is keyed by the old reference, so it depends on the equality
                        // of VariableModelReference.
                        if (map.TryGetValue(oldVariableReference, out List<(DataPointParameters dataPointParameters, PropertyDefinitionBase<VariableModelReference> variableProperty)> mappings))
                        {
                            foreach (var mapping in mappings)
                            {
                                mapping.variableProperty.Set(mapping.dataPointParameters, newVariableReference);
                            }

                            // Removing the entry stops a second occurrence from setting these
                            // slots again. It also keeps the project and module passes below from
                            // overwriting the new reference with one rebuilt from the stale key.
                            map.Remove(oldVariableReference);
                        }
                    }
                }
            }

            // Renaming of project

            if (change is ProjectRefactorChunk pc)
            {
                // A rename that changes only letter case leaves references untouched.
                if (!string.IsNullOrEmpty(pc.NewName) && !string.IsNullOrEmpty(pc.OldName) && !string.Equals(pc.NewName, pc.OldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    var oldModuleName = pc.OldName.AsIdentifier();
                    var newModuleName = pc.NewName.AsIdentifier();

                    // For all kept module names, we need to transform (because compiler merges modules with same name).

                    foreach (var mappingsGroup in map.GroupBy(mappings => mappings.Key.ModuleName.AsIdentifier()))
                    {
                        // Only references whose module name, taken as an identifier, equals the
                        // old project name are rewritten. The enclosing identifier and field path
                        // are kept, and only the module name is swapped.
                        if (oldModuleName.Equals(mappingsGroup.Key))
                        {
                            foreach (var mappings in mappingsGroup)
                            {
                                var newVariableReference = VariableModelReference.Create(mappings.Key.EnclosingGlobalOrSelfIdentifier, mappings.Key.FieldPath, newModuleName.Value);

                                foreach (var mapping in mappings.Value)
                                {
                                    mapping.variableProperty.Set(mapping.dataPointParameters, newVariableReference);
                                }
                            }
                        }
                    }
                }
            }

            // Renaming of module

            else if (change is CodeUnitRefactorChunk cuc)
            {
                // A module rename needs a non-empty new full name and an original code unit.
                if (!string.IsNullOrEmpty(cuc.FullName) && cuc.Original != null)
                {
                    var oldFullName = IdentifierHelpers.Parse(cuc.OldFullName);

                    foreach (var mappingsGroup in map.GroupBy(mappings => mappings.Key.EnclosingGlobalOrSelfIdentifier))
                    {
                        // Matches groups whose first compound of the enclosing identifier equals
                        // the old full name of the unit.
                        if (mappingsGroup.Key.Compounds[0].Equals(oldFullName))
                        {
                            // Copies the identifier parts and replaces only the first with the new
                            // full name. For example, parts {old unit name, Counter} become
                            // {cuc.FullName, Counter}, while the field path and module name stay
                            // unchanged.
                            var oldNameParts = mappingsGroup.Key.Value.ToArray(); oldNameParts[0] = cuc.FullName;
                            var newfullname = oldNameParts.AsIdentifier().AsCompound();

                            foreach (var mappings in mappingsGroup)
                            {
                                var newVariableReference = VariableModelReference.Create(newfullname, mappings.Key.FieldPath, mappings.Key.ModuleName);

                                foreach (var mapping in mappings.Value)
                                {
                                    mapping.variableProperty.Set(mapping.dataPointParameters, newVariableReference);
                                }
                            }
                        }
                    }
                }
            }

            // Every path reaches an empty result, so the step adds no items.
            return Array.Empty<Item>();
        }
    }
}
