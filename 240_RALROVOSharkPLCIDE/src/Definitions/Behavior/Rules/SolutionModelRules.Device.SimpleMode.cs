/*
 * When a device item is added outside undo or redo, one name-change handler is attached to it, and
 * the returned subscription is stored on the device itself. Renaming the device then regenerates
 * the variables of every child data point.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
    static class SolutionModelRulesDeviceSimpleMode
    {
        /// <summary>
        /// Per-item slot that holds the device's rename subscription. A non-null value marks the
        /// device as already hooked.
        /// </summary>
        [ItemDefinition]
        private static readonly PropertyDefinitionBase<IDisposable> DeviceNameChangedSubscriptionProperty
            = PropertyDefinitions.DefineSimple<IDisposable>("SubscriptionPropertyFC89CE94-1BCB-428A-9C9B-0C9F69762277");

        /// <summary>
        /// Runs on the UI thread, and only for device items that are not being added by undo or
        /// redo.
        /// </summary>
        [EventSubscription]
        private readonly static IDisposable DeviceAdded = SolutionEvents.ItemAddedEvent.Subscribe(x =>
        {
            DefferedExtensions.AsWeakKey(x);
            // Checking the stored subscription first means a device that is added again does not
            // get a second handler.
            if (DeviceNameChangedSubscriptionProperty.Get(x) == null)
                DeviceNameChangedSubscriptionProperty.Set(x,
                    x.AddPropertyChangedHandler(_x =>
                    {
                        foreach (var d in _x.Children)
                        {
                            // Refresh the generated variables of each data point when the device is renamed
                            DataPointPropertiesSimpleMode.GenerateVariables.Refresh(d);
                        }
                    }, ItemProperties.NameProperty.Name)
                );
        }, threadOption: Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread, matchPredicate: x => x.IsItem("device") && !x.GetContext().IsPerformingUndoRedo());
    }
}
