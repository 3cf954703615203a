/*
 * Keeps the program list of the controller's first task equal to the set of Program code units in
 * the solution, while simple mode is active. Three triggers feed one sync routine: a lookup action
 * on the solution item collection, a solution-loaded subscription, and a per-program rename
 * handler. The collection and rename paths do not sync at once. They defer the sync until the
 * current command or change context is disposed, so it runs after the edit is complete. Loading,
 * creating, closing or exiting a solution, and undo or redo, never trigger a sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using global::System.Collections.Specialized;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
    static class SolutionModelRulesProgram
    {
        /// <summary>
        /// Rebuilds the first task's program list from scratch with the declaration reference of
        /// every Program code unit. Only the first controller found and its first task are touched.
        /// </summary>
        private static void SyncTasksAndPrograms(Item solution)
        {
            //get new list of programs
            var programs = solution.Descendants().OfType<Item>()
                                    .Where(p => p.IsItem("codeunit") && p.Get(CodeUnitProperties.CodeUnitKindProperty) == CodeUnitKind.Program)
                                    .Select(p => CodeUnitProperties.DeclarationReference.Get(p));


            // With no controller in the solution nothing changes.
            var controller = solution.Descendants().OfType<Item>().FirstOrDefault(p => p.IsItem("controller"));
            if (controller == null)
                return;
            var defaultTask = ControllerProperties.TaskDefinition.Get(controller).FirstOrDefault();
            // If the controller has no task defined, nothing is synced.
            if (defaultTask != null)
            {
                defaultTask.ProgramsToRun.Clear();
                // programs is a lazy query, so it is evaluated here, after the list has been
                // cleared.
                defaultTask.ProgramsToRun.AddRange(programs);                
                // The list was changed in place, so the property is refreshed explicitly.
                ControllerProperties.TaskDefinition.Refresh(controller);
            }
        }

        /// <summary>
        /// Per-item slot for a program's rename subscription. A non-null value means the handler is
        /// already attached.
        /// </summary>
        [ItemDefinition]
        private static readonly PropertyDefinitionBase<IDisposable> ProgramChangedSubscriptionProperty
            = PropertyDefinitions.DefineSimple<IDisposable>("SubscriptionProperty8F344754-EEF8-451F-B3B5-640B484EEF9F");

        /// <summary>
        /// Receives the change arguments of the solution_items collection and looks for a program
        /// entering or leaving it.
        /// </summary>
        [LookupAction("solution_items", false)]
        private static LookupAction<object> m_ProgramsChangedAction = new LookupAction<object>((x, args) =>
        {
            if (!GuiModesSimpleMode.SimpleMode.IsCurrent())
                return;

            // A null command context also returns, because the deferred sync needs a context to
            // attach to.
            if (CommandContext.Current == null || CommandContext.Current.Command == BaseCommands.Open
                || CommandContext.Current.Command == SolutionCommands.NewSolution
                || CommandContext.Current.Command == SolutionCommands.CloseSolution
                || CommandContext.Current.Command == BaseCommands.ApplicationExit
                || CommandContext.Current.Command == BaseCommands.Undo
                || CommandContext.Current.Command == BaseCommands.Redo)
                return;

            // Becomes true if any added or removed item is a Program code unit; one such item is
            // enough.
            bool b = false;

            if (args.NewItems != null)
            {
                foreach (Item item in args.NewItems)
                {
                    if (item.IsItem("codeunit") && item.Get(CodeUnitProperties.CodeUnitKindProperty) == CodeUnitKind.Program)
                    {
                        b = true;
                    }
                }
            }

            if (args.OldItems != null)
            {
                foreach (Item item in args.OldItems)
                {
                    if (item.IsItem("codeunit") && CodeUnitProperties.CodeUnitKindProperty.Get(item) == CodeUnitKind.Program)
                    {
                        b = true;
                    }
                }
            }

            if (b)
            {
                // The sync is deferred until the command context is disposed, so it sees the final
                // item set after the command's own changes.
                CommandContext.Current.Disposing += ctx =>
                {
                    // The solution is looked up again when the handler runs, instead of being
                    // captured from the change arguments.
                    var solution = GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<RALROVO.ApplicationModel.Infrastructure.Document.SolutionDocument>().FirstOrDefault();

                    SyncTasksAndPrograms(solution);

                };
            }
        });

        [EventSubscription]
        private static readonly IDisposable m_IdeRestoreStateAfterSolutionLoaded = SolutionEvents.SolutionLoadedEvent.Subscribe(solution =>
        {
            // The sync waits for the current change context to continue, and then runs only for
            // solutions flagged as simple mode.
            ChangeContext.Current.Continue(_ =>
            {
                if(solution.Get(SolutionPropertiesSimpleMode.IsInSimpleMode))
                    SyncTasksAndPrograms(solution);                
            });
        }, threadOption: Microsoft.Practices.Composite.Presentation.Events.ThreadOption.PublisherThread);

        [EventSubscription()]
        private static readonly IDisposable m_ProgramAdded = SolutionEvents.ItemAddedEvent.Subscribe(p =>
        {
            // Each program is hooked once; the stored subscription guards against repeated add
            // events.
            if (p.Get(ProgramChangedSubscriptionProperty) == null)
            {
                Action<Item, string> onChangedItem = (_program, _prop) =>
                {
                    // Undo or redo and solution-level commands are ignored, the same as in the
                    // collection action.
                    if (_program.GetContext().IsPerformingUndoRedo()
                    || CommandContext.Current == null || CommandContext.Current.Command == BaseCommands.Open
                    || CommandContext.Current.Command == BaseCommands.ApplicationExit || CommandContext.Current.Command == SolutionCommands.CloseSolution
                    || CommandContext.Current.Command == SolutionCommands.NewSolution)
                        return;

                    if (!GuiModesSimpleMode.SimpleMode.IsCurrent())
                        return;

                    // The sync is deferred until the change context is disposed, so it sees the
                    // new name.
                    ChangeContext.Current.Disposing += __ =>
                    {
                        var solution = GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<RALROVO.ApplicationModel.Infrastructure.Document.SolutionDocument>().FirstOrDefault();

                        SyncTasksAndPrograms(solution);
                    };
                };

                // Only changes to the name property reach the handler.
                p.Set(ProgramChangedSubscriptionProperty, p.AddPropertyChangedHandler(onChangedItem, ItemProperties.NameProperty.Name));
            }
        }, threadOption: Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread, matchPredicate: x => x.IsItem("codeunit") && CodeUnitProperties.CodeUnitKindProperty.Get(x) == CodeUnitKind.Program && !x.GetContext().IsPerformingUndoRedo());
    }
}
