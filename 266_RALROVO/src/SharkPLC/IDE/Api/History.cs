/*
 * Manages history logs in the solution document. It finds or creates one "history" collection item
 * under the solution document, adds "historylog" items to it, and reads or rewrites the list of
 * variable probes stored as a property on each log. Work on the document runs inside a synchronous
 * Send on the UI context, so values produced there are captured in locals and returned after the
 * delegate has finished. Methods that take a log check its type first, and several also have the
 * parent manager validate the context, PLC and project before anything is changed.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Solution;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Api
{
    /// <summary>
    /// Exposes history-log operations on the solution held by the parent SolutionManager, reached
    /// through the inherited m_ParentManager.
    /// </summary>
    public class History : SolutionManagerService
    {
        internal History(SolutionManager parentManager)
            : base(parentManager)
        { }

        public void CheckHistoryLog(Item historyLog)
        {
            // Rejects any item whose type is not "historylog"; this check runs on the caller's
            // thread, before any UI-context work.
            if (!historyLog.IsItem("historylog"))
            {
                throw new ArgumentException("Invalid historyLog");
            }
        }

        public void SetParameters(Item plc, string runtimeId)
        {
            m_ParentManager.CheckContext();
            m_ParentManager.CheckPlc(plc);

            // Send blocks until the delegate has run, so the PLC's RuntimeId is already set when
            // this method returns.
            GlobalContext.UIContext.Send(
                delegate
                {
                    HistoryLogProperties.RuntimeId.Set(plc, runtimeId);
                },
            null);
        }

        public Item AddLog(string historyLogName, bool generateDefaultKeys, Action<Item> customAction)
        {
            // Assigned inside the delegate; because Send is synchronous, the value is in place by
            // the time of the return below.
            Item result = null;

            GlobalContext.UIContext.Send((object state) =>
            {
                var historyCollection = m_ParentManager.Context.SolutionDoc.Children.OfType<Item>().FirstOrDefault(i => i.TypeId == "history");
                // Only the first "history" child is used. If none exists, one is created and given
                // a name that does not collide with the solution document's other children.
                if (historyCollection == null)
                {
                    historyCollection = m_ParentManager.Context.Factory.Create("history", ItemProperties.NameProperty, "history") as Item;

                    var uniqueName = SolutionRules.DetermineNonCollidingNewName(historyCollection, m_ParentManager.Context.SolutionDoc, "history");
                    historyCollection.SetName(uniqueName);
                    m_ParentManager.Context.SolutionDoc.Children.Add(historyCollection);
                }

                result = m_ParentManager.Context.Factory.Create("historylog", ItemProperties.NameProperty, historyLogName) as Item;

                // The requested log name may be replaced by a non-colliding one if the collection
                // already holds a log with that name, so callers should read the name back from
                // the returned item.
                var uniqueLogName = SolutionRules.DetermineNonCollidingNewName(result, historyCollection, historyLogName);
                result.SetName(uniqueLogName);
                // Every log created here is flagged as a PLC history log and records whether
                // default keys should be generated.
                result.Set(HistoryLogProperties.PlcHistoryProperty, true);
                result.Set(HistoryLogProperties.GenerateDefaultKeysProperty, generateDefaultKeys);
                historyCollection.Children.Add(result);

                // The custom action runs on the UI context after the log is attached to the
                // collection, so it sees the log in place and can change it on the same thread.
                if (customAction != null)
                {
                    customAction(result);
                }
            },
            null);

            return result;
        }

        public IEnumerable<Item> GetLogs()
        {
            Item[] result = null;

            GlobalContext.UIContext.Send(delegate
            {
                var historyCollection = m_ParentManager.Context.SolutionDoc.Children.OfType<Item>().Where(i => i.TypeId == "history").FirstOrDefault();

                if (historyCollection != null)
                {
                    result = historyCollection.Children.OfType<Item>().Where(i => i.TypeId == "historylog").ToArray();
                }
            },
            null);
            // Returns null rather than an empty sequence when the solution has no history
            // collection, so callers must check for null.
            return result;
        }

        public IEnumerable<HistoryVariableDescription> GetVariables(Item historyLog)
        {
            CheckHistoryLog(historyLog);

            var variables = new List<HistoryVariableDescription>();

            GlobalContext.UIContext.Send(
                delegate
                {
                    var probes = HistoryLogProperties.Probes.Get(historyLog);
                    if (probes != null)
                    {
                        foreach (var probe in probes)
                        {
                            variables.Add(new HistoryVariableDescription()
                            {
                                Probe = probe,
                                KeyValuePairs = VariableProbeProperties.MetadataProperty.Get(probe),
                                StateMap = VariableProbeProperties.StateMapProperty.Get(probe)
                            });
                        }
                    }
                },
            null);

            // Returns null when the log holds no probes; otherwise it returns an array with one
            // description per probe.
            return (variables.Count > 0) ? variables.ToArray() : null;
        }

        public void RemoveVariables(Item historyLog, IEnumerable<VariableProbe> probesToRemove)
        {
            CheckHistoryLog(historyLog);

            GlobalContext.UIContext.Send(
                delegate
                {
                    // Works on a copy of the probe list. Removal uses Contains on the given
                    // probes, and the remaining list is written back as the log's new value.
                    var remainingProbes = new List<VariableProbe>(HistoryLogProperties.Probes.Get(historyLog));
                    if (remainingProbes != null)
                    {
                        remainingProbes.RemoveAll((i) => probesToRemove.Contains(i));
                        HistoryLogProperties.Probes.Set(historyLog, remainingProbes);
                    }
                },
            null);
        }

        public void AddVariable(Item plc, Item project, Item historyLog, string fqVariableNameEscaped, string fieldPathEscaped, VariableProbeMetadata[] keyValuePairs, VariableProbeStateMap[] stateMap, Action<Item> customAction)
        {
            m_ParentManager.CheckContext();
            m_ParentManager.CheckPlc(plc);
            m_ParentManager.CheckProject(project);
            CheckHistoryLog(historyLog);

            GlobalContext.UIContext.Send(
               delegate
               {
                   var probes = new List<VariableProbe>(HistoryLogProperties.Probes.Get(historyLog));
                   // A duplicate is detected on the concatenated name and field path. Because C#
                   // concatenates null as empty, a null field path matches an existing probe
                   // stored with "": for example, "A.B" + null equals "A.B" + "". A duplicate is
                   // skipped without running the custom action.
                   if (probes.Exists(i => i.VariableFullNameEscaped + i.FieldPath == fqVariableNameEscaped + fieldPathEscaped) == false)
                   {
                       if (fieldPathEscaped == null)
                       {
                           fieldPathEscaped = String.Empty;
                       }

                       // The reference combines the variable name, the field path and the owning
                       // project's name, and the probe is bound to the given PLC.
                       var newProbe = VariableProbe.Create(VariableModelReference.Create(fqVariableNameEscaped, fieldPathEscaped, project.GetName()), plc);
                       probes.Add(newProbe);
                       VariableProbeProperties.MetadataProperty.Set(newProbe, keyValuePairs);
                       VariableProbeProperties.StateMapProperty.Set(newProbe, stateMap);
                       // Metadata and the state map are set on the new probe before the updated
                       // list is stored on the log.
                       historyLog.Set(HistoryLogProperties.Probes, probes.ToList());

                       if (customAction != null)
                       {
                           customAction(historyLog);
                       }
                   }
               },
           null);
        }

        public void AssignHistoryIds(Item plc, IdFixture fixture)
        {
            m_ParentManager.CheckContext();
            m_ParentManager.CheckPlc(plc);

            if (fixture == null)
            {
                throw new ArgumentNullException("fixture");
            }

            var ids = fixture.ExtractIds("HistoryId");
            // Every fixed id must lie below MinAutomaticId. For example, with MinAutomaticId 1000,
            // ids {5, 999} pass, while {5, 1000} throw.
            if (ids.Max() >= fixture.MinAutomaticId)
            {
                throw new ArgumentOutOfRangeException("fixtures");
            }

            // Repeated ids are rejected: for {3, 3}, the distinct count is 1 while the total count
            // is 2.
            if (ids.Distinct().Count() != ids.Count())
            {
                throw new ArgumentOutOfRangeException("fixtures");
            }

            GlobalContext.UIContext.Send(
                delegate
                {
                    // The fixture is stored on the PLC only after both checks have passed.
                    HistoryCompilationProperties.VolatileHistoryIdFixtureProperty.Set(plc, fixture);
                },
            null);
        }
    }
}
