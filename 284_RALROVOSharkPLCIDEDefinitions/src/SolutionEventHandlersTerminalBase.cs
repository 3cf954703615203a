/*
 * Two UI-thread subscriptions change an SSCP endpoint from Default to HwConfiguration. This
 * applies only to a terminal-assigned device whose resolved device reference is a dataSource item.
 * One reacts when a configuration item's IsActiveConfigurationRoot property changes, and then
 * checks every terminalAssignedDevice in the global solution_items lookup. The other reacts when a
 * terminalAssignedDevice item is added. Each write happens inside a SuppressUndoRedoContext keyed
 * to that parameters object and its EndPoint property. The subscriptions are kept in static fields
 * marked EventSubscription.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class SolutionEventHandlersTerminalBase
    {
        /// <summary>
        /// The filter passed with the subscription lets through only
        /// IsActiveConfigurationRootProperty changes on configuration items. The handler then
        /// returns unless the new value is true, so only activation sweeps the devices.
        /// </summary>
        [EventSubscription]
        static readonly IDisposable m_RootConfigurationChanged = ApplicationEvents.PropertyChangedEvent.Subscribe(tuple =>
        {
            var instance = tuple.Item1;

            var isActiveConfigurationRootProperty = BaseProperties.IsActiveConfigurationRootProperty.Get(instance);
            if (!isActiveConfigurationRootProperty)
            {
                return;
            }

            // The matching items are copied into a list before any endpoint is set, so the loop
            // does not run over a lookup that the writes might change.
            var terminalAssignedDevices = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("terminalAssignedDevice").OfType<Item>().ToList();
            foreach (var terminalAssignedDevice in terminalAssignedDevices)
            {
                SolutionModel.ItemReference deviceReference = SolutionModel.TerminalAssignedDeviceProperties.DeviceReference.Get(terminalAssignedDevice);
                // Devices with no reference, an unresolved reference or a reference to anything
                // other than a dataSource are skipped.
                if (deviceReference != null && deviceReference.IsResolved && deviceReference.Element.IsItem("dataSource"))
                {
                    SscpTerminalAssignedDeviceParameters sscpTerminalAssignedDeviceParameters = SolutionModel.TerminalAssignedDeviceProperties.CommunicationProtocolParameters.Get(terminalAssignedDevice) as SscpTerminalAssignedDeviceParameters;
                    // Only the Default value is replaced. An endpoint already set to Link, Custom
                    // or HwConfiguration is left as it is. Parameters of another protocol type
                    // fail the cast and are skipped.
                    if (sscpTerminalAssignedDeviceParameters != null && SscpTerminalAssignedDeviceParameters.EndPointProperty.Get(sscpTerminalAssignedDeviceParameters) == Hw.SscpDeviceEndPoint.Default)
                    {
                        using (new SuppressUndoRedoContext(PropertyKey.Create(sscpTerminalAssignedDeviceParameters, SscpTerminalAssignedDeviceParameters.EndPointProperty)))
                        {
                            SscpTerminalAssignedDeviceParameters.EndPointProperty.Set(sscpTerminalAssignedDeviceParameters, Hw.SscpDeviceEndPoint.HwConfiguration);
                        }
                    }
                }
            }
        }, ThreadOption.UIThread, tuple => tuple.Item2 == BaseProperties.IsActiveConfigurationRootProperty && tuple.Item1.IsItem("configuration"));

		/// <summary>
		/// The filter passes only terminalAssignedDevice items, so this handler deals with one
		/// newly added device. It applies the same rule as the sweep above.
		/// </summary>
		[EventSubscription]
		static readonly IDisposable m_TerminalAssignedDeviceAdded = SolutionEvents.ItemAddedEvent.Subscribe(item =>
		{
            SolutionModel.ItemReference deviceReference = SolutionModel.TerminalAssignedDeviceProperties.DeviceReference.Get(item);
            if (deviceReference == null || !deviceReference.IsResolved || !deviceReference.Element.IsItem("dataSource"))
            {
                return;
            }

            SscpTerminalAssignedDeviceParameters sscpTerminalAssignedDeviceParameters = SolutionModel.TerminalAssignedDeviceProperties.CommunicationProtocolParameters.Get(item) as SscpTerminalAssignedDeviceParameters;
            // When the device's protocol parameters are not SSCP, the cast yields null and the
            // handler does nothing.
            if (sscpTerminalAssignedDeviceParameters != null)
            {
                if (SscpTerminalAssignedDeviceParameters.EndPointProperty.Get(sscpTerminalAssignedDeviceParameters) != Hw.SscpDeviceEndPoint.Default)
                {
                    return;
                }

                using (new SuppressUndoRedoContext(PropertyKey.Create(sscpTerminalAssignedDeviceParameters, SscpTerminalAssignedDeviceParameters.EndPointProperty)))
                {
                    SscpTerminalAssignedDeviceParameters.EndPointProperty.Set(sscpTerminalAssignedDeviceParameters, Hw.SscpDeviceEndPoint.HwConfiguration);
                }
            }
        }, ThreadOption.UIThread, item => item.IsItem("terminalAssignedDevice"));

    }
}
