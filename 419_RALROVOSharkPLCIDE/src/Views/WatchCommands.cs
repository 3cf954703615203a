/*
 * Defines the Add to Watch routed command and the compound command steps that keep each PLC's
 * persisted watch list in line with the Watch tool window. Adding runs in stages. The item
 * definition collects selected VariableModels into a shared target set, a dialog step picks the
 * PLC and finds the Watch window, and a final step appends WatchVariableView entries and rewrites
 * the persisted lists. A separate delete compound redirects deletion of watch entries to the views
 * themselves and strips their references from the persisted lists. The stages share data through
 * static contract members and are sequenced in their parts lists with RC.When gates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.Dialogs;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Views
{
    public static class WatchCommands
    {
        [Export]
        public static readonly RoutedCommand AddToWatch = new RoutedCommand("RALROVO.SharkPLC.IDE.Views.Watch.AddToWatch", typeof(WatchCommands));
    }

    public static class WatchCommandsImplementation
    {
        /// <summary>
        /// Named rendezvous used in the delete parts list. The step placed after it is followed by
        /// RC.When(FixWatchesTargets) before OperationChecked.
        /// </summary>
        public static readonly RC.Rendezvous FixWatchesTargets = RC.Get("FixWatchesTargets");

        [CommandImplementation]
        static ICommand m_DeleteCommandImplementation_WatchesWorkaround =
                CommandFactory.CreateCompound<IDeletable>(
                    nameof(ISelectable), BaseCommands.Delete,
                    new ContractCommandPartColl<IDeletable, object>()
                    {
                        RC.When(DeleteCommandContract.TargetsDetermined),
                        FixWatchesTargets,
                        (x, y) =>
                        {
                            var originals = DeleteCommandContract.GetOriginalTargets().ToArray();
                            var unwrapped = DeleteCommandContract.GetUnwrappedTargets().ToArray();

                            // Originals and unwrapped targets are matched by index, so both arrays
                            // must have the same length. An empty selection or a length mismatch
                            // leaves the deletion untouched.
                            if (originals.Length == 0 || unwrapped.Length != originals.Length)
                            {
                                return;
                            }

                            bool fix = false;

                            for (int i = 0; i < originals.Length; i++)
                            {
                                // A selected watch entry replaces its unwrapped counterpart, so
                                // deletion acts on the WatchVariableView itself rather than on
                                // what unwrapping produced.
                                if (originals[i] is WatchVariableView)
                                {
                                    unwrapped[i] = (WatchVariableView) originals[i];
                                    fix = true;
                                }
                            }

                            // The targets are only overwritten when at least one entry changed.
                            if (fix)
                            {
                                DeleteCommandContract.ForceSetUnwrappedTargets(unwrapped);
                            }

                            // Groups references by PLC element. The HashSet means two selected
                            // watches of the same variable on one PLC yield one reference to
                            // remove.
                            var byPlc = new Dictionary<Item, HashSet<VariableModelReference>>();

                            foreach (var unwrappedItem in unwrapped)
                            {
                                if (unwrappedItem is WatchVariableView wv)
                                {
                                    var key = wv.TargetPlc;
                                    byPlc.GetCreate(key.Element, () => new HashSet<VariableModelReference>())
                                        .Add(wv.WrappedItem.GetRef());
                                }
                            }

                            foreach (var v in byPlc)
                            {
                                var watches = ControllerProperties_Watches.PersistentWatchesProperty.Get(v.Key);

                                // A PLC with no persisted list is skipped. A list is written back
                                // only if at least one Remove succeeded.
                                if (watches != null)
                                {
                                    bool mod = false;

                                    foreach (var r in v.Value)
                                    {
                                        mod |= watches.Remove(r);
                                    }

                                    if (mod)
                                    {
                                        ControllerProperties_Watches.PersistentWatchesProperty.Set(v.Key, watches);
                                    }
                                }
                            }
                        },
                        RC.When(FixWatchesTargets),
                        DeleteCommandContract.OperationChecked,
                    },
                    (x, parameter) => true
                );


        /// <summary>
        /// Runs for each selected VariableModel. Each non-null item is added to the shared
        /// TargetsSet that the later Add to Watch steps read.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableModel))]
        static IDefinitionChunk m_AddToWatchCommandImplementation =
                ItemCommandDefinition.CreateCompound<VariableModel, object>(
                    WatchCommands.AddToWatch,
                    new ItemCommandPartColl<VariableModel, object>()
                    {
                        AddToWatchCommandContract.TargetsComputed,
                        (x, par) => AddToWatchCommandContract.TargetsSet.Add(x),
                        RC.When(AddToWatchCommandContract.TargetsComputed),
                        AddToWatchCommandContract.WatchTargetComputed,
                        RC.When(AddToWatchCommandContract.WatchTargetComputed),
                        AddToWatchCommandContract.WatchesModified
                    },
                    (x, par) => x != null
                    );

        [CommandImplementation]
        static ICommand m_AddToWatch2CommandImplementation =
                CommandFactory.CreateCompound(
                    WatchCommands.AddToWatch,
                    new CommandPartColl<object>()
                    {
                        RC.When(AddToWatchCommandContract.TargetsComputed),
                        AddToWatchCommandContract.WatchTargetComputed,
                        async par =>
                        {
                            // Awaits the PLC chosen in the dialog. That result becomes the
                            // TargetPlc of every new watch view.
                            var plc = await AddWatchDialog.Create()
                                        .ShowAsync(GT._("Add to Watch"))
                                    .OnResult();

                            // On cancellation, this step returns before Plc and WatchTool are
                            // assigned.
                            if (CommandContext.Current.CancelationSource.IsCancellationRequested)
                            {
                                return;
                            }

                            // Only the first object registered under Watch_Tool_Window is used,
                            // and only if it is a Watch; otherwise nothing is stored.
                            var window = GlobalContext.LookupManager.GlobalLookup["Watch_Tool_Window"].FirstOrDefault() as Watch;

                            if (window == null)
                            {
                                return;
                            }

                            AddToWatchCommandContract.Plc = plc;
                            AddToWatchCommandContract.WatchTool = window;
                        },
                        RC.When(AddToWatchCommandContract.WatchTargetComputed),
                        AddToWatchCommandContract.WatchesModified,
                        par =>
                        {
                            var plc = AddToWatchCommandContract.Plc;

                            var tool = AddToWatchCommandContract.WatchTool;

                            // Stops if no window is stored or if cancellation was requested.
                            if (tool == null || CommandContext.Current.CancelationSource.IsCancellationRequested)
                            {
                                return;
                            }

                            // Creates one view per collected variable, all bound to the single
                            // chosen PLC.
                            var wviews = AddToWatchCommandContract.TargetsSet.Select(variableModel => new WatchVariableView(variableModel, plc))
                                .ToArray();

                            tool.Children.AddRange(wviews);


                            var byPlc = new Dictionary<Item, HashSet<VariableModelReference>>();

                            // Rebuilds from all children, old and new, so each persisted list
                            // mirrors the window. The foreach cast requires every child to be a
                            // WatchVariableView. For example, children watching A and B on PLC1
                            // and A on PLC2 give {A, B} and {A}.
                            foreach (WatchVariableView wv in tool.Children)
                            {
                                var key = wv.TargetPlc;
                                byPlc.GetCreate(key.Element, () => new HashSet<VariableModelReference>())
                                    .Add(wv.WrappedItem.GetRef());
                            }

                            foreach (var v in byPlc)
                            {
                                // Each PLC present in the window gets a fresh list that replaces
                                // its persisted one. PLCs with no children are not written here.
                                var watches = new PersistentList<VariableModelReference>();

                                watches.AddRange(v.Value);
                                ControllerProperties_Watches.PersistentWatchesProperty.Set(v.Key, watches);
                            }

                        }},
                    par => true
                );

    }
}
