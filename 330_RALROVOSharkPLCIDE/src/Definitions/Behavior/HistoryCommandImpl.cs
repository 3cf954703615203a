/*
 * Registers the IDE command handlers for history logs: adding a log, removing probes duplicated
 * across sibling logs, downloading history, importing variables from controller images, clearing a
 * log's document and adding variables to a log. Each handler is a static field whose initializer
 * pairs an execute delegate with a can-execute delegate, and its attributes tag it as an item
 * definition or command implementation. The two AddToHistory handlers run as compound steps that
 * share state through AddToHistoryCommandContract. The first collects the selected variables into
 * TargetsSet, the second picks the PLC and log, and the last step merges the probes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using KeyedSingletonActivityContext = RALROVO.ApplicationModel.KeyedSingletonActivityContext;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient.Commands;
using RALROVO.Drivers.SscpClient.Commands.Variables;
using RALROVO.NetCore.JalmeDor.SCADA.Runtime.Drivers.SscpParser;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Data;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.View.Dialog;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.Dialog.SelectVariableDialog;
using HistoryCommands = RALROVO.SharkPLC.IDE.Definitions.Commands.HistoryCommands;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior {
    static class HistoryCommandImpl {
        /// <summary>
        /// Read once from Factory.Current when the type initializes; it is used to build new
        /// history log items.
        /// </summary>
        private static Factory m_Factory = Factory.Current;

        #region AddHistory
        [ItemDefinition]
        [Definition("history")]   
        static IDefinitionChunk m_AddHistoryCommandImplementation = ItemCommandDefinition.Create<Item, string>(HistoryCommands.AddHistory,
            (x, par) => {
                var name = GT._("History log");
                var newItem = (Item) m_Factory.Create(HistoryItemKeys.HistoryLog, ItemProperties.NameProperty, name);
                // The localized default name is adjusted against the parent x so the new log does
                // not clash with an existing name; it is renamed before being added to x.Children.
                var nonColl = Rules.SolutionRules.DetermineNonCollidingNewName(newItem, x, name);
                newItem.SetName(nonColl);
                x.Children.Add(newItem);
            },
            (x, par) => {
                // Shared enabling rule: no routed command is active, or an internal activity is
                // running, and the editor is in the default editing mode.
                var activeC = KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>();
                var isInnerWorking = InternalActivityContext.IsActive;
                return (!activeC || isInnerWorking) && ModeManagerExtensions.IsCurrent(EditingModes.Default);
            });
        #endregion
        #region RemoveDuplicates
        [ItemDefinition]
        [Definition(HistoryItemKeys.HistoryLog)]
        static IDefinitionChunk m_RemoveDuplicatesCommandImplementation = ItemCommandDefinition.Create<Item, string>(HistoryCommands.RemoveDuplicates,
            async (historyLog, par) => {
                var listSettings = new RemoveHistoryDuplicities();
                // The dialog is shown with an empty title; only its KeepThis and PrintOnly flags
                // are read afterwards.
                await listSettings.ShowAsync("").OnResult();
                var eqCmp = VariableProbeEqualityComparer.Current;
                // Despite its name this is the log's parent, so the loop compares this log with
                // each of its siblings.
                var newHLog = historyLog.Parent as Item;
                // Snapshot taken once before the loop, so even when this log is trimmed, later
                // siblings are still compared against its original probes. Example: this log
                // {x,y}, sibling {y,z}; with KeepThis the sibling becomes {z}, otherwise this log
                // becomes {x}.
                var oldProbes = new List<VariableProbe>(HistoryLogProperties.Probes.Get(historyLog));


                for (int j = 0; j < newHLog.Children.Count; j++) {
                    var o = newHLog.Children[j] as Item;
                    // The log itself is skipped so it is not compared with its own probes.
                    if (o != historyLog) {
                        var newProbes2 = new List<VariableProbe>(HistoryLogProperties.Probes.Get(o));
                        // Duplicates are decided by VariableProbeEqualityComparer, not by
                        // reference.
                        var duplicates = oldProbes.Intersect(newProbes2, eqCmp).ToList();
                        foreach (var i in duplicates) {
                            // The trace goes to whichever log would lose the probe, and it is
                            // emitted even in PrintOnly mode.
                            if (listSettings.KeepThis)
                                DeployTask.EmitTrace(o, SH.Format(GT._("Removing '{0}' from history log '{1}'"), i.VariableRef.GetFullPath(), ItemProperties.NameProperty.Get(o)));
                            else
                                DeployTask.EmitTrace(historyLog, SH.Format(GT._("Removing '{0}' from history log '{1}'"), i.VariableRef.GetFullPath(), ItemProperties.NameProperty.Get(historyLog)));
                        }
                        // With PrintOnly set, only the traces above are produced and no probes
                        // change.
                        if (!listSettings.PrintOnly) {
                            if (listSettings.KeepThis)
                                HistoryLogProperties.Probes.Set(o, newProbes2.Except(oldProbes, eqCmp).ToList());
                            else
                                HistoryLogProperties.Probes.Set(historyLog, HistoryLogProperties.Probes.Get(historyLog).Except(newProbes2, eqCmp).ToList());
                        }
                    }
                }
                
            },
            (x, par) => {
                var activeC = KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>();
                var isInnerWorking = InternalActivityContext.IsActive;
                return (!activeC || isInnerWorking) && ModeManagerExtensions.IsCurrent(EditingModes.Default);
            });
        #endregion
        #region DownloadHistory
        [ItemDefinition]
        [Definition(HistoryItemKeys.HistoryLog)]
        static IDefinitionChunk m_DownloadHistoryCommandImplementation = ItemCommandDefinition.Create<Item, string>(HistoryCommands.DownloadHistory,
            async (historyLog, par) => {
                // One controller entry per distinct TargetPlc among the log's probes, each
                // starting checked.
                var dhr = new DownloadHistoryResult(CommandContext.CurrentToken) {
                    Controllers = HistoryLogProperties.Probes.Get(historyLog).Select(x => x.TargetPlc).Distinct().Select(x => new DownloadHistoryControllerItem(x, true)).ToArray()
                };
                // A log without probes yields no controllers, and then no dialog is shown.
                if (dhr.Controllers.Length != 0) {
                    dhr.Separator = ';';
                    dhr.HistoryLog = historyLog;
                    var result = await new DownloadHistory(dhr).ShowAsync(SH.Format(GT._("Download history"), "")).OnResult();
                    // The dialog's result is handed straight to DownloadHistoryLog.Bundle for the
                    // actual download.
                    await DownloadHistoryLog.Bundle.InvokeAsync(result);
                }
            },
            (x, par) => {
                var activeC = KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>();
                var isInnerWorking = InternalActivityContext.IsActive;
                return (!activeC || isInnerWorking) && ModeManagerExtensions.IsCurrent(EditingModes.Default);
            });
        #endregion
        #region ImportVariables
        [CommandImplementation]
        static ICommand m_ImportVariablesCommandImplementation = CommandFactory.Create<Item, object>("IContext", HistoryCommands.ImportVariables,
            async (items, par) => {
                // Logs are handled one at a time; each import dialog is awaited before the next
                // log's dialog opens.
                foreach (var v in items) {
                    await ImportVariablesImpl(v);
                }
            },
            (items, par) => {
                // Enabled only when every selected item is a history log; an empty collection also
                // passes All.
                return items != null && items.All(item => item.IsItem(HistoryItemKeys.HistoryLog));
            });


        /// <summary>
        /// Asks which controllers to import from, collects each controller's flagged variables and
        /// appends probes for those not already in the log.
        /// </summary>
        private static async Task ImportVariablesImpl(Item historyLog) {
            // The dialog gets a callback that offers the distinct resolved controller references
            // already used by the log's probes, or null when the log has no probes.
            var dh = ImportVariablesDialog.Create(() => {
                IEnumerable<ItemReference> controllers = null;
                var existing = HistoryLogProperties.Probes.Get(historyLog);
                if (existing != null)
                    controllers = existing.Select(probe => probe.TargetPlcRef).Distinct().Where(refer => refer.IsResolved).ToArray();
                return controllers;
            });
            var dialogResult = await dh.ShowAsync(GT._("Import Variables"));
            // A dialog without a value leaves the log untouched.
            if (dialogResult.HasValue) {
                var alreadyInHistoryLog = false;
                var probes = HistoryLogProperties.Probes.Get(historyLog);
                // Overwrite starts from an empty probe list; the flag remembers that old probes
                // existed, so the log is still rewritten when nothing new is found.
                if (dialogResult.Value.Overwrite) {
                    alreadyInHistoryLog = probes.Any();
                    probes = new VariableProbe[0];
                }
                var allProbes = new List<VariableProbe>();
                IEnumerable<ModuleWrapper> children = null;
                foreach (var plcRef in dialogResult.Value.SelectedControllers) {
                    var plc = plcRef.Element;
                    if (plc != null) {
                        // Without a compiled image no variable tree can be built; a warning is
                        // emitted on the controller and it is skipped.
                        if (!VariableDialogManager.Current.BuildModuleVariableTreeForController(plc, out children, null)) {
                            DeployTask.EmitWarning(plc, new Item[0], GT._("Unable to import variables because no image is present. Recompile Solution"));
                        } else {
                            // The HashSet removes variable models that appear under several
                            // wrappers or modules.
                            var produced = new HashSet<VariableModel>();
                            foreach (var module in children) {
                                foreach (var ch in module.FlatChildren.OfType<IDialogItemWrapperWithVariableModel>().Distinct()) {
                                    var vmR = ch.Model;
                                    if (vmR != null)
                                        produced.Add(vmR);
                                }
                            }

                            var filtered = new List<VariableModelReference>();
                            foreach (var x in produced) {
                                // Only variables flagged by GetHistoryImportDeferred are imported.
                                if (x.GetHistoryImportDeferred())
                                    filtered.Add(x.GetRef());
                            }
                            produced.Clear();
                            if (filtered.Count > 0) {
                                // Variables already probed in the kept list are excluded, and each
                                // remaining one becomes a probe bound to the controller it came
                                // from.
                                allProbes.AddRange(filtered.Except(probes.Select(p => p.VariableRef)).Select(vmRef => VariableProbe.Create(vmRef, plcRef)));
                            }
                        }
                    }
                }
                // Example: Overwrite with three existing probes and nothing new sets the log to an
                // empty array; without Overwrite and with nothing new, the log is not written.
                if (alreadyInHistoryLog || allProbes.Count > 0) {
                    HistoryLogProperties.Probes.Set(historyLog, probes.Concat(allProbes).ToArray());
                }
            }
        }
        #endregion

        #region RenameItem
        [ItemDefinition]
        [Definition("history")]
        static IDefinitionChunk m_RenameItemCommandImplementation = ItemCommandDefinition.Create<Item, string>(BaseCommands.RenameItem,
            (x, par) => {

            },
            (x, par) => {
                // Renaming is always disabled for this definition, so the empty execute body is
                // never reached through the command.
                return false;
            });
        #endregion
        #region Clear
        [ItemDefinition]
        [Definition(HistoryItemKeys.HistoryLog)]
        static IDefinitionChunk m_ClearCommandImplementation = ItemCommandDefinition.Create<Item, string>(BaseCommands.Clear,
            (x, par) => {
                // The cast assumes the item's document is a HistoryLogDocument; ClearValues acts
                // on that document.
                var doc = (HistoryLogDocument)x.GetDocument();
                doc.ClearValues();
            },
            (x, par) => {
                // Clearing is always enabled.
                return true;
            });
        #endregion

        #region AddToHistory
        [ItemDefinition]
        [Definition(typeof(VariableModel))]
        static IDefinitionChunk m_AddToHistoryCommandImplementation = ItemCommandDefinition.CreateCompound<VariableModel, object>(HistoryCommands.AddToHistory,
            new ItemCommandPartColl<VariableModel, object> {
                AddToHistoryCommandContract.TargetsComputed,
                (x, par) => {
                    // Each selected variable is added to the shared TargetsSet before the
                    // LogTargetComputed and ProbesModified phases begin.
                    AddToHistoryCommandContract.TargetsSet.Add(x);
                },
                RC.When(AddToHistoryCommandContract.TargetsComputed),
                AddToHistoryCommandContract.LogTargetComputed,
                RC.When(AddToHistoryCommandContract.LogTargetComputed),
                AddToHistoryCommandContract.ProbesModified,
            },
            (x, par) => {
                // Enabled only for variables whose resolved base type is elementary, string or
                // enumerated; a null model disables the command.
                var m = x;
                if (m == null)
                    return false;
                var b = BackendHelpers.GetTypeBaseType(m.Type);
                return b is ElementaryType || b is StringType || b is EnumeratedType;
            });

        [CommandImplementation]
        static ICommand m_AddToHistory2CommandImplementation = CommandFactory.CreateCompound<object>(HistoryCommands.AddToHistory,
            new CommandPartColl<object> {
                RC.When(AddToHistoryCommandContract.TargetsComputed),
                AddToHistoryCommandContract.LogTargetComputed,
                async par => {
                    // Runs after the targets are gathered, and stores the PLC and log picked in
                    // the dialog into the contract for the final step.
                    var d = AddVariableProbeDialog.Create(true);
                    var result = await d.ShowAsync(GT._("Add to History")).OnResult();
                    AddToHistoryCommandContract.Plc = result.SelectedPlc;
                    AddToHistoryCommandContract.HistoryLog = result.SelectedHistoryLog;
                }, 
                RC.When(AddToHistoryCommandContract.LogTargetComputed),
                AddToHistoryCommandContract.ProbesModified,
                par => {
                    // If the command was cancelled, the log is left unchanged.
                    if (CommandContext.Current.CancelationSource.IsCancellationRequested) 
                        return;
                    var addedBefore = HistoryLogProperties.Probes.Get(AddToHistoryCommandContract.HistoryLog);
                    var newProbes = AddToHistoryCommandContract.TargetsSet.Select(x => VariableProbe.Create(x, AddToHistoryCommandContract.Plc)).ToArray();
                    // New probes come first in Union, so a new probe equal to an existing one
                    // replaces it. Example: existing {a,b}, new {b',c} gives {b',c,a}.
                    HistoryLogProperties.Probes.Set(AddToHistoryCommandContract.HistoryLog, newProbes.Union(addedBefore, VariableProbeEqualityComparer.Current).ToArray());
                },
            },
			par => { return true; });
		#endregion        
    }
}
