/*
 * Connects HmiResourcesManager to solution events. Adding or removing an item of the two HMI image
 * resource kinds is forwarded to the manager on the publishing thread. Closing the solution is
 * handled on the UI thread, and the save task forwards the saved items; both of these notify the
 * manager only when IsCreated reports that it already exists.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    internal static class HmiResourcesManagerSubscriptions
    {

        /// <summary>
        /// The filter lambda limits delivery to the two image resource item kinds, and the handler
        /// runs on the thread that published the event.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_HmiresourceImageAdded = SolutionEvents.ItemAddedEvent.Subscribe(item => HmiResourcesManager.Current.OnResourceItemAdded(item), ThreadOption.PublisherThread, item => item.IsAnyItemOf("hmi_resources_image", "hmi_resources_default_image"));

        [EventSubscription]
        private static readonly IDisposable m_HmiresourceImageRemoved = SolutionEvents.ItemRemovedEvent.Subscribe(item => HmiResourcesManager.Current.OnResourceItemRemoved(item), ThreadOption.PublisherThread, item => item.IsAnyItemOf("hmi_resources_image", "hmi_resources_default_image"));

        /// <summary>
        /// Checking IsCreated first means a closing solution only notifies a manager that already
        /// exists.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_SolutionClosed = SolutionEvents.SolutionClosedEvent.Subscribe(item =>
        {
            if (HmiResourcesManager.IsCreated)
            {
                HmiResourcesManager.Current.OnSolutionClosed();
            }
        }, ThreadOption.UIThread);

        private const string HmiResourcesCommitChangesOnSave = "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.HmiResourcesCommitChangesOnSave";

        /// <summary>
        /// A step in the save task chain: it passes the saved items to the manager when one exists
        /// and returns the same array unchanged, so later steps see the same items.
        /// </summary>
        [Task(HmiResourcesCommitChangesOnSave, "RALROVO.SharkPLC.IDE.Definitions.SaveTask", 68)]
        private static Item[] OnSaveTask(Item[] param)
        {
            if (HmiResourcesManager.IsCreated)
            {
                HmiResourcesManager.Current.OnItemsSaved(param);
            }

            return param;
        }
    }
}
