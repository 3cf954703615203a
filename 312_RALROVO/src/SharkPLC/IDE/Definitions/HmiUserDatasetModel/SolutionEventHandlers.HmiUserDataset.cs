/*
 * Keeps a dataset document's deleted flag in step with the solution: the flag is cleared when an
 * item of the dataset kind is added and set when one is removed.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

internal static class SolutionEventHandlersHmiUserDataset
{
    [EventSubscription]
    private static readonly IDisposable s_OnItemAdded =
        SolutionEvents.ItemAddedEvent.Subscribe(item =>
            {
                // Items whose document is not an HmiUserDataset are ignored; both handlers run on
                // the UI thread and only for dataset items.
                HmiUserDataset doc = item.GetDocument() as HmiUserDataset;
                if (doc != null)
                {
                    doc.IsDeleted = false;
                }
            },
            ThreadOption.UIThread,
            a => a.IsItem("hmi_resources_user_dataset"));

    [EventSubscription]
    private static readonly IDisposable s_OnItemRemoved =
        SolutionEvents.ItemRemovedEvent.Subscribe(item =>
            {
                HmiUserDataset doc = item.GetDocument() as HmiUserDataset;
                if (doc != null)
                {
                    doc.IsDeleted = true;
                }
            },
            ThreadOption.UIThread,
            a => a.IsItem("hmi_resources_user_dataset"));
}//---static class SolutionEventHandlersHmiUserDataset---
