/*
 * Rewrites the probes of every history log in the solution after a refactoring, so that the probes
 * follow renamed projects, code units and variables, and then saves the changed logs.
 * PerformChanges reads all history-log items from the global lookup and chooses a path by the type
 * of the change chunk. A project rename swaps the probes' module name, a code-unit rename replaces
 * the first element of the enclosing identifier, and otherwise each variable instance chunk maps
 * an old reference to its refactored one. Each log gets its own VariableProbesReplacer, which
 * queues pairs of old probe and new reference and then writes the rebuilt probe list in one step.
 * The changed logs are saved as a batch and returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;


namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using RALROVO.Core.Nt;


    /// <summary>
    /// Holds the refactor step for history logs, a helper that splits a compound name into a
    /// variable reference, and the per-log replacer.
    /// </summary>
    internal static class HistoryRefactorTask
    {

        [Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask",
              "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask",
              "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask")]
        private static IEnumerable<Item> PerformChanges(IEnumerable<Item> createdItems, RefactorChunk change)
        {
            // When the current task instance reports a failure, the method returns an empty result
            // and neither changes nor saves any log.
            if (TaskInstance.Current.SomeFailed())
            {
                return new Item[0];
            }

            var modifiedItems = new HashSet<Item>();

            // This flag stays true unless the code-unit branch runs with a usable name and
            // original. A project rename leaves it true, so the variable pass below also runs
            // after a project rename.
            var first = true;

            // Takes every solution item of kind "historylog". The array is materialised once, and
            // all three passes iterate over it.
            var historyLogs = ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["solution_items"])
                .OfType<Item>()
                .WhereIsItem<Item>("historylog")
                .ToArray();

            if (historyLogs.Length > 0)
            {
                /////////////////
                // Find problem probes and replace.
                //
                // For each probe for each history log:
                //  - in project refactor task only checks module name
                //  - in code unit refactor task only checks first element in enclosing function block identifier
                //  - else replace probes of renamed variables
                //
                /////////////////

                if (change is ProjectRefactorChunk prChunk)
                {
                    // Project was renamed - replace module name of probes.

                    if (!string.IsNullOrEmpty(prChunk.NewName)
                        && !string.IsNullOrEmpty(prChunk.OldName))
                    {
                        foreach (var item in historyLogs)
                        {
                            var varReplacer = new VariableProbesReplacer(item);

                            var probes = item.Get(HistoryLogProperties.Probes)
                                 .ToList();

                            // Compares module names as identifiers. Only VariableProbe instances
                            // are queued, and other probe types in the log stay untouched.
                            foreach (var p in probes.Where(x => x.ModuleName.AsIdentifier().Equals(prChunk.OldName.AsIdentifier()))
                                                    .OfType<VariableProbe>()
                                                    .ToArray())
                            {
                                // Keeps the escaped full variable name and the field path and
                                // changes only the module. A null or empty field path is passed on
                                // as an empty string.
                                var varRef = VariableModelReference.Create(p.VariableFullNameEscaped,
                                                                           string.IsNullOrEmpty(p.FieldPath) ? string.Empty : p.FieldPath,
                                                                           prChunk.NewName);

                                varReplacer.AddProbeToReplace(p, varRef);
                            }

                            // Only a log that has queued pairs is rewritten and recorded, so an
                            // unrelated log is never saved.
                            if (!varReplacer.IsEmpty())
                            {
                                varReplacer.DoChanges();

                                modifiedItems.Add(item);
                            }
                        }
                    }
                }
                else if (change is CodeUnitRefactorChunk cuChunk)
                {
                    if (!string.IsNullOrEmpty(cuChunk.FullName) && cuChunk.Original != null)
                    {
                        // Function block or global identifier was renamed - only replace variables at first element.

                        first = false;

                        // The original element's name, as an identifier, is the value to find at
                        // the head of each probe's enclosing identifier.
                        var cuOldIdentifier = cuChunk.Original.Element.GetName()
                                                                       .AsIdentifier();

                        foreach (var item in historyLogs)
                        {
                            var varReplacer = new VariableProbesReplacer(item);

                            var probes = item.Get(HistoryLogProperties.Probes)
                                 .ToList();

                            foreach (var p in probes.Where(x => x.VariableRef.EnclosingGlobalOrSelfIdentifier.Value[0].AsIdentifier().Equals(cuOldIdentifier))
                                                    .ToArray())
                            {
                                // Create new string array for identifier with original value but replace first element with new refactor value.
                                var identifierArr = new List<string>(p.VariableRef.EnclosingGlobalOrSelfIdentifier.Value.Length);

                                // Only the first matching element is replaced. For an old name
                                // FB1, a new name FB2 and an enclosing identifier [FB1, inst,
                                // FB1], the loop builds [FB2, inst, FB1]. The filter above
                                // guarantees that element 0 matches, so the replacement always
                                // lands at index 0.
                                var replaced = false;

                                foreach (var elem in p.VariableRef.EnclosingGlobalOrSelfIdentifier.Value)
                                {
                                    if (elem.AsIdentifier().Equals(cuOldIdentifier) && !replaced) // Replace first one only.
                                    {
                                        identifierArr.Add(cuChunk.FullName);
                                        replaced = true;
                                    }
                                    else
                                    {
                                       identifierArr.Add(elem);
                                    }
                                }

                                // Joins the rebuilt parts into an escaped identifier, and keeps
                                // the probe's field path and module name unchanged.
                                var varRef = VariableModelReference.Create(identifierArr.ToArray()
                                                                                        .AsIdentifier()
                                                                                        .EscapedValue,
                                                                           p.FieldPath,
                                                                           p.ModuleName);

                                varReplacer.AddProbeToReplace(p, varRef);
                            }

                            if (!varReplacer.IsEmpty())
                            {
                                varReplacer.DoChanges();

                                modifiedItems.Add(item);
                            }
                        }
                    }
                }

                if (first)
                {
                    /////////////////
                    // Variable refactor task - check var refs for each log and replace appropriate.
                    /////////////////

                    // Variable was renamed - replace references according to variable renamed and moved chunks.

                    var refactorTree = change.DescendantsAndSelf()
                                             .OfType<VariableRefactorChunk>()
                                             .Where(rc => rc.Original != null
                                                          && rc.Refactored != null
                                                          && !rc.Original.Equals(rc.Refactored))
                                             .SelectMany(varChunk =>
                                                         {
                                                             // Only variable chunks whose original and refactored
                                                             // values differ take part. Their instance chunks are
                                                             // then flattened with all descendants, and the
                                                             // variable instance chunks are kept.
                                                             return varChunk.InstanceChunks;
                                                         })
                                             .SelectMany(c =>
                                                         {
                                                             return c.DescendantsAndSelf();
                                                         })
                                             .OfType<VariableInstanceRefactorChunk>()
                                             .ToList();

                    if (refactorTree.Count > 0)
                    {
                        foreach (var item in historyLogs)
                        {
                            // Probes are grouped by variable reference, so one lookup finds every
                            // probe on the same variable, for example one probe per target PLC.
                            var varReplacer = new VariableProbesReplacer(item);

                            // Unique variables in the probes list.
                            var probes = item.Get(HistoryLogProperties.Probes)
                                             .GroupBy(p => p.VariableRef)
                                             .ToDictionary(group => group.Key,
                                                           group => group.Select(p => p));

                            foreach (var refactorVarChunk in refactorTree)
                            {
                                var varOriginal = refactorVarChunk.Original;
                                var varRefactored = refactorVarChunk.Refactored;

                                // Once a reference is handled it is removed from the dictionary,
                                // so a later chunk with the same original cannot queue it again.
                                // The first matching chunk wins.
                                if (probes.TryGetValue(varOriginal, out var probesToReplace))
                                {
                                    foreach (var p in probesToReplace)
                                    {
                                        varReplacer.AddProbeToReplace(p, varRefactored);
                                    }

                                    probes.Remove(varOriginal);
                                }

                                // If all variables to replace are found - break.
                                if (probes.Count == 0)
                                {
                                    // The dictionary holds every reference in the log. The loop
                                    // therefore stops early only when all of them have been
                                    // remapped.
                                    break;
                                }
                            }

                            if (!varReplacer.IsEmpty())
                            {
                                varReplacer.DoChanges();

                                modifiedItems.Add(item);
                            }
                        }
                    }
                }

                // The save is requested once for all changed logs, and CancellationToken.None
                // means that this save call cannot be cancelled through a token.
                if (modifiedItems.Count > 0)
                {
                    // Save modfied history logs.
                    SaveTask.InvokeSaveMany(CancellationToken.None,
                                            modifiedItems.ToArray());
                }
            }

            // The set is empty when the solution has no history logs or no probe matched.
            return modifiedItems;
        }

        /// <summary>
        /// Splits a compound identifier so that its last fieldPathOriginalCount parts become the
        /// field path and the rest become the variable. For the parts [A, B, C, D] and a count of
        /// 2, the variable is A.B and the field path is .C.D.
        /// </summary>
        private static VariableModelReference GetNewVariableModelReference(String newComplexIdentifier,
                                                                           int fieldPathOriginalCount,
                                                                           string moduleName)
        {
            var splitNameArray = Compiler.Compiler.ParseName(newComplexIdentifier);

            // The count must not exceed the number of parts. Otherwise the capacity is negative,
            // and the List constructor throws.
            var variableIdentifierParts = new List<string>(splitNameArray.Length - fieldPathOriginalCount);
            var fieldIdentifierParts = new List<string>(fieldPathOriginalCount);

            for (int i = 0; i < splitNameArray.Length; i++)
            {
                // This test counts positions from the end. With 4 parts and a count of 2, index 3
                // gives 0 and index 2 gives 1, and both are below 2 and go to the field path.
                // Index 1 gives 2 and goes to the variable.
                if (splitNameArray.Length - i - 1 < fieldPathOriginalCount)
                {
                    fieldIdentifierParts.Add(splitNameArray[i]);
                }
                else
                {
                    variableIdentifierParts.Add(splitNameArray[i]);
                }
            }

            var refactorVariableIdentifier = CanonicalCompoundIdentifier.Create(variableIdentifierParts,
                                                                                false);

            var refactorFieldIdentifier = CanonicalCompoundIdentifier.Create(fieldIdentifierParts,
                                                                             false);

            VariableModelReference varRef = null;

            // A count of zero leaves no field parts, and the overload without a field path is
            // used.
            if (refactorFieldIdentifier.Equals(CanonicalCompoundIdentifier.Empty))
            {
                varRef = VariableModelReference.Create(refactorVariableIdentifier.EscapedValue,
                                                       moduleName);
            }
            else
            {
                // The field path is passed with a leading dot.
                varRef = VariableModelReference.Create(
                    refactorVariableIdentifier,
                    "." + refactorFieldIdentifier.EscapedValue,
                    moduleName);
            }

            return varRef;
        }

        /// <summary>
        /// Collects replacements for a single history log and applies them together, so the log's
        /// probe list is set only once per DoChanges call.
        /// </summary>
        private class VariableProbesReplacer
        {
            private Dictionary<VariableProbe, VariableModelReference> m_pairsForReplace;
            private Item m_historyLog;

            public VariableProbesReplacer(Item historyLog)
            {
                m_pairsForReplace = new Dictionary<VariableProbe, VariableModelReference>();
                m_historyLog = historyLog;
            }

            public void AddProbeToReplace(VariableProbe oldProbe, VariableModelReference variableForNewProbe)
            {
                // A second request for the same probe overwrites the first one, so the last target
                // wins.
                if (m_pairsForReplace.ContainsKey(oldProbe))
                {
                    m_pairsForReplace[oldProbe] = variableForNewProbe;
                }
                else
                {
                    m_pairsForReplace.Add(oldProbe, variableForNewProbe);
                }
            }

            public void DoChanges()
            {
                // Reads the log's current probes at the moment of applying, not when the pairs
                // were queued.
                var probes = m_historyLog.Get(HistoryLogProperties.Probes)
                                         .ToList();

                foreach (var p in m_pairsForReplace)
                {
                    if (probes.Contains(p.Key))
                    {
                        probes.Remove(p.Key);

                        // The new probe keeps the old probe's target PLC and is appended at the
                        // end of the list. The list order therefore changes for every replaced
                        // probe.
                        probes.Add(VariableProbe.Create(p.Value,
                                                        p.Key.TargetPlc));
                    }
                    else
                    {
                        // A missing probe aborts the whole call before the set below, so the log
                        // keeps its old probes.
                        throw new KeyNotFoundException("History refactor task error: Probe not found.");
                    }
                }

                // The write is sent to the UI context and completes before this method returns,
                // so it is in place before the save is requested.
                GlobalContext.UIContext.Send((state) =>
                                             {
                                                 m_historyLog.Set(HistoryLogProperties.Probes,
                                                                  probes);
                                             },
                                             null);

                // Clearing the queue makes IsEmpty true again, so a repeated DoChanges call writes
                // no pairs a second time.
                m_pairsForReplace.Clear();
            }

            public bool IsEmpty()
            {
                return m_pairsForReplace.Count <= 0;
            }
        }
    }
}
