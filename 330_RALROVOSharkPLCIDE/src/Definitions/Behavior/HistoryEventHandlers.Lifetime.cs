using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using Microsoft.Practices.Composite.Presentation.Events;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    /// <summary>
    /// Subscriptions are held in static readonly fields, so each is created once, when the class is
    /// first initialized, and lives for the life of the application domain.
    /// </summary>
    internal static class HistoryEventHandlers
    {
        private static global::RALROVO.ApplicationModel.Infrastructure.Document.Factory m_Factory =
            global::RALROVO.ApplicationModel.Infrastructure.Document.Factory.Current;

        #region Subscriptions

        /// <summary>
        /// This method observes the solution loaded event and creates the "History" folder item 
        /// in the IDE solution tree.
        /// </summary>
        /// <remarks>
        /// Only creates the folder item when it doesn't already exists in the solution.
        /// </remarks>
        [EventSubscription]
        private static readonly IDisposable m_CreateHistory =
            SolutionEvents.SolutionLoadedEvent.Subscribe(x =>
            {
                // A brand-new solution gets no folder from this handler; only solutions loaded by
                // other commands receive one.
                if (CommandContext.Current != null &&
                    CommandContext.Current.Command == Commands.SolutionCommands.NewSolution)
                {
                    return;
                }

                // Keeps the folder unique: reloading a solution that already holds one must not
                // add a second.
                if (x.Children
                    .Any(y => y.IsItem(HistoryItemKeys.History)))
                {
                    return;
                }

                Item folder = (Item)m_Factory.Create(HistoryItemKeys.History,
                                                     ItemProperties.NameProperty, GT._("History"));
                x.Children.Add(folder);
            },
                ThreadOption.UIThread);

        /// <summary>
        /// This method observes the variable model updated event and updates the history logs after a breakpoint happened.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_UpdateHistoryLogsBindings =
            CodeModelEvents.VariableModelUpdatedEvent.Subscribe(_ =>
                {
                    // The array snapshot lets UpdateProbes change the solution items without
                    // invalidating the enumeration.
                    var logs = ((IEnumerable<object>)RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["solution_items"]).OfType<Item>().WhereIsItem(HistoryItemKeys.HistoryLog);
                    foreach (var log in logs.ToArray())
                    {
                        // The cast assumes every history log item carries a HistoryLogDocument;
                        // any other document type throws here.
                        var logdoc = (HistoryLogDocument)log.GetDocument();
                        logdoc.UpdateProbes();
                    }
                },
                ThreadOption.PublisherThread
            );

        /// <summary>
        /// This method observes property changed events of the controller name. When the controller name changes all dependant
        /// history probe definition names are updated with it.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_UpdateOnPlcChange =
            ApplicationEvents.PropertyChangedEvent.Subscribe(x =>
            {
                // Runs on the UI thread, so UpdateProbes here does not run concurrently with other
                // UI thread work.
                var logs = ((IEnumerable<object>)RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["solution_items"]).OfType<Item>().WhereIsItem(HistoryItemKeys.HistoryLog);
                foreach (var log in logs.ToArray())
                {
                    var logdoc = (HistoryLogDocument)log.GetDocument();
                    logdoc.UpdateProbes();
                }
            },
                ThreadOption.UIThread,
                x => ReferenceEquals(x.Item2, ItemProperties.NameProperty) && x.Item1.IsItem("controller"));

        /// <summary>
        /// This method observes property changed events of the probes property definition.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_ProbesUpdated =
            ApplicationEvents.PropertyChangedEvent.Subscribe(x => { HistoryUsedTracking.Update(); },
                                                             ThreadOption.PublisherThread, x =>
                                                                 ReferenceEquals(x.Item2, HistoryLogProperties.Probes));

        /// <summary>
        /// Updates the set of HistoryIds and used CommUids when a solution item is removed.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_HistoryLogRemovedSubscription =
            SolutionEvents.ItemRemovedEvent.Subscribe(x => { HistoryUsedTracking.Update(); },
                                                      ThreadOption.PublisherThread, item => item.IsItem(HistoryItemKeys.HistoryLog));

        /// <summary>
        /// Updates the set of HistoryIds and used CommUids when a solution item is added.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_HistoryLogAddedSubscription =
            SolutionEvents.ItemAddedEvent.Subscribe(x => { HistoryUsedTracking.Update(); },
                                                    ThreadOption.PublisherThread, item => item.IsItem(HistoryItemKeys.HistoryLog));

        #endregion Subscriptions
    }
}
