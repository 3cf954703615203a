/*
 * Keeps generated variables in step with channel names in simple mode. When a channel item is
 * added outside an undo or redo, a handler on the UI thread attaches a listener for name changes
 * and stores its disposable in a transient per-item property, so a second add of the same item
 * attaches no second listener. On each rename, the channel's first controller child is found, and
 * every child of that controller has its generated variables refreshed.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules {
    internal static class SolutionModelRulesChannelSimpleMode {

        /// <summary>
        /// Per-item slot that holds the name-change subscription; null means no listener has been
        /// attached yet.
        /// </summary>
        [ItemDefinition]
        private static readonly PropertyDefinitionBase<IDisposable> ChannelNameChangedSubscriptionProperty =
            PropertyDefinitions.DefineSimple<IDisposable>(
                "SubscriptionPropertyE9FB650C-D1D7-4506-A0D1-A2FB0CFCA490",
                null,
                null,
                PropertyFlags.Transient);

        [EventSubscription]
        private static readonly IDisposable ChannelAdded =
            SolutionEvents.ItemAddedEvent.Subscribe(x => {
                DefferedExtensions.AsWeakKey(x);
                if (ChannelNameChangedSubscriptionProperty.Get(x) == null) {
                    //When the name of the channel changes
                    ChannelNameChangedSubscriptionProperty.Set(x, x.AddPropertyChangedHandler(
                        _x => {
                            // Only the first child with the Controller role is used; when there is
                            // none, a rename changes nothing.
                            Item device = _x.Children.OfType<Item>().FirstOrDefault(
                                ch => DeviceProperties.DeviceRoleProperty.Get(ch) == DeviceRole.Controller
                                );
                            if (device != null) {
                                foreach (var coupleItem in device.Children) {
                                    DataPointPropertiesSimpleMode.GenerateVariables.Refresh(coupleItem);
                                }
                            }
                        },
                        ItemProperties.NameProperty.Name));
                }
            }, ThreadOption.UIThread,
                x => x.IsItem("channel") && !ItemPropertyExtensions.GetContext(x).IsPerformingUndoRedo()
            );
    } //end class definition
}
