/*
 * Routes three events to GroupsParametersManager.Current so that it reacts when a terminal or
 * controller is added or its hardware capabilities change. Each subscription is delivered on the
 * UI thread and filters by item type before calling the manager. The IDisposable handles are kept
 * in static fields marked EventSubscription.
 */
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Gettext;
using Microsoft.Practices.Composite.Notification;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using Microsoft.Practices.Composite.Presentation.Events;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class UserRightsSubscriptions
    {
        /// <summary>
        /// Calls OnDeviceAdded only for added items that are terminals or controllers.
        /// </summary>
        [EventSubscription]
        static readonly IDisposable m_CapabilitiesChangedSubscription = SolutionEvents.ItemAddedEvent.Subscribe(item => GroupsParametersManager.Current.OnDeviceAdded(item), ThreadOption.UIThread, item => item.IsAnyItemOf("terminal", "controller"));
        /// <summary>
        /// Both the property, either HwCapabilities definition, and the item type must match, and
        /// Item1 is then cast to Item.
        /// </summary>
        [EventSubscription]
        static readonly IDisposable m_CapabilitiesPropertyChangedSubscription = ApplicationEvents.PropertyChangedEvent.Subscribe(t => GroupsParametersManager.Current.OnDeviceCapabilitiesChanged((Item)t.Item1), ThreadOption.UIThread, t => (t.Item2 == ControllerProperties.HwCapabilities || t.Item2 == TerminalProperties.HwCapabilities) && t.Item1.IsAnyItemOf("terminal", "controller"));
        /// <summary>
        /// Uses the same handler as the property-change subscription, so a capability change can
        /// reach the manager by either route.
        /// </summary>
        [EventSubscription]
        static readonly IDisposable m_HwCapabilitiesChangedSubscription = HwEvents.HWCapabilitiesChanged.Subscribe(item => GroupsParametersManager.Current.OnDeviceCapabilitiesChanged(item), ThreadOption.UIThread, item => item.IsAnyItemOf("terminal", "controller"));
    }
}
